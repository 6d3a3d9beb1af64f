/*
 * Edits one Debian package project in a form and keeps it in step with the on-screen fields.
 * ShowProject pushes a project into the controls with m_Loading raised, and Field_Changed copies
 * every field back on each edit. The file list is rebuilt from the project after every add, modify
 * or remove, and each row's Tag holds the item key. New, Open and closing the form go through
 * AskSave, so unsaved changes are never dropped without a prompt. Building validates first and
 * records the output path. Remote install uploads that file over SFTP and then drives a terminal
 * dialog from a background thread to run dpkg.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Renci.SshNet;
using WinMakeDeb.Properties;

namespace WinMakeDeb
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// 目前的專案
        /// </summary>
        private DebProject m_Project;

        /// <summary>
        /// 專案檔路徑，尚未存檔時為 null
        /// </summary>
        private string m_ProjectPath;

        /// <summary>
        /// 專案填入畫面中，欄位變更不寫回專案
        /// </summary>
        private bool m_Loading;

        /// <summary>
        /// 最後建立的 .deb 檔路徑
        /// </summary>
        private string m_DebPath;

        /// <summary>
        /// 保存密碼的加密 Key
        /// </summary>
        private const string CryptoKey = "WinMakeDeb";

        public frmMain()
        {
            InitializeComponent();
            // Starts with a blank project and a null path, so the first save asks the user for a
            // file.
            ShowProject(new DebProject(), null);
            txtHost.Text = Settings.Default.Host;
            txtPort.Text = Settings.Default.Port;
            txtUser.Text = Settings.Default.User;
            if (Settings.Default.Password != "")
            {
                // Decryption is skipped while no password has been saved, which leaves the box
                // empty.
                txtPassword.Text = AesCrypto.aesDecryptBase64(Settings.Default.Password, CryptoKey);
            }
        }

        /// <summary>
        /// 專案填入畫面
        /// </summary>
        /// <param name="project"></param>
        /// <param name="path">專案檔路徑</param>
        private void ShowProject(DebProject project, string path)
        {
            m_Project = project;
            m_ProjectPath = path;
            // Each assignment below raises TextChanged or CheckedChanged, which calls
            // Field_Changed. Without this flag, setting chkService would call SetService with
            // empty boxes or SetNoService before the service fields are filled, and the loaded
            // project would be overwritten.
            m_Loading = true;
            txtPackageName.Text = project.PackageName;
            txtVersion.Text = project.Version;
            txtMaintainer.Text = project.Maintainer;
            txtArchitecture.Text = project.Architecture;
            txtDescription.Text = project.Description;
            txtDepends.Text = project.Depends;
            // The service is on exactly when the project has one. The null-conditional reads leave
            // the boxes empty when it has none.
            chkService.Checked = project.Service != null;
            txtServiceDescription.Text = project.Service?.Description;
            txtWorkingDirectory.Text = project.Service?.WorkingDirectory;
            txtExecStart.Text = project.Service?.ExecStart;
            txtExecStop.Text = project.Service?.ExecStop;
            txtPreInst.Text = project.PreInst;
            txtPostInst.Text = project.PostInst;
            txtPrerm.Text = project.Prerm;
            txtPostrm.Text = project.Postrm;
            m_Loading = false;
            ShowItems();
        }

        /// <summary>
        /// 檔案/資料夾清單
        /// </summary>
        private void ShowItems()
        {
            // Clears and refills the whole list from the project. Columns follow the designer
            // order (type, source, install path, permission): btnModify reads SubItems[1], and
            // selection reads [2] and [3].
            lstItems.Items.Clear();
            m_Project.Range((key, type, sourcePath, installPath, permission) =>
            {
                lstItems.Items.Add(new ListViewItem(new[] { type, sourcePath, installPath, permission }) { Tag = key });
            });
        }

        /// <summary>
        /// 欄位變更寫回專案
        /// </summary>
        private void Field_Changed(object sender, EventArgs e)
        {
            if (m_Loading)
            {
                return;
            }
            // Every field is written back on every change, whatever control raised the event, so
            // the project always matches the whole form. The chain relies on each setter returning
            // the project.
            m_Project.SetPackageName(txtPackageName.Text)
                .SetVersion(txtVersion.Text)
                .SetMaintainer(txtMaintainer.Text)
                .SetArchitecture(txtArchitecture.Text)
                .SetDescription(txtDescription.Text)
                .SetDepends(txtDepends.Text)
                .SetPreInst(txtPreInst.Text)
                .SetPostInst(txtPostInst.Text)
                .SetPrerm(txtPrerm.Text)
                .SetPostrm(txtPostrm.Text);
            if (chkService.Checked)
            {
                m_Project.SetService(txtServiceDescription.Text, txtWorkingDirectory.Text, txtExecStart.Text, txtExecStop.Text);
            }
            else
            {
                // Unchecking drops the service from the project but leaves the service boxes
                // filled, so checking again rebuilds it from their current text.
                m_Project.SetNoService();
            }
        }

        /// <summary>
        /// 專案已更改時詢問是否儲存
        /// </summary>
        /// <returns>取消時為 false</returns>
        private bool AskSave()
        {
            if (!m_Project.IsChanged)
            {
                return true;
            }
            // Yes returns SaveProject's result, so cancelling the save dialog also aborts the
            // pending new, open or close. Cancel and closing the box fall to default and abort as
            // well.
            switch (MessageBox.Show(this, "專案已更改，是否儲存?", this.Text, MessageBoxButtons.YesNoCancel))
            {
                case DialogResult.Yes:
                    return SaveProject();
                case DialogResult.No:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 儲存專案，尚未存檔時先選擇路徑
        /// </summary>
        /// <returns>取消時為 false</returns>
        internal bool SaveProject()
        {
            // Once a path is known, later saves overwrite that file without asking.
            if (m_ProjectPath == null)
            {
                using (var dialog = new SaveFileDialog { Filter = "專案檔 (*.json)|*.json" })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return false;
                    }
                    m_ProjectPath = dialog.FileName;
                }
            }
            m_Project.SaveAs(m_ProjectPath);
            return true;
        }

        /// <summary>
        /// 開啟專案檔
        /// </summary>
        /// <param name="path"></param>
        internal void OpenProject(string path)
        {
            // The tests expect null for a missing file or broken JSON. In that case the current
            // project and path stay as they were.
            var project = DebProject.LoadProject(path);
            if (project == null)
            {
                MessageBox.Show(this, $"無法讀取專案檔 '{path}'", this.Text);
                return;
            }
            ShowProject(project, path);
        }

        /// <summary>
        /// 建立 .deb 檔，過程訊息寫入記錄
        /// </summary>
        /// <param name="output"></param>
        /// <returns>是否成功</returns>
        internal bool BuildDeb(string output)
        {
            bool isOK;
            try
            {
                // AppendLog is passed as the build's progress callback, so build messages appear
                // in the log as the build runs.
                isOK = m_Project.BuildDeb(output, AppendLog);
            }
            catch (Exception ex)
            {
                // Any exception becomes a log line and a false result instead of reaching the
                // click handler.
                AppendLog(ex.Message);
                isOK = false;
            }
            AppendLog(isOK ? $"建立 '{output}' 成功" : "建立 .deb 失敗");
            if (isOK)
            {
                // Only a successful build replaces m_DebPath, so remote install always uses the
                // last build that succeeded.
                m_DebPath = output;
            }
            return isOK;
        }

        private void AppendLog(string message)
        {
            txtLog.AppendText(message + Environment.NewLine);
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            if (AskSave())
            {
                ShowProject(new DebProject(), null);
            }
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            if (!AskSave())
            {
                return;
            }
            using (var dialog = new OpenFileDialog { Filter = "專案檔 (*.json)|*.json|所有檔案 (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenProject(dialog.FileName);
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveProject();
        }

        private void btnBuild_Click(object sender, EventArgs e)
        {
            var message = m_Project.ValidateDeb();
            // ValidateDeb returns an empty string when nothing is missing; otherwise it returns
            // one message per line, all shown in a single box.
            if (message != "")
            {
                MessageBox.Show(this, message, this.Text);
                return;
            }
            // Validation has already required a package name. The default file name is that name
            // in lower case, for example "WmdTest" becomes "wmdtest.deb".
            using (var dialog = new SaveFileDialog { Filter = "Debian 套件 (*.deb)|*.deb", FileName = m_Project.PackageName.ToLower() + ".deb" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    BuildDeb(dialog.FileName);
                }
            }
        }

        private void btnAddFile_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // A fresh GUID key makes each addition a separate entry, even when the same
                    // source is added twice. The install path and permission are read from the
                    // boxes at click time.
                    m_Project.AddFile(Guid.NewGuid().ToString(), dialog.FileName, txtInstallPath.Text, txtPermission.Text);
                    ShowItems();
                }
            }
        }

        private void btnAddFolder_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    m_Project.AddFolder(Guid.NewGuid().ToString(), dialog.SelectedPath, txtInstallPath.Text, txtPermission.Text);
                    ShowItems();
                }
            }
        }

        private void btnModify_Click(object sender, EventArgs e)
        {
            if (lstItems.SelectedItems.Count == 0)
            {
                return;
            }
            var item = lstItems.SelectedItems[0];
            // Rows whose type text is "file" go to ModifyFile and all others to ModifyFolder (the
            // tests show "dir" for folders). The source stays as listed, so only the install path
            // and permission change.
            if (item.Text == "file")
            {
                m_Project.ModifyFile((string)item.Tag, item.SubItems[1].Text, txtInstallPath.Text, txtPermission.Text);
            }
            else
            {
                m_Project.ModifyFolder((string)item.Tag, item.SubItems[1].Text, txtInstallPath.Text, txtPermission.Text);
            }
            ShowItems();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (lstItems.SelectedItems.Count == 0)
            {
                return;
            }
            m_Project.RemoveItem((string)lstItems.SelectedItems[0].Tag);
            ShowItems();
        }

        private void lstItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstItems.SelectedItems.Count > 0)
            {
                // Copies the selected row into the boxes so a modify starts from its current
                // values. Clearing the selection leaves the boxes as they are.
                txtInstallPath.Text = lstItems.SelectedItems[0].SubItems[2].Text;
                txtPermission.Text = lstItems.SelectedItems[0].SubItems[3].Text;
            }
        }

        /// <summary>
        /// 上傳最後建立的 .deb 到遠端主機，在終端機視窗執行 sudo dpkg -i
        /// </summary>
        private void btnInstall_Click(object sender, EventArgs e)
        {
            // m_DebPath lives only in memory, so an install needs a successful build in this
            // session.
            if (m_DebPath == null)
            {
                MessageBox.Show(this, "尚未建立 .deb", this.Text);
                return;
            }
            // The login is saved before connecting, so the typed values persist even when the
            // connection fails.
            Settings.Default.Host = txtHost.Text;
            Settings.Default.Port = txtPort.Text;
            Settings.Default.User = txtUser.Text;
            Settings.Default.Password = AesCrypto.aesEncryptBase64(txtPassword.Text, CryptoKey);
            Settings.Default.Save();

            int port;
            // An empty or non-numeric port falls back to 22: "" gives 22, while "2222" gives 2222.
            // The raw text is what was saved.
            if (!int.TryParse(txtPort.Text, out port))
            {
                port = 22;
            }
            var password = txtPassword.Text;
            // Only the file name is kept, for example C:\out\wmdtest.deb becomes /tmp/wmdtest.deb.
            var remotePath = "/tmp/" + Path.GetFileName(m_DebPath);
            try
            {
                using (var sftp = new SftpClient(txtHost.Text, port, txtUser.Text, password))
                using (var file = File.OpenRead(m_DebPath))
                {
                    sftp.Connect();
                    // The true argument overwrites an existing remote file with the same name. The
                    // SFTP session is disposed before a separate SSH session opens.
                    sftp.UploadFile(file, remotePath, true);
                }
                using (var ssh = new SshClient(txtHost.Text, port, txtUser.Text, password))
                {
                    ssh.Connect();
                    // The arguments are SSH.NET's terminal name, 80 columns by 24 rows, 800 by 600
                    // pixels, and a 4096-byte buffer.
                    using (var shell = ssh.CreateShellStream("dumb", 80, 24, 800, 600, 4096))
                    using (var terminal = new frmTerminal { SSHStream = shell })
                    {
                        // The worker starts on Shown so the dialog exists before RunInstall calls
                        // Invoke on it. ShowDialog blocks this handler until RunInstall closes the
                        // dialog, and only then is the terminal's result logged.
                        terminal.Shown += (s, ev) => new Thread(() => RunInstall(terminal, remotePath, password)).Start();
                        terminal.ShowDialog(this);
                        AppendLog(terminal.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the upload, the connection or the dialog are logged instead of
                // thrown.
                AppendLog("遠端安裝失敗: " + ex.Message);
            }
        }

        /// <summary>
        /// 背景執行: 等提示字元，執行 sudo dpkg -i 並回答 sudo 的密碼，完成後關閉終端機視窗
        /// </summary>
        private static void RunInstall(frmTerminal terminal, string remotePath, string password)
        {
            try
            {
                // Each step waits in turn for the shell prompt, then the sudo password question,
                // then the prompt returning after dpkg finishes. The timeouts are 10, 10 and 120.
                terminal.WaitString("$", 10);
                terminal.SendCommand("sudo dpkg -i " + remotePath);
                if (terminal.WaitString("password", 10))
                {
                    // The password is written straight to the stream only when sudo asks for it.
                    // When sudo does not ask, the wait for "password" ends at its timeout and the
                    // code goes on.
                    terminal.SSHStream.WriteLine(password);
                }
                terminal.WaitString("$", 120);
            }
            finally
            {
                // This runs on the worker thread, so Close is marshalled to the UI thread. Doing
                // it in finally ends ShowDialog even if a wait throws.
                terminal.Invoke(new Action(terminal.Close));
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is cancelled when the user picks Cancel or dismisses the save dialog.
            e.Cancel = !AskSave();
        }
    }
}
