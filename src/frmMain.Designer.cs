using System.Drawing;
using System.Windows.Forms;

namespace WinMakeDeb
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnNew = new Button { Text = "新增", Location = new Point(12, 12) };
            this.btnOpen = new Button { Text = "開啟", Location = new Point(93, 12) };
            this.btnSave = new Button { Text = "儲存", Location = new Point(174, 12) };
            this.btnBuild = new Button { Text = "建立 .deb", Location = new Point(255, 12), Width = 90 };
            this.txtPackageName = new TextBox { Location = new Point(90, 50), Width = 220 };
            this.txtVersion = new TextBox { Location = new Point(90, 79), Width = 220 };
            this.txtMaintainer = new TextBox { Location = new Point(90, 108), Width = 220 };
            this.txtArchitecture = new TextBox { Location = new Point(90, 137), Width = 220 };
            this.txtDescription = new TextBox { Location = new Point(90, 166), Width = 220 };
            this.txtDepends = new TextBox { Location = new Point(90, 195), Width = 220 };
            this.chkService = new CheckBox { Text = "服務", Location = new Point(12, 224) };
            this.txtServiceDescription = new TextBox { Location = new Point(90, 253), Width = 220 };
            this.txtWorkingDirectory = new TextBox { Location = new Point(90, 282), Width = 220 };
            this.txtExecStart = new TextBox { Location = new Point(90, 311), Width = 220 };
            this.txtExecStop = new TextBox { Location = new Point(90, 340), Width = 220 };
            this.txtPreInst = new TextBox { Location = new Point(330, 68), Size = new Size(300, 125), Multiline = true, ScrollBars = ScrollBars.Both };
            this.txtPostInst = new TextBox { Location = new Point(640, 68), Size = new Size(300, 125), Multiline = true, ScrollBars = ScrollBars.Both };
            this.txtPrerm = new TextBox { Location = new Point(330, 218), Size = new Size(300, 125), Multiline = true, ScrollBars = ScrollBars.Both };
            this.txtPostrm = new TextBox { Location = new Point(640, 218), Size = new Size(300, 125), Multiline = true, ScrollBars = ScrollBars.Both };
            this.lstItems = new ListView { Location = new Point(12, 375), Size = new Size(618, 180), View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            this.lstItems.Columns.Add("類型", 50);
            this.lstItems.Columns.Add("來源", 260);
            this.lstItems.Columns.Add("安裝路徑", 200);
            this.lstItems.Columns.Add("權限", 90);
            this.txtInstallPath = new TextBox { Location = new Point(710, 375), Width = 230 };
            this.txtPermission = new TextBox { Location = new Point(710, 404), Width = 230, Text = "rwxr-xr-x" };
            this.btnAddFile = new Button { Text = "加入檔案", Location = new Point(640, 435), Width = 95 };
            this.btnAddFolder = new Button { Text = "加入資料夾", Location = new Point(745, 435), Width = 95 };
            this.btnModify = new Button { Text = "修改", Location = new Point(640, 466), Width = 95 };
            this.btnRemove = new Button { Text = "移除", Location = new Point(745, 466), Width = 95 };
            this.txtHost = new TextBox { Location = new Point(50, 565), Width = 150 };
            this.txtPort = new TextBox { Location = new Point(260, 565), Width = 50 };
            this.txtUser = new TextBox { Location = new Point(360, 565), Width = 120 };
            this.txtPassword = new TextBox { Location = new Point(530, 565), Width = 120, PasswordChar = '*' };
            this.btnInstall = new Button { Text = "遠端安裝", Location = new Point(660, 563), Width = 95 };
            this.txtLog = new TextBox { Location = new Point(12, 595), Size = new Size(928, 125), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
            this.SuspendLayout();
            // 
            // 事件
            // 
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnBuild.Click += new System.EventHandler(this.btnBuild_Click);
            this.btnAddFile.Click += new System.EventHandler(this.btnAddFile_Click);
            this.btnAddFolder.Click += new System.EventHandler(this.btnAddFolder_Click);
            this.btnModify.Click += new System.EventHandler(this.btnModify_Click);
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            this.lstItems.SelectedIndexChanged += new System.EventHandler(this.lstItems_SelectedIndexChanged);
            this.chkService.CheckedChanged += new System.EventHandler(this.Field_Changed);
            foreach (var textBox in new[] { this.txtPackageName, this.txtVersion, this.txtMaintainer, this.txtArchitecture, this.txtDescription, this.txtDepends,
                this.txtServiceDescription, this.txtWorkingDirectory, this.txtExecStart, this.txtExecStop, this.txtPreInst, this.txtPostInst, this.txtPrerm, this.txtPostrm })
            {
                textBox.TextChanged += new System.EventHandler(this.Field_Changed);
            }
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(954, 730);
            this.Controls.AddRange(new Control[] {
                this.btnNew, this.btnOpen, this.btnSave, this.btnBuild,
                new Label { Text = "產品名稱", Location = new Point(12, 53), AutoSize = true }, this.txtPackageName,
                new Label { Text = "版號", Location = new Point(12, 82), AutoSize = true }, this.txtVersion,
                new Label { Text = "作者", Location = new Point(12, 111), AutoSize = true }, this.txtMaintainer,
                new Label { Text = "架構", Location = new Point(12, 140), AutoSize = true }, this.txtArchitecture,
                new Label { Text = "描述", Location = new Point(12, 169), AutoSize = true }, this.txtDescription,
                new Label { Text = "依賴", Location = new Point(12, 198), AutoSize = true }, this.txtDepends,
                this.chkService,
                new Label { Text = "描述", Location = new Point(30, 256), AutoSize = true }, this.txtServiceDescription,
                new Label { Text = "工作路徑", Location = new Point(30, 285), AutoSize = true }, this.txtWorkingDirectory,
                new Label { Text = "啟動指令", Location = new Point(30, 314), AutoSize = true }, this.txtExecStart,
                new Label { Text = "停止指令", Location = new Point(30, 343), AutoSize = true }, this.txtExecStop,
                new Label { Text = "preinst", Location = new Point(330, 50), AutoSize = true }, this.txtPreInst,
                new Label { Text = "postinst", Location = new Point(640, 50), AutoSize = true }, this.txtPostInst,
                new Label { Text = "prerm", Location = new Point(330, 200), AutoSize = true }, this.txtPrerm,
                new Label { Text = "postrm", Location = new Point(640, 200), AutoSize = true }, this.txtPostrm,
                this.lstItems,
                new Label { Text = "安裝路徑", Location = new Point(640, 378), AutoSize = true }, this.txtInstallPath,
                new Label { Text = "權限", Location = new Point(640, 407), AutoSize = true }, this.txtPermission,
                this.btnAddFile, this.btnAddFolder, this.btnModify, this.btnRemove,
                new Label { Text = "主機", Location = new Point(12, 568), AutoSize = true }, this.txtHost,
                new Label { Text = "連接埠", Location = new Point(210, 568), AutoSize = true }, this.txtPort,
                new Label { Text = "帳號", Location = new Point(320, 568), AutoSize = true }, this.txtUser,
                new Label { Text = "密碼", Location = new Point(490, 568), AutoSize = true }, this.txtPassword,
                this.btnInstall,
                this.txtLog });
            this.Name = "frmMain";
            this.Text = "WinMakeDeb";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Button btnNew;
        private Button btnOpen;
        private Button btnSave;
        private Button btnBuild;
        internal TextBox txtPackageName;
        internal TextBox txtVersion;
        internal TextBox txtMaintainer;
        internal TextBox txtArchitecture;
        internal TextBox txtDescription;
        internal TextBox txtDepends;
        internal CheckBox chkService;
        internal TextBox txtServiceDescription;
        internal TextBox txtWorkingDirectory;
        internal TextBox txtExecStart;
        internal TextBox txtExecStop;
        internal TextBox txtPreInst;
        internal TextBox txtPostInst;
        internal TextBox txtPrerm;
        internal TextBox txtPostrm;
        internal ListView lstItems;
        internal TextBox txtInstallPath;
        internal TextBox txtPermission;
        private Button btnAddFile;
        private Button btnAddFolder;
        private Button btnModify;
        internal Button btnRemove;
        internal TextBox txtHost;
        internal TextBox txtPort;
        internal TextBox txtUser;
        internal TextBox txtPassword;
        internal Button btnInstall;
        internal TextBox txtLog;
    }
}
