/*
 * Crawls web pages outward from StartUrl and saves the images they reference into a local folder.
 * DownloadData calls FenXinHtml, which makes each link absolute, filters it by history, keyword
 * lists and path depth, fetches the page, passes its img tags to LoadImages and then recurses
 * depth-first into each a tag's href. LoadImages filters by file extension, downloads each new
 * image under a GUID name, and keeps or deletes it by size in KB. Two lists of already-seen page
 * and image addresses are shared across the whole recursion, progress and failures are reported
 * through the events, and the static FormMain._IsStop flag ends the walk early.
 */
using JaldaFen.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ImageSearch.Module
{

    /// <summary>
    /// 图片高级采集BOT
    /// </summary>
    public class ImageDownloadHelper
    {
        /// <summary>
        /// Fetches page HTML as text; image files go through the System.Net client below instead.
        /// </summary>
        protected WebClient _WebClient;
        protected System.Net.WebClient _MSWebClient = new System.Net.WebClient();
        /// <summary>
        /// Absolute page addresses already visited, searched linearly. Nothing in this class clears
        /// it, so a second DownloadData on the same instance skips every page seen before.
        /// </summary>
        protected List<string> _ScanedUrlList = new List<string>();
        /// <summary>
        /// Absolute image addresses already tried, kept the same way as the page list.
        /// </summary>
        protected List<string> _ImageList = new List<string>();


        /// <summary>
        /// 图片文件夹
        /// </summary>
        protected string ImageFolder { get; set; }
        /// <summary>
        /// 起始地址
        /// </summary>
        public string StartUrl { get; set; }
        /// <summary>
        /// 遍历深度
        /// </summary>
        public int Deepth { get; set; }
        /// <summary>
        /// 最小图片尺寸
        /// </summary>
        public int MinSize { get; set; }
        /// <summary>
        /// 最大图片尺寸
        /// </summary>
        public int MaxSize { get; set; }
        /// <summary>
        /// 白URL关键字
        /// </summary>
        public List<string> WhiteKeys { get; set; }
        /// <summary>
        /// 黑URL关键字
        /// </summary>
        public List<string> BlackKeys { get; set; }
        /// <summary>
        /// 获取GIF
        /// </summary>
        public bool IsGif { get; set; }
        /// <summary>
        /// 获取PNG格式
        /// </summary>
        public bool IsPng { get; set; }
        /// <summary>
        /// 获取JPG格式
        /// </summary>
        public bool IsJpg { get; set; }
        #region 提取域名
        /// <summary>
        /// 提取域名
        /// </summary>
        public string GetHost()
        {
            return Regex.Match(StartUrl, "(?<=//)[^/]+(?=/)", RegexOptions.IgnoreCase).Value;
        }
        #endregion
        /// <summary>
        /// 采集出错时发生
        /// </summary>
        public event CollectErrorEventHandler CollectError;

        /// <summary>
        /// 单个图片采集出错时
        /// </summary>
        public event CollectSingleErrorEventHandler CollectSingleError;

        /// <summary>
        /// 单个图片采集出ok时
        /// </summary>
        public event CollectSingleOkEventHandler CollectSingleOk;

        /// <summary>
        /// 状态发生变化时发生
        /// </summary>
        public event CollectStatusEventHandler CollectStatus;

        /// <summary>
        /// 采集完成时发生
        /// </summary>
        public event CollectFinishedEventHandler CollectFinished;
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public ImageDownloadHelper(string filePath)
        {
            _WebClient = new WebClient();

            // Setting UTF-8 here applies to every page fetched during the crawl.
            _WebClient.Encoding = Encoding.UTF8;
            ImageFolder = filePath;
            if (!System.IO.Directory.Exists(ImageFolder))
            {
                System.IO.Directory.CreateDirectory(ImageFolder);
            }
            // The trailing backslash lets LoadImages append a GUID file name directly to this
            // path.
            if (!ImageFolder.EndsWith("\\")) ImageFolder += "\\";

        }
        #endregion

        #region 执行图片获取
        /// <summary>
        /// 执行获取数据
        /// </summary>
        public void DownloadData()
        {


            // For these start addresses the crawl never begins, and CollectFinished is not raised.
            if (StartUrl.ToLower().Contains("vendor-site.example") || StartUrl.ToLower().Contains("vendor-site-cn.example") || StartUrl.ToLower().Contains("203.0.113.10"))
            {
                if (CollectError != null) CollectError(this, new Exception("不可使用这个软件采集官网数据。"));
                return;
            }
            // A null parent makes relative start addresses resolve against GetHost.
            FenXinHtml(StartUrl, null);

            // Raised after the whole recursion returns. Page-level errors are caught inside
            // FenXinHtml, so they do not prevent it.
            if (CollectFinished != null) CollectFinished(this, null);

        }


        /// <summary>
        /// 迭代分析HTML函数
        /// </summary>
        public void FenXinHtml(string inputUrl, string parentUrl)
        {
            try
            {

                if (parentUrl != null && !Regex.IsMatch(parentUrl, "http[s]?://", RegexOptions.IgnoreCase)) return;

                // Checked on every call, so setting the flag unwinds the recursion one page at a
                // time.
                if (FormMain._IsStop) return;

                if (inputUrl.StartsWith("//"))
                {
                    // Protocol-relative addresses always become http.
                    inputUrl = "http:" + inputUrl;
                }
                else if (!inputUrl.StartsWith("http"))
                {

                    if (parentUrl == null)
                    {
                        if (inputUrl.StartsWith("/"))
                        {
                            inputUrl = "http://" + GetHost() + inputUrl;
                        }
                        else
                        {
                            inputUrl = "http://" + GetHost() + "/" + inputUrl;
                        }
                    }
                    else
                    {
                        if (inputUrl.StartsWith("/"))
                        {
                            inputUrl = Regex.Match(parentUrl, "http[s]?://[^/]+", RegexOptions.IgnoreCase).Value + inputUrl;
                        }
                        else
                        {
                            inputUrl = GetParentHost(parentUrl) + inputUrl;
                        }
                    }
                }
                // The address is recorded once it is made absolute, so the same href text on pages
                // in different folders names different pages. Marking it before the fetch stops link
                // cycles from recursing forever.
                if (_ScanedUrlList.Where(v1 => v1 == inputUrl).Count() != 0)
                {
                    if (CollectError != null) CollectError(this, new Exception(string.Format("{0}已经尝试过，本次放弃。", inputUrl)));
                    return;
                }
                _ScanedUrlList.Add(inputUrl);




                //匹配黑名单
                if (BlackKeys.Count != 0)
                {
                    // BlackKeys and WhiteKeys must be non-null lists. Any blacklisted substring
                    // skips the page. Because the address was already recorded, it is never
                    // retried.
                    if (BlackKeys.Where(v1 => inputUrl.Contains(v1)).Count() != 0) return;

                }
                //匹配白名单
                if (WhiteKeys.Count != 0)
                {
                    // When a whitelist is set, at least one of its substrings must occur in the
                    // address.
                    if (WhiteKeys.Where(v1 => inputUrl.Contains(v1)).Count() == 0) return;
                }

                //遍历的深度
                var deepthList = System.Text.RegularExpressions.Regex.Matches(inputUrl, "/[^/]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                if (deepthList.Count > Deepth) return;

                //读取网页信息
                string webstr = _WebClient.GetHtml(inputUrl);
                // Removing all whitespace lets the href=" and src=" patterns match even when the
                // markup has spaces around "=". Spaces inside attribute values are removed as
                // well.
                webstr = Regex.Replace(webstr, @"\s", "", RegexOptions.IgnoreCase);
                //提取网页中的图片
                var iamegList = System.Text.RegularExpressions.Regex.Matches(webstr, "<img[^>]+>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Images on this page are handled before any child page is visited.
                LoadImages(iamegList, inputUrl);

                //获取下级链接
                MatchCollection linkList = System.Text.RegularExpressions.Regex.Matches(webstr, "<a[^>]+>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                ReportModel rm = new ReportModel();
                rm.Deepth = deepthList.Count - 1;
                if (rm.Deepth < 0) rm.Deepth = 0;
                rm.DoMesssage = string.Format("含链接{0}个,图片{1}个", linkList.Count, iamegList.Count);
                rm.Url = inputUrl;

                if (CollectStatus != null) CollectStatus(this, rm);

                // Only the first href in each tag is followed. Double-quoted values are tried
                // first, then single-quoted ones. Each link is explored fully before the next.
                for (int i = 0; i < linkList.Count; i++)
                {
                    var matchedUris = System.Text.RegularExpressions.Regex.Matches(linkList[i].Value, "(?<=href=\")[^\"]+(?=\")", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (matchedUris.Count == 0) matchedUris = System.Text.RegularExpressions.Regex.Matches(linkList[i].Value, "(?<=href=')[^']+(?=')", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    else
                    {
                        FenXinHtml(matchedUris[0].Value, inputUrl);
                        continue;
                    }
                    if (matchedUris.Count != 0)
                        FenXinHtml(matchedUris[0].Value, inputUrl);
                }
            }
            catch (Exception uex)
            {
                // A failed fetch or parse abandons the rest of this page's links. Child pages
                // catch their own errors, so a child failure does not stop the parent's loop.
                if (CollectError != null) CollectError(this, uex);
            }
        }
        /// <summary>
        /// Returns the scheme plus every segment that is followed by "/", which is the folder of
        /// the address. A string without a scheme throws, and the exception reaches the caller's
        /// catch.
        /// </summary>
        protected string GetParentHost(string inputstr)
        {
            var dirs = System.Text.RegularExpressions.Regex.Matches(inputstr, "(?<=/)[^/]+(?=/)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var headers = System.Text.RegularExpressions.Regex.Matches(inputstr, "http[s]?://", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            int i = 0;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(headers[0].Value);
                for (i = 0; i < (dirs.Count); i++)
                {
                    sb.Append(dirs[i].Value + "/");
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 读取图片
        /// </summary>
        protected void LoadImages(MatchCollection imageList, string parentUrl)
        {
            // Only the first src in each img tag is used, with the same double-then-single quote
            // order as links.
            if (FormMain._IsStop) return;
            for (int i = 0; i < imageList.Count; i++)
            {
                var matchedUris = System.Text.RegularExpressions.Regex.Matches(imageList[i].Value, "(?<=src=\")[^\"]+(?=\")", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (matchedUris.Count == 0) matchedUris = System.Text.RegularExpressions.Regex.Matches(imageList[i].Value, "(?<=src=')[^']+(?=')", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                else
                {
                    LoadImages(matchedUris[0].Value, parentUrl);
                    continue;
                }
                if (matchedUris.Count != 0)
                {
                    LoadImages(matchedUris[0].Value, parentUrl);
                }
            }
        }

        /// <summary>
        /// 读取图片
        /// </summary>
        protected void LoadImages(string imageUrl, string parentUrl)
        {

            // Quotes left in a matched value mean it was not cleanly delimited, so the image is
            // skipped.
            if (imageUrl.Contains("\"")) return;
            if (imageUrl.Contains("'")) return;
            // Only addresses that end in .gif, .jpg or .png are accepted. A query string after the
            // extension, or .jpeg, causes the image to be skipped.
            if (imageUrl.ToLower().EndsWith(".gif")) { if (!IsGif) return; }
            else if (imageUrl.ToLower().EndsWith(".jpg")) { if (!IsJpg) return; }
            else if (imageUrl.ToLower().EndsWith(".png")) { if (!IsPng) return; }
            else return;

            if (FormMain._IsStop) return;


            if (imageUrl.StartsWith("//"))
            {
                imageUrl = "http:" + imageUrl;
            }
            else if (!imageUrl.StartsWith("http"))
            {
                if (parentUrl == null)
                {
                    if (imageUrl.StartsWith("/"))
                    {
                        imageUrl = "http://" + GetHost() + imageUrl;
                    }
                    else
                    {
                        imageUrl = "http://" + GetHost() + "/" + imageUrl;
                    }
                }
                else
                {
                    if (imageUrl.StartsWith("/"))
                    {
                        imageUrl = Regex.Match(parentUrl, "http[s]?://[^/]+", RegexOptions.IgnoreCase).Value + imageUrl;
                    }
                    else
                    {
                        imageUrl = GetParentHost(parentUrl) + imageUrl;
                    }
                }
            }


            // The duplicate check runs on the absolute address, so the same image linked from
            // several pages is downloaded once.
            if (_ImageList.Where(v1 => v1 == imageUrl).Count() != 0)
            {
                if (CollectError != null) CollectError(this, new Exception(string.Format("{0}已经尝试过，本次放弃。", imageUrl)));
                return;
            }
            _ImageList.Add(imageUrl);
            var deepthList = System.Text.RegularExpressions.Regex.Matches(imageUrl, "/[^/]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            try
            {
                // A fresh GUID name keeps files from overwriting each other, whatever the source
                // file names are.
                Guid id = Guid.NewGuid();
                StringBuilder sb = new StringBuilder();
                sb.Append(ImageFolder);
                sb.Append(id.ToString());
                // Repeats the extension test to choose the saved file's extension.
                if (imageUrl.ToLower().EndsWith(".gif")) { sb.Append(".gif"); if (!IsGif) return; }
                else if (imageUrl.ToLower().EndsWith(".jpg")) { sb.Append(".jpg"); if (!IsJpg) return; }
                else if (imageUrl.ToLower().EndsWith(".png")) { sb.Append(".png"); if (!IsPng) return; }

                // Every image request sends the start address as Referer. Headers persist on this
                // shared client between downloads.
                _MSWebClient.Headers["Referer"] = StartUrl;

                _MSWebClient.DownloadFile(imageUrl, sb.ToString());
                //检查文件是否过大过小
                try
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(sb.ToString());
                    // MinSize and MaxSize are in KB. With MinSize 10 and MaxSize 500, a 5000-byte
                    // file (below 10240) is deleted, and so is a 600000-byte file (above 512000).
                    if (fi.Length < MinSize * 1024 || fi.Length > MaxSize * 1024)
                    {
                        fi.Delete();
                        if (CollectError != null) CollectError(this, new Exception(string.Format("{0}尺寸不符合要求，放弃。", imageUrl)));
                    }
                    else
                    {
                        ReportModel rm = new ReportModel();
                        rm.Deepth = deepthList.Count - 1;
                        if (rm.Deepth < 0) rm.Deepth = 0;
                        // Integer division, so a 1500-byte file reports 1KB.
                        rm.DoMesssage = string.Format("图片大小{0}KB", fi.Length / 1024);
                        rm.Url = imageUrl;
                        rm.LocalFile = sb.ToString();
                        if (CollectSingleOk != null) CollectSingleOk(this, rm);
                    }
                }
                catch (Exception cex)
                {
                    // Rethrown to the outer catch, so file-check failures are reported through
                    // CollectSingleError.
                    throw cex;
                }
            }
            catch (Exception ex)
            {
                if (CollectSingleError != null) CollectSingleError(this, ex);
            }
        }

        #endregion
    }


}
