/*
 * Drives the main window through its real controls in xUnit tests, the way a user would click it.
 * Results are read from the report list box and from the static FormMain._CurrectAppDB and
 * FormMain._XMLFile. Each test gets a freshly shown form, and the form is disposed afterwards. The
 * "ImageSearch" collection keeps these tests from running in parallel, because they share that
 * static state. Work that finishes later is awaited by pumping window messages until the report
 * shows the expected line.
 */
using ImageSearch.Datas;
using ImageSearch.Module;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    /// <summary>
    /// The main window's jobs, clicked as a user would.
    /// </summary>
    [Collection("ImageSearch")]
    public class FormMainTests : IDisposable
    {
        private readonly FormMain _form = new FormMain();

        public FormMainTests()
        {
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; Single throws if the name is missing or appears more
            // than once, which fails the test.
            return (T)form.Controls.Find(name, true).Single();
        }

        private string[] Lines()
        {
            return Find<ListBox>(_form, "lstReport").Items.Cast<string>().ToArray();
        }

        private static void PumpUntil(Func<bool> done)
        {
            // Polls done on the test thread, running queued window messages between checks so form
            // events and timer ticks still fire; the test fails with "timed out" after 20 seconds.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void NewTaskOpensStep2WithTheHostThenLoadsWhatItSaved()
        {
            Find<TextBox>(_form, "txtStartUrl").Text = "http://127.0.0.1:8080/in/index.html";
            string[] whites = null;
            // The timer ticks from this thread's message loop, so it can drive the step-2 window
            // after the click below opens it, whether or not that click has returned yet.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Stopped first so the handler runs only once.
                timer.Stop();
                FrmNewTask_2 step2 = Application.OpenForms.OfType<FrmNewTask_2>().Single();
                whites = Find<ListBox>(step2, "lstWhites").Items.Cast<string>().ToArray();
                // The surrounding spaces check trimming, since the filter assertion expects the
                // key "skip".
                Find<TextBox>(step2, "txtBlack").Text = " skip ";
                Find<Button>(step2, "btnAddBlack").PerformClick();
                Find<Button>(step2, "btnNext").PerformClick();
            };
            timer.Start();
            Find<Button>(_form, "btnNewTask").PerformClick();
            // Waits for the single report line that appears once the saved task is loaded back.
            PumpUntil(() => Lines().Length == 1);

            Assert.Equal(new[] { "127.0.0.1:8080" }, whites);
            Assert.Matches(@"DownloadTask\\\d{14}\.xml$", FormMain._XMLFile);
            Assert.StartsWith("已加载任务" + FormMain._XMLFile, Lines()[0]);
            Assert.Equal("http://127.0.0.1:8080/in/index.html", FormMain._CurrectAppDB.DownloadUrls.Rows[0]["Url"]);
            // The white filter holds the start URL's host and port, the same value step 2 listed;
            // the added black entry follows it.
            Assert.Equal(new[] { "True 127.0.0.1:8080", "False skip" },
                FormMain._CurrectAppDB.DownloadUrlFilters.Rows.Cast<AppDB.DownloadUrlFiltersRow>().Select(row => row.IsWhite + " " + row.KeyString));
            // Removes the saved task file so the test leaves nothing behind.
            File.Delete(FormMain._XMLFile);
        }

        [Fact]
        public void StartCollectsTheLoadedTaskAndStopEndsIt()
        {
            using (TestSite site = new TestSite())
            {
                // With 300 ms per page, Stop can land before all four linked pages are fetched.
                site.PageDelay = 300;
                site.Add("/in/index.html", "<img src=\"a.jpg\"><a href=\"p1.html\">1</a><a href=\"p2.html\">2</a><a href=\"p3.html\">3</a><a href=\"p4.html\">4</a>");
                // 1500 bytes, which the report line below shows as 1KB.
                site.Add("/in/a.jpg", 1500);
                // The task is built straight into the shared AppDB rather than through the wizard:
                // one start URL and one white filter on "/in/".
                FormMain._CurrectAppDB = new AppDB();
                FormMain._CurrectAppDB.DownloadUrls.Rows.Add(site.Root + "in/index.html");
                AppDB.DownloadUrlFiltersRow white = FormMain._CurrectAppDB.DownloadUrlFilters.NewDownloadUrlFiltersRow();
                white.Id = Guid.NewGuid();
                white.IsWhite = true;
                white.KeyString = "/in/";
                FormMain._CurrectAppDB.DownloadUrlFilters.Rows.Add(white);
                Find<TextBox>(_form, "txtImageFolder").Text = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

                Find<Button>(_form, "btnStart").PerformClick();
                // Stop is clicked only after a page line is reported, so collection has already
                // begun.
                PumpUntil(() => Lines().Any(line => line.StartsWith("网页")));
                Find<Button>(_form, "btnStop").PerformClick();
                PumpUntil(() => Lines().Any(line => line.StartsWith("采集完成")));

                // The image line ends with "→ " and the saved file path; Single also fails if the
                // image was reported twice.
                string image = Lines().Single(line => line.StartsWith("图片[深度2]图片大小1KB：" + site.Root + "in/a.jpg → "));
                Assert.True(File.Exists(image.Substring(image.IndexOf("→ ") + 2)));
                // p4 is the last linked page, so with the page delay it must not be requested once
                // Stop has ended the crawl.
                Assert.DoesNotContain("/in/p4.html", site.Requests);
            }
        }
    }
}
