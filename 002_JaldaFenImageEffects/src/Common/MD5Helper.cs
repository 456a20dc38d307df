using System.Security.Cryptography;
using System.Text;

namespace JaldaFen.Common.DEncryptUtility
{
    /// <summary>
    /// MD5帮助类
    /// </summary>
    public static class MD5Helper
    {
        /// <summary>
        /// The MD5 of the string's UTF-8 bytes, as lower-case hex.
        /// </summary>
        public static string GetMD5(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(str)))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
