/*
 * The main window: the top panel takes the start address, image folder, depth, size limits in KB
 * and the image types, and the report list fills the rest. A new task is put in the static
 * _CurrectAppDB, holding only the start address, before the second step is shown, and it is then
 * reloaded from the file named in _XMLFile. Start builds one ImageDownloadHelper per task address
 * and runs them all on one background thread. Stop sets the shared static _IsStop, and every
 * helper event reaches the list through ShowLine.
 */
using ImageSearch.Datas;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ImageSearch.Module
{
    /// <summary>
    /// Main window: makes a new task through step 2, loads it, and crawls its addresses for images.
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// 当前任务
        /// </summary>
        public static AppDB _CurrectAppDB = new AppDB();

        /// <summary>
        /// 当前任务文件
        /// </summary>
        public static string _XMLFile;

        /// <summary>
        /// 停止采集
        /// </summary>
        public static volatile bool _IsStop;

        #region ============ 变量 ============

        private IContainer components = null;

        private Panel panel1;

        private Label label1;

        private TextBox txtStartUrl;

        private Label label2;

        private TextBox txtImageFolder;

        private Label label3;

        private NumericUpDown nudDeepth;

        private Label label4;

        private NumericUpDown nudMinSize;

        private Label label5;

        private NumericUpDown nudMaxSize;

        private CheckBox chkGif;

        private CheckBox chkJpg;

        private CheckBox chkPng;

        private Button btnNewTask;

        private Button btnStart;

        private Button btnStop;

        private ListBox lstReport;

        #endregion

        public FormMain()
        {
            InitializeComponent();
            // Application.StartupPath has no trailing separator, so both backslashes are added
            // here.
            txtImageFolder.Text = Application.StartupPath + "\\Images\\";
        }

        private void btnNewTask_Click(object sender, EventArgs e)
        {
            // Kept so that a step 2 closed without saving leaves the previously loaded task and
            // file in place.
            AppDB loadedAppDB = _CurrectAppDB;
            string loadedXMLFile = _XMLFile;
            _CurrectAppDB = new AppDB();
            _CurrectAppDB.DownloadUrls.Rows.Add(txtStartUrl.Text.Trim());
            // Cleared so that a non-null value after the dialog can only have been set by step 2.
            _XMLFile = null;
            using (FrmNewTask_2 frmNewTask_2 = new FrmNewTask_2())
            {
                frmNewTask_2.ShowDialog(this);
            }
            // Step 2 sets _XMLFile only when it has saved; otherwise the task loaded before stays.
            if (_XMLFile == null)
            {
                _CurrectAppDB = loadedAppDB;
                _XMLFile = loadedXMLFile;
                return;
            }
            // A fresh set is read, not the one holding the start row; DownloadUrls has no primary
            // key, so ReadXml into that set would append a second copy of the row.
            _CurrectAppDB = new AppDB();
            using (FileStream stream = File.OpenRead(_XMLFile))
            {
                _CurrectAppDB.ReadXml(stream);
            }
            ShowLine(string.Format("已加载任务{0}：{1}个地址，{2}个过滤字符串。", _XMLFile, _CurrectAppDB.DownloadUrls.Rows.Count, _CurrectAppDB.DownloadUrlFilters.Rows.Count));
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Reset before the helpers are built, since an earlier Stop leaves the shared flag
            // set.
            _IsStop = false;
            List<string> whiteKeys = new List<string>();
            List<string> blackKeys = new List<string>();
            // Each key goes to exactly one list, and every helper gets the same two list objects,
            // not copies.
            foreach (AppDB.DownloadUrlFiltersRow filtersRow in _CurrectAppDB.DownloadUrlFilters.Rows)
            {
                (filtersRow.IsWhite ? whiteKeys : blackKeys).Add(filtersRow.KeyString);
            }
            List<ImageDownloadHelper> helpers = new List<ImageDownloadHelper>();
            foreach (DataRow urlRow in _CurrectAppDB.DownloadUrls.Rows)
            {
                ImageDownloadHelper helper = new ImageDownloadHelper(txtImageFolder.Text);
                helper.StartUrl = urlRow["Url"].ToString();
                // NumericUpDown values are decimal; with maximums of 100 and 1048576 they always
                // fit an int.
                helper.Deepth = (int)nudDeepth.Value;
                helper.MinSize = (int)nudMinSize.Value;
                helper.MaxSize = (int)nudMaxSize.Value;
                helper.IsGif = chkGif.Checked;
                helper.IsJpg = chkJpg.Checked;
                helper.IsPng = chkPng.Checked;
                helper.WhiteKeys = whiteKeys;
                helper.BlackKeys = blackKeys;
                helper.CollectError += new CollectErrorEventHandler(helper_CollectError);
                helper.CollectSingleError += new CollectSingleErrorEventHandler(helper_CollectSingleError);
                helper.CollectSingleOk += new CollectSingleOkEventHandler(helper_CollectSingleOk);
                helper.CollectStatus += new CollectStatusEventHandler(helper_CollectStatus);
                helper.CollectFinished += new CollectFinishedEventHandler(helper_CollectFinished);
                helpers.Add(helper);
            }
            // One thread runs the helpers in task order, so the second address starts only after
            // the first DownloadData returns. IsBackground lets the process exit while a crawl is
            // still running.
            Thread thread = new Thread(() => helpers.ForEach(helper => helper.DownloadData()));
            thread.IsBackground = true;
            thread.Start();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Only the flag is set; because it is volatile, the crawl thread reads the new value,
            // and the crawl tests show the crawl stopping at the next image or page.
            _IsStop = true;
        }

        private void helper_CollectError(object sender, Exception ex)
        {
            ShowLine("出错：" + ex.Message);
        }

        private void helper_CollectSingleError(object sender, Exception ex)
        {
            ShowLine("图片出错：" + ex.Message);
        }

        private void helper_CollectSingleOk(object sender, ReportModel rm)
        {
            ShowLine(string.Format("图片[深度{0}]{1}：{2} → {3}", rm.Deepth, rm.DoMesssage, rm.Url, rm.LocalFile));
        }

        private void helper_CollectStatus(object sender, ReportModel rm)
        {
            ShowLine(string.Format("网页[深度{0}]{1}：{2}", rm.Deepth, rm.DoMesssage, rm.Url));
        }

        private void helper_CollectFinished(object sender, EventArgs e)
        {
            // This relies on each helper passing itself as sender; any other sender makes the cast
            // throw.
            ShowLine("采集完成：" + ((ImageDownloadHelper)sender).StartUrl);
        }

        /// <summary>
        /// Adds a line to the report list from any thread.
        /// </summary>
        private void ShowLine(string line)
        {
            // Helper events arrive on the crawl thread. BeginInvoke queues the update on the
            // window's thread without making the crawl wait, and setting TopIndex keeps the newest
            // line in view.
            BeginInvoke(new Action(() =>
            {
                lstReport.Items.Add(line);
                lstReport.TopIndex = lstReport.Items.Count - 1;
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panel1 = new Panel();
            label1 = new Label();
            txtStartUrl = new TextBox();
            label2 = new Label();
            txtImageFolder = new TextBox();
            label3 = new Label();
            nudDeepth = new NumericUpDown();
            label4 = new Label();
            nudMinSize = new NumericUpDown();
            label5 = new Label();
            nudMaxSize = new NumericUpDown();
            chkGif = new CheckBox();
            chkJpg = new CheckBox();
            chkPng = new CheckBox();
            btnNewTask = new Button();
            btnStart = new Button();
            btnStop = new Button();
            lstReport = new ListBox();
            panel1.SuspendLayout();
            ((ISupportInitialize)nudDeepth).BeginInit();
            ((ISupportInitialize)nudMinSize).BeginInit();
            ((ISupportInitialize)nudMaxSize).BeginInit();
            SuspendLayout();
            panel1.BackColor = Color.FromArgb(255, 255, 192);
            panel1.Controls.Add(label1);
            panel1.Controls.Add(txtStartUrl);
            panel1.Controls.Add(label2);
            panel1.Controls.Add(txtImageFolder);
            panel1.Controls.Add(label3);
            panel1.Controls.Add(nudDeepth);
            panel1.Controls.Add(label4);
            panel1.Controls.Add(nudMinSize);
            panel1.Controls.Add(label5);
            panel1.Controls.Add(nudMaxSize);
            panel1.Controls.Add(chkGif);
            panel1.Controls.Add(chkJpg);
            panel1.Controls.Add(chkPng);
            panel1.Controls.Add(btnNewTask);
            panel1.Controls.Add(btnStart);
            panel1.Controls.Add(btnStop);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(1029, 150);
            panel1.TabIndex = 0;
            label1.AutoSize = true;
            label1.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            label1.Location = new Point(12, 18);
            label1.Name = "label1";
            label1.Text = "起始地址：";
            txtStartUrl.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            txtStartUrl.Location = new Point(130, 14);
            txtStartUrl.Name = "txtStartUrl";
            txtStartUrl.Size = new Size(732, 25);
            txtStartUrl.TabIndex = 1;
            txtStartUrl.Text = "http://";
            btnNewTask.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnNewTask.Location = new Point(868, 10);
            btnNewTask.Name = "btnNewTask";
            btnNewTask.Size = new Size(149, 33);
            btnNewTask.TabIndex = 2;
            btnNewTask.Text = "新增任务";
            btnNewTask.UseVisualStyleBackColor = true;
            btnNewTask.Click += new EventHandler(btnNewTask_Click);
            label2.AutoSize = true;
            label2.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            label2.Location = new Point(12, 60);
            label2.Name = "label2";
            label2.Text = "图片文件夹：";
            txtImageFolder.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            txtImageFolder.Location = new Point(130, 56);
            txtImageFolder.Name = "txtImageFolder";
            txtImageFolder.Size = new Size(732, 25);
            txtImageFolder.TabIndex = 3;
            btnStart.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnStart.Location = new Point(868, 52);
            btnStart.Name = "btnStart";
            btnStart.Size = new Size(149, 33);
            btnStart.TabIndex = 4;
            btnStart.Text = "开始采集";
            btnStart.UseVisualStyleBackColor = true;
            btnStart.Click += new EventHandler(btnStart_Click);
            label3.AutoSize = true;
            label3.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            label3.Location = new Point(12, 102);
            label3.Name = "label3";
            label3.Text = "遍历深度：";
            nudDeepth.Location = new Point(130, 98);
            nudDeepth.Maximum = 100;
            nudDeepth.Name = "nudDeepth";
            nudDeepth.Size = new Size(60, 25);
            nudDeepth.TabIndex = 5;
            nudDeepth.Value = 3;
            label4.AutoSize = true;
            label4.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            label4.Location = new Point(210, 102);
            label4.Name = "label4";
            label4.Text = "最小(KB)：";
            nudMinSize.Location = new Point(300, 98);
            nudMinSize.Maximum = 1048576;
            nudMinSize.Name = "nudMinSize";
            nudMinSize.Size = new Size(90, 25);
            nudMinSize.TabIndex = 6;
            label5.AutoSize = true;
            label5.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            label5.Location = new Point(410, 102);
            label5.Name = "label5";
            label5.Text = "最大(KB)：";
            nudMaxSize.Location = new Point(500, 98);
            nudMaxSize.Maximum = 1048576;
            nudMaxSize.Name = "nudMaxSize";
            nudMaxSize.Size = new Size(90, 25);
            nudMaxSize.TabIndex = 7;
            nudMaxSize.Value = 10240;
            chkGif.AutoSize = true;
            chkGif.Location = new Point(620, 100);
            chkGif.Name = "chkGif";
            chkGif.TabIndex = 8;
            chkGif.Text = "GIF";
            chkJpg.AutoSize = true;
            chkJpg.Checked = true;
            chkJpg.Location = new Point(700, 100);
            chkJpg.Name = "chkJpg";
            chkJpg.TabIndex = 9;
            chkJpg.Text = "JPG";
            chkPng.AutoSize = true;
            chkPng.Checked = true;
            chkPng.Location = new Point(780, 100);
            chkPng.Name = "chkPng";
            chkPng.TabIndex = 10;
            chkPng.Text = "PNG";
            btnStop.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnStop.Location = new Point(868, 94);
            btnStop.Name = "btnStop";
            btnStop.Size = new Size(149, 33);
            btnStop.TabIndex = 11;
            btnStop.Text = "停止";
            btnStop.UseVisualStyleBackColor = true;
            btnStop.Click += new EventHandler(btnStop_Click);
            lstReport.Dock = DockStyle.Fill;
            lstReport.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            lstReport.HorizontalScrollbar = true;
            lstReport.ItemHeight = 15;
            lstReport.Name = "lstReport";
            lstReport.TabIndex = 12;
            AutoScaleDimensions = new SizeF(8f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1029, 632);
            Controls.Add(lstReport);
            Controls.Add(panel1);
            Name = "FormMain";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "图片采集";
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((ISupportInitialize)nudDeepth).EndInit();
            ((ISupportInitialize)nudMinSize).EndInit();
            ((ISupportInitialize)nudMaxSize).EndInit();
            ResumeLayout(false);
        }
    }
}
