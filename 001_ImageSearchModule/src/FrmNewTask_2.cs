/*
 * Second page of a new-task dialog: collects "include" and "exclude" URL substrings in two list
 * boxes, with the include list prefilled on load from the hosts of the URLs already in the shared
 * FormMain._CurrectAppDB. Add, delete and clear buttons edit only the list boxes. The save button
 * rebuilds the DownloadUrlFilters table from both lists, writes the whole dataset to a timestamped
 * XML file in a DownloadTask folder beside the executable, stores that path in FormMain._XMLFile
 * and closes the form.
 */
using ImageSearch.Datas;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ImageSearch.Module
{
    public class FrmNewTask_2 : Form
    {
        #region ============ 变量 ============

        private IContainer components = null;

        private Panel panel1;

        private Panel panel2;

        private Panel panel4;

        private Panel panel6;

        private Button btnNext;

        private Label label2;

        private Button btnDeleteWhites;

        private Panel panel7;

        private ListBox lstWhites;

        private Panel panel5;

        private Button btnClearWhite;

        private Panel panel3;

        private Button btnAddWhite;

        private TextBox txtWhite;

        private Label label1;

        private Panel panel8;

        private Button btnAddBlack;

        private TextBox txtBlack;

        private Panel panel9;

        private Button btnClearBlack;

        private Button btnDeleteBlack;

        private Panel panel10;

        private ListBox lstBlacks;

        #endregion

        public FrmNewTask_2()
        {
            InitializeComponent();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // Clearing first makes each save replace any earlier filter rows instead of appending
            // to them; include entries get IsWhite true and exclude entries false.
            FormMain._CurrectAppDB.DownloadUrlFilters.Rows.Clear();
            for (int i = 0; i < lstWhites.Items.Count; i++)
            {
                AppDB.DownloadUrlFiltersRow downloadUrlFiltersRow = FormMain._CurrectAppDB.DownloadUrlFilters.NewDownloadUrlFiltersRow();
                downloadUrlFiltersRow.Id = Guid.NewGuid();
                downloadUrlFiltersRow.IsWhite = true;
                downloadUrlFiltersRow.KeyString = lstWhites.Items[i].ToString();
                FormMain._CurrectAppDB.DownloadUrlFilters.Rows.Add(downloadUrlFiltersRow);
            }
            for (int j = 0; j < lstBlacks.Items.Count; j++)
            {
                AppDB.DownloadUrlFiltersRow downloadUrlFiltersRow = FormMain._CurrectAppDB.DownloadUrlFilters.NewDownloadUrlFiltersRow();
                downloadUrlFiltersRow.Id = Guid.NewGuid();
                downloadUrlFiltersRow.IsWhite = false;
                downloadUrlFiltersRow.KeyString = lstBlacks.Items[j].ToString();
                FormMain._CurrectAppDB.DownloadUrlFilters.Rows.Add(downloadUrlFiltersRow);
            }
            string text = Application.StartupPath;
            // Appending the separator only when missing means "C:\App" and "C:\App\" both lead to
            // "C:\App\DownloadTask\".
            if (!text.EndsWith("\\"))
            {
                text += "\\";
            }
            text += "DownloadTask\\";
            if (!Directory.Exists(text))
            {
                Directory.CreateDirectory(text);
            }
            // The yyyyMMddHHmmss stamp is 14 digits with one-second resolution, so two saves in
            // the same second target the same file and the later write replaces the earlier one.
            text = text + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";
            FormMain._CurrectAppDB.WriteXml(text);
            // The path is recorded only after WriteXml returns; if writing throws, _XMLFile keeps
            // its old value and the form stays open.
            FormMain._XMLFile = text;
            Close();
        }

        private void btnAddWhite_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty, so it is rejected and the box is highlighted
            // and focused.
            if (txtWhite.Text.Trim().Length == 0)
            {
                MessageBox.Show("输入的字符串长度不能为0。");
                txtWhite.BackColor = Color.Yellow;
                txtWhite.Focus();
                return;
            }
            // The trimmed text is what gets stored and compared, so duplicates are skipped
            // silently and the text box keeps its content in that case.
            if (!lstWhites.Items.Contains(txtWhite.Text.Trim()))
            {
                lstWhites.Items.Add(txtWhite.Text.Trim());
                txtWhite.Text = "";
            }
        }

        private void btnAddBlack_Click(object sender, EventArgs e)
        {
            // Same rules as the include list: trimmed, non-empty and no duplicates.
            if (txtBlack.Text.Trim().Length == 0)
            {
                MessageBox.Show("输入的字符串长度不能为0。");
                txtBlack.BackColor = Color.Yellow;
                txtBlack.Focus();
                return;
            }
            if (!lstBlacks.Items.Contains(txtBlack.Text.Trim()))
            {
                lstBlacks.Items.Add(txtBlack.Text.Trim());
                txtBlack.Text = "";
            }
        }

        private void btnDeleteWhites_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the click does nothing then.
            if (lstWhites.SelectedIndex >= 0)
            {
                lstWhites.Items.RemoveAt(lstWhites.SelectedIndex);
            }
        }

        private void btnClearWhite_Click(object sender, EventArgs e)
        {
            lstWhites.Items.Clear();
        }

        private void btnDeleteBlack_Click(object sender, EventArgs e)
        {
            if (lstBlacks.SelectedIndex >= 0)
            {
                lstBlacks.Items.RemoveAt(lstBlacks.SelectedIndex);
            }
        }

        private void btnClearBlack_Click(object sender, EventArgs e)
        {
            lstBlacks.Items.Clear();
        }

        private void FrmNewTask_2_Load(object sender, EventArgs e)
        {
            for (int i = 0; i < FormMain._CurrectAppDB.DownloadUrls.Rows.Count; i++)
            {
                string value = Regex.Match(FormMain._CurrectAppDB.DownloadUrls.Rows[i]["Url"].ToString(), "(?<=//)[^/]+(?=/)", RegexOptions.IgnoreCase).Value;
                lstWhites.Items.Add(value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout relies on docking order: the heading panels and the include area dock to the top,
        /// the save button and the exclude input dock to the bottom, and the exclude list fills the
        /// remaining space; the click and Load handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmNewTask_2));
            panel1 = new Panel();
            label2 = new Label();
            panel2 = new Panel();
            panel7 = new Panel();
            lstWhites = new ListBox();
            panel5 = new Panel();
            btnClearWhite = new Button();
            btnDeleteWhites = new Button();
            panel3 = new Panel();
            btnAddWhite = new Button();
            txtWhite = new TextBox();
            panel4 = new Panel();
            label1 = new Label();
            panel6 = new Panel();
            btnNext = new Button();
            panel8 = new Panel();
            btnAddBlack = new Button();
            txtBlack = new TextBox();
            panel9 = new Panel();
            btnClearBlack = new Button();
            btnDeleteBlack = new Button();
            panel10 = new Panel();
            lstBlacks = new ListBox();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            panel7.SuspendLayout();
            panel5.SuspendLayout();
            panel3.SuspendLayout();
            panel4.SuspendLayout();
            panel6.SuspendLayout();
            panel8.SuspendLayout();
            panel9.SuspendLayout();
            panel10.SuspendLayout();
            SuspendLayout();
            panel1.BackColor = Color.FromArgb(255, 255, 192);
            panel1.Controls.Add(label2);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(1029, 51);
            panel1.TabIndex = 0;
            label2.AutoSize = true;
            label2.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            label2.Location = new Point(12, 18);
            label2.Name = "label2";
            label2.Size = new Size(375, 15);
            label2.TabIndex = 7;
            label2.Text = "1、圈定，仅仅搜索网址中包含下列全部字符串的网页。";
            panel2.Controls.Add(panel7);
            panel2.Controls.Add(panel5);
            panel2.Controls.Add(panel3);
            panel2.Dock = DockStyle.Top;
            panel2.Location = new Point(0, 51);
            panel2.Name = "panel2";
            panel2.Size = new Size(1029, 193);
            panel2.TabIndex = 1;
            panel7.Controls.Add(lstWhites);
            panel7.Dock = DockStyle.Fill;
            panel7.Location = new Point(0, 0);
            panel7.Name = "panel7";
            panel7.Size = new Size(862, 145);
            panel7.TabIndex = 2;
            lstWhites.Dock = DockStyle.Fill;
            lstWhites.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            lstWhites.FormattingEnabled = true;
            lstWhites.ItemHeight = 15;
            lstWhites.Location = new Point(0, 0);
            lstWhites.Name = "lstWhites";
            lstWhites.Size = new Size(862, 145);
            lstWhites.TabIndex = 7;
            panel5.Controls.Add(btnClearWhite);
            panel5.Controls.Add(btnDeleteWhites);
            panel5.Dock = DockStyle.Right;
            panel5.Location = new Point(862, 0);
            panel5.Name = "panel5";
            panel5.Size = new Size(167, 145);
            panel5.TabIndex = 1;
            btnClearWhite.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnClearWhite.Location = new Point(6, 45);
            btnClearWhite.Name = "btnClearWhite";
            btnClearWhite.Size = new Size(149, 33);
            btnClearWhite.TabIndex = 11;
            btnClearWhite.Text = "清空";
            btnClearWhite.UseVisualStyleBackColor = true;
            btnClearWhite.Click += new EventHandler(btnClearWhite_Click);
            btnDeleteWhites.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnDeleteWhites.Location = new Point(6, 6);
            btnDeleteWhites.Name = "btnDeleteWhites";
            btnDeleteWhites.Size = new Size(149, 33);
            btnDeleteWhites.TabIndex = 10;
            btnDeleteWhites.Text = "删除选定";
            btnDeleteWhites.UseVisualStyleBackColor = true;
            btnDeleteWhites.Click += new EventHandler(btnDeleteWhites_Click);
            panel3.Controls.Add(btnAddWhite);
            panel3.Controls.Add(txtWhite);
            panel3.Dock = DockStyle.Bottom;
            panel3.Location = new Point(0, 145);
            panel3.Name = "panel3";
            panel3.Size = new Size(1029, 48);
            panel3.TabIndex = 0;
            btnAddWhite.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnAddWhite.Location = new Point(868, 7);
            btnAddWhite.Name = "btnAddWhite";
            btnAddWhite.Size = new Size(149, 33);
            btnAddWhite.TabIndex = 8;
            btnAddWhite.Text = "添加";
            btnAddWhite.UseVisualStyleBackColor = true;
            btnAddWhite.Click += new EventHandler(btnAddWhite_Click);
            txtWhite.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            txtWhite.Location = new Point(16, 10);
            txtWhite.MaxLength = 250;
            txtWhite.Name = "txtWhite";
            txtWhite.Size = new Size(846, 25);
            txtWhite.TabIndex = 7;
            panel4.BackColor = Color.FromArgb(255, 255, 192);
            panel4.Controls.Add(label1);
            panel4.Dock = DockStyle.Top;
            panel4.Location = new Point(0, 244);
            panel4.Name = "panel4";
            panel4.Size = new Size(1029, 51);
            panel4.TabIndex = 3;
            label1.AutoSize = true;
            label1.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            label1.Location = new Point(12, 17);
            label1.Name = "label1";
            label1.Size = new Size(375, 15);
            label1.TabIndex = 8;
            label1.Text = "1、排除，网址中含有下面字符串之一的网页将被忽略。";
            panel6.Controls.Add(btnNext);
            panel6.Dock = DockStyle.Bottom;
            panel6.Location = new Point(0, 578);
            panel6.Name = "panel6";
            panel6.Size = new Size(1029, 54);
            panel6.TabIndex = 5;
            btnNext.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnNext.Location = new Point(868, 9);
            btnNext.Name = "btnNext";
            btnNext.Size = new Size(149, 33);
            btnNext.TabIndex = 7;
            btnNext.Text = "保存并加载";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += new EventHandler(btnNext_Click);
            panel8.Controls.Add(btnAddBlack);
            panel8.Controls.Add(txtBlack);
            panel8.Dock = DockStyle.Bottom;
            panel8.Location = new Point(0, 530);
            panel8.Name = "panel8";
            panel8.Size = new Size(1029, 48);
            panel8.TabIndex = 6;
            btnAddBlack.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnAddBlack.Location = new Point(868, 7);
            btnAddBlack.Name = "btnAddBlack";
            btnAddBlack.Size = new Size(149, 33);
            btnAddBlack.TabIndex = 8;
            btnAddBlack.Text = "添加";
            btnAddBlack.UseVisualStyleBackColor = true;
            btnAddBlack.Click += new EventHandler(btnAddBlack_Click);
            txtBlack.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            txtBlack.Location = new Point(16, 10);
            txtBlack.MaxLength = 250;
            txtBlack.Name = "txtBlack";
            txtBlack.Size = new Size(846, 25);
            txtBlack.TabIndex = 7;
            panel9.Controls.Add(btnClearBlack);
            panel9.Controls.Add(btnDeleteBlack);
            panel9.Dock = DockStyle.Right;
            panel9.Location = new Point(862, 295);
            panel9.Name = "panel9";
            panel9.Size = new Size(167, 235);
            panel9.TabIndex = 7;
            btnClearBlack.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnClearBlack.Location = new Point(6, 45);
            btnClearBlack.Name = "btnClearBlack";
            btnClearBlack.Size = new Size(149, 33);
            btnClearBlack.TabIndex = 11;
            btnClearBlack.Text = "清空";
            btnClearBlack.UseVisualStyleBackColor = true;
            btnClearBlack.Click += new EventHandler(btnClearBlack_Click);
            btnDeleteBlack.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            btnDeleteBlack.Location = new Point(6, 6);
            btnDeleteBlack.Name = "btnDeleteBlack";
            btnDeleteBlack.Size = new Size(149, 33);
            btnDeleteBlack.TabIndex = 10;
            btnDeleteBlack.Text = "删除选定";
            btnDeleteBlack.UseVisualStyleBackColor = true;
            btnDeleteBlack.Click += new EventHandler(btnDeleteBlack_Click);
            panel10.Controls.Add(lstBlacks);
            panel10.Dock = DockStyle.Fill;
            panel10.Location = new Point(0, 295);
            panel10.Name = "panel10";
            panel10.Size = new Size(862, 235);
            panel10.TabIndex = 8;
            lstBlacks.Dock = DockStyle.Fill;
            lstBlacks.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            lstBlacks.FormattingEnabled = true;
            lstBlacks.ItemHeight = 15;
            lstBlacks.Location = new Point(0, 0);
            lstBlacks.Name = "lstBlacks";
            lstBlacks.Size = new Size(862, 235);
            lstBlacks.TabIndex = 7;
            AutoScaleDimensions = new SizeF(8f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1029, 632);
            Controls.Add(panel10);
            Controls.Add(panel9);
            Controls.Add(panel8);
            Controls.Add(panel6);
            Controls.Add(panel4);
            Controls.Add(panel2);
            Controls.Add(panel1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmNewTask_2";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "新增任务#第二步";
            Load += new EventHandler(FrmNewTask_2_Load);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            panel7.ResumeLayout(false);
            panel5.ResumeLayout(false);
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            panel4.ResumeLayout(false);
            panel4.PerformLayout();
            panel6.ResumeLayout(false);
            panel8.ResumeLayout(false);
            panel8.PerformLayout();
            panel9.ResumeLayout(false);
            panel10.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
