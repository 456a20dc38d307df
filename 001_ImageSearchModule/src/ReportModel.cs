namespace ImageSearch.Module
{
    /// <summary>
    /// 采集报告
    /// </summary>
    public class ReportModel
    {
        /// <summary>
        /// 深度
        /// </summary>
        public int Deepth { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string DoMesssage { get; set; }
        /// <summary>
        /// 网址
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 本地文件
        /// </summary>
        public string LocalFile { get; set; }
    }
}
