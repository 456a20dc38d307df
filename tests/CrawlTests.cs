using ImageSearch.Module;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    /// <summary>
    /// The crawl's rules, on a site served on 127.0.0.1.
    /// </summary>
    [Collection("ImageSearch")]
    public class CrawlTests : IDisposable
    {
        private readonly TestSite _site = new TestSite();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly List<string> _errors = new List<string>();
        private readonly List<string> _imageErrors = new List<string>();
        private readonly List<ReportModel> _images = new List<ReportModel>();
        private readonly List<ReportModel> _pages = new List<ReportModel>();
        private int _finished;

        /// <summary>
        /// FormMain._IsStop is static and one test sets it, so each test starts and ends with it
        /// cleared; the xUnit collection keeps classes that share it from running in parallel.
        /// </summary>
        public CrawlTests()
        {
            FormMain._IsStop = false;
        }

        public void Dispose()
        {
            FormMain._IsStop = false;
            _site.Dispose();
        }

        /// <summary>
        /// Sizes 1 and 2 are KB: the image test keeps 1500 bytes but refuses 1000 (under 1024) and
        /// 2049 (over 2048). Only .jpg and .png are taken, and "skip" anywhere blocks a link.
        /// </summary>
        private ImageDownloadHelper Crawl(string startPath, int deepth = 3)
        {
            ImageDownloadHelper helper = new ImageDownloadHelper(_folder);
            // Root is joined to paths without a leading slash, while Requests holds paths with
            // one.
            helper.StartUrl = _site.Root + startPath;
            helper.Deepth = deepth;
            helper.MinSize = 1;
            helper.MaxSize = 2;
            helper.IsGif = false;
            helper.IsJpg = true;
            helper.IsPng = true;
            helper.WhiteKeys = new List<string> { "/in/" };
            helper.BlackKeys = new List<string> { "skip" };
            helper.CollectError += (sender, ex) => _errors.Add(ex.Message);
            helper.CollectSingleError += (sender, ex) => _imageErrors.Add(ex.Message);
            helper.CollectSingleOk += (sender, rm) => _images.Add(rm);
            helper.CollectStatus += (sender, rm) => _pages.Add(rm);
            helper.CollectFinished += (sender, e) => _finished++;
            return helper;
        }

        [Fact]
        public void FollowsLinksWithinDepthAndFragmentsOnceEach()
        {
            // out/page4 lacks the white key /in/ and skip.html holds the black key, so neither is
            // requested; missing.html is requested and fails.
            _site.Add("/in/index.html", "<a href=\"/in/missing.html\">x</a><a href='page2.html'>x</a><a href=\"deep/page3.html\">x</a>"
                + "<a href=\"" + _site.Root + "out/page4.html\">x</a><a href=\"skip.html\">x</a>");
            // page2 links to itself, which raises the already-tried error instead of making a
            // second request.
            _site.Add("/in/page2.html", "<a href=\"page2.html\">x</a>");
            Crawl("in/index.html").DownloadData();

            Assert.Equal(new[] { "/in/index.html", "/in/missing.html", "/in/page2.html" }, _site.Requests);
            Assert.Equal(new[] { 2, 2 }, _pages.Select(page => page.Deepth));
            Assert.Equal(2, _errors.Count);
            Assert.Contains(_site.Root + "in/page2.html已经尝试过，本次放弃。", _errors);
            Assert.Equal(1, _finished);
        }

        [Fact]
        public void FollowsTheSameHrefOnPagesInTwoFolders()
        {
            _site.Add("/in/index.html", "<a href=\"a/p.html\">x</a><a href=\"b/p.html\">x</a>");
            _site.Add("/in/a/p.html", "<a href=\"q.html\">x</a>");
            _site.Add("/in/b/p.html", "<a href=\"q.html\">x</a>");
            // The same href q.html resolves against each page's folder into two addresses, and
            // both are fetched, so the already-tried check goes by full address, not by href.
            Crawl("in/index.html", 4).DownloadData();

            Assert.Equal(new[] { "/in/index.html", "/in/a/p.html", "/in/a/q.html", "/in/b/p.html", "/in/b/q.html" }, _site.Requests);
        }

        [Fact]
        public void DownloadsImagesOfTheTickedTypesAndSizesOnce()
        {
            // a.jpg appears twice but is fetched once; c.gif is skipped because IsGif is false,
            // and d.bmp because bmp is not one of the types. /b.png lies outside /in/ and is still
            // downloaded.
            _site.Add("/in/index.html", "<img src=\"a.jpg\"><img src='/b.png'><img src=\"a.jpg\"><img src=\"c.gif\"><img src=\"d.bmp\">"
                + "<img src=\"small.jpg\"><img src=\"big.png\"><img src=\"missing.png\">");
            _site.Add("/in/a.jpg", 1500);
            _site.Add("/b.png", 1500);
            _site.Add("/in/small.jpg", 1000);
            _site.Add("/in/big.png", 2049);
            Crawl("in/index.html").DownloadData();

            Assert.Equal(new[] { "/in/index.html", "/in/a.jpg", "/b.png", "/in/small.jpg", "/in/big.png", "/in/missing.png" }, _site.Requests);
            Assert.Equal(new[] { _site.Root + "in/a.jpg", _site.Root + "b.png" }, _images.Select(image => image.Url));
            Assert.All(_images, image => Assert.Equal(1500, new FileInfo(image.LocalFile).Length));
            // 1500 bytes is reported as 1KB, so the message gives whole KB rounded down.
            Assert.Equal(new[] { "图片大小1KB", "图片大小1KB" }, _images.Select(image => image.DoMesssage));
            Assert.Equal(3, _errors.Count);
            Assert.Contains(_site.Root + "in/big.png尺寸不符合要求，放弃。", _errors);
            Assert.Single(_imageErrors);
        }

        [Fact]
        public void RefusesTheNamedSitesWithoutAsking()
        {
            // Nothing is requested and no finished event is raised; the refusal comes only through
            // CollectError.
            Crawl("vendor-site.example/").DownloadData();

            Assert.Empty(_site.Requests);
            Assert.Equal(new[] { "不可使用这个软件采集官网数据。" }, _errors);
            Assert.Equal(0, _finished);
        }

        [Fact]
        public void StopsAtTheNextImageOrPage()
        {
            _site.Add("/in/index.html", "<img src=\"a.jpg\"><img src=\"b.jpg\"><a href=\"page2.html\">x</a>");
            _site.Add("/in/a.jpg", 1500);
            _site.Add("/in/b.jpg", 1500);
            ImageDownloadHelper helper = Crawl("in/index.html");
            // Added after the recording handler, so the first saved image sets the stop flag.
            // b.jpg and page2 are never requested, yet CollectFinished is still raised once.
            helper.CollectSingleOk += (sender, rm) => FormMain._IsStop = true;
            helper.DownloadData();

            Assert.Equal(new[] { "/in/index.html", "/in/a.jpg" }, _site.Requests);
            Assert.Equal(1, _finished);
        }
    }
}
