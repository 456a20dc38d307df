using System.Text;

namespace JaldaFen.Common
{
    /// <summary>
    /// 网页读取类
    /// </summary>
    public class WebClient
    {
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        /// <summary>
        /// The page's text, decoded in Encoding.
        /// </summary>
        public string GetHtml(string url)
        {
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                return Encoding.GetString(client.DownloadData(url));
            }
        }
    }
}
