/*
 * Models a Debian package project: control fields, an optional systemd service, maintainer scripts
 * and a list of files and folders to install. The UI edits it through chainable Set, Add, Modify
 * and Remove methods, which raise IsChanged. LoadProject and SaveAs move the project to and from
 * JSON and clear that flag. ValidateDeb reports problems as text lines. BuildDeb stages everything
 * in a temporary folder, writes the control file and the scripts, and copies the payload. It then
 * packs control.tar.xz and data.tar.xz with TarXzMaker and joins them into a .deb with ar.exe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft;
using Newtonsoft.Json;

namespace WinMakeDeb
{
    /// <summary>
    /// Serves as both the editable model and its JSON form. Json.NET fills the private setters
    /// through their JsonProperty names and runs the public constructor first, so constructor
    /// defaults remain for any field the file lacks.
    /// </summary>
    public class DebProject
    {
        /// <summary>
        /// 是否已更改
        /// </summary>
        [JsonIgnore]
        public bool IsChanged { get; private set; }

        /// <summary>
        /// 產品名稱
        /// </summary>
        [JsonProperty("Package")]
        public string PackageName { get; private set; }

        /// <summary>
        /// 版號
        /// </summary>
        [JsonProperty("Version")]
        public string Version { get; private set; }

        /// <summary>
        /// 作者
        /// </summary>
        [JsonProperty("Maintainer")]
        public string Maintainer { get; private set; }

        /// <summary>
        /// 架構
        /// </summary>
        [JsonProperty("Architecture")]
        public string Architecture { get; private set; }

        /// <summary>
        /// 描述
        /// </summary>
        [JsonProperty("Description")]
        public string Description { get; private set; }

        /// <summary>
        /// 依賴
        /// </summary>
        [JsonProperty("Depends")]
        public string Depends { get; private set; }

        /// <summary>
        /// Null means the package installs no systemd unit; ValidateDeb and BuildDeb both branch on
        /// it.
        /// </summary>
        [JsonProperty("Service")]
        public DebService Service { get; private set; }

        /// <summary>
        /// 安裝前執行
        /// </summary>
        [JsonProperty("PreInst")]
        public string PreInst { get; private set; }

        /// <summary>
        /// 安裝後執行
        /// </summary>
        [JsonProperty("PostInst")]
        public string PostInst { get; private set; }

        /// <summary>
        /// 移除前執行
        /// </summary>
        [JsonProperty("Prerm")]
        public string Prerm { get; private set; }

        /// <summary>
        /// 移除後執行
        /// </summary>
        [JsonProperty("Postrm")]
        public string Postrm { get; private set; }

        /// <summary>
        /// Payload entries in insertion order, saved under "Items"; outside code reaches them only
        /// through Range and the Add, Modify and Remove methods.
        /// </summary>
        [JsonProperty("Items")]
        private List<DebFileItem> m_Items;

        /// <summary>
        /// Rewrites a path into its short 8.3 form and returns 0 on failure; SetLastError lets
        /// Marshal.GetLastWin32Error read the cause afterwards.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint GetShortPathName(
            [MarshalAs(UnmanagedType.LPTStr)]
            string lpszLongPath,
            [MarshalAs(UnmanagedType.LPTStr)]
            StringBuilder lpszShortPath,
            [MarshalAs(UnmanagedType.U4)]uint cchBuffer);

        /// <summary>
        /// Used by BuildDeb to turn a Win32 error code into message text for the exception it
        /// throws.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern int FormatMessage(int flag, ref IntPtr source, int msgid, int langid, ref string buf, int size, ref IntPtr args);

        /// <summary>
        /// 委派
        /// </summary>
        public delegate void DelegateRange(string key, string type, string sourcePath, string installPath, string permission);
        
        /// <summary>
        /// A new project gets version 1.0, amd64, empty text fields and no items, while Depends and
        /// Service stay null. IsChanged starts true, so an unsaved new project counts as changed
        /// until SaveAs.
        /// </summary>
        public DebProject()
        {
            this.PackageName = "";
            this.Version = "1.0";
            this.Maintainer = "";
            this.Architecture = "amd64";
            this.Description = "";
            
            this.PreInst = "";
            this.PostInst = "";
            this.Prerm = "";
            this.Postrm = "";

            IsChanged = true;
            m_Items = new List<DebFileItem>();
        }

        /// <summary>
        /// 設定架構
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetArchitecture(string value)
        {
            // The |= keeps the flag raised once set: assigning the current value never clears it,
            // and only LoadProject and SaveAs reset it. Each setter returns this so calls can be
            // chained.
            IsChanged |= (Architecture != value);
            Architecture = value;
            return this;
        }

        /// <summary>
        /// 設定產品名稱
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetPackageName(string value)
        {
            IsChanged |= (PackageName != value);
            PackageName = value;
            return this;
        }

        /// <summary>
        /// 設定版號
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetVersion(string value)
        {
            IsChanged |= (Version != value);
            Version = value;
            return this;
        }

        /// <summary>
        /// 設定作者
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetMaintainer(string value)
        {
            IsChanged |= (Maintainer != value);
            Maintainer = value;
            return this;
        }

        /// <summary>
        /// 設定描述
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetDescription(string value)
        {
            IsChanged |= (Description != value);
            Description = value;
            return this;
        }

        /// <summary>
        /// 設定依賴
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetDepends(string value)
        {
            IsChanged |= (Depends != value);
            Depends = value;
            return this;
        }

        /// <summary>
        /// 設定服務
        /// </summary>
        /// <param name="description"></param>
        /// <param name="execStart"></param>
        /// <param name="execStop"></param>
        public DebProject SetService(string description, string workingDirectory, string execStart, string execStop)
        {
            // The flag rises when there was no service or any of the four fields differs; the
            // service object is replaced either way.
            IsChanged |= (Service == null || 
                Service.Description != description ||
                Service.WorkingDirectory != workingDirectory ||
                Service.ExecStart != execStart ||
                Service.ExecStop != execStop);
                
            this.Service = new DebService { 
                Description = description,
                WorkingDirectory = workingDirectory,
                ExecStart = execStart,
                ExecStop = execStop,
            };
            return this;
        }

        /// <summary>
        /// 設定服務
        /// </summary>
        public DebProject SetNoService()
        {
            // Clearing counts as a change only when a service existed before.
            IsChanged |= (this.Service != null);
            this.Service = null;
            return this;
        }

        /// <summary>
        /// 設定-安裝前執行
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetPreInst(string value)
        {
            IsChanged |= (PreInst != value);
            PreInst = value;
            return this;
        }

        /// <summary>
        /// 設定-安裝後執行
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetPostInst(string value)
        {
            IsChanged |= (PostInst != value);
            PostInst = value;
            return this;
        }

        /// <summary>
        /// 設定-移除前執行
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetPrerm(string value)
        {
            IsChanged |= (Prerm != value);
            Prerm = value;
            return this;
        }

        /// <summary>
        /// 設定-移除後執行
        /// </summary>
        /// <param name="value"></param>
        public DebProject SetPostrm(string value)
        {
            IsChanged |= (Postrm != value);
            Postrm = value;
            return this;
        }

        /// <summary>
        /// 檔案/目錄數量
        /// </summary>
        /// <returns></returns>
        public DebProject Range(DelegateRange delegateRange)
        {
            // Calls the delegate once per entry in list order, passing the entry's fields in the
            // delegate's parameter order. Adding or removing entries from inside the callback
            // would make this foreach throw.
            foreach(var item in m_Items)
            {
                delegateRange(item.Index, item.Type, item.SourcePath, item.InstallPath, item.Permission);
            }
            return this;
        }

        /// <summary>
        /// 加入檔案
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="installPath"></param>
        /// <param name="permission"></param>
        public DebProject AddFile(string key, string sourcePath, string installPath, string permission)
        {
            // Keys are not checked for uniqueness; Modify and Remove act only on the first entry
            // whose Index matches.
            IsChanged = true;
            m_Items.Add(new DebFileItem
            {
                Index = key,
                Type = "file",
                SourcePath = sourcePath,
                InstallPath = installPath,
                Permission = permission
            });
            return this;
        }

        /// <summary>
        /// 修改檔案
        /// </summary>
        /// <param name="key"></param>
        /// <param name="sourcePath"></param>
        /// <param name="installPath"></param>
        /// <param name="permission"></param>
        public DebProject ModifyFile(string key, string sourcePath, string installPath, string permission)
        {
            // The flag is set even when no entry matches, in which case the list is left as it
            // was. Because Type is rewritten, this can also turn a folder entry into a file entry
            // under the same key.
            IsChanged = true;
            foreach (var item in m_Items)
            {
                if (item.Index == key)
                {
                    // Removing and re-adding moves the edited entry to the end, so an edit changes
                    // the order seen by Range and BuildDeb. The break ends the loop before the
                    // enumerator advances over the changed list.
                    m_Items.Remove(item);
                    m_Items.Add(new DebFileItem
                    {
                        Index = key,
                        Type = "file",
                        SourcePath = sourcePath,
                        InstallPath = installPath,
                        Permission = permission
                    });
                    break;
                }
            }
            return this;
        }

        /// <summary>
        /// 移除檔案或資料夾
        /// </summary>
        /// <param name="key"></param>
        public DebProject RemoveItem(string key)
        {
            // Unlike the Modify methods, the flag rises only when an entry is actually removed; an
            // unknown key changes nothing.
            foreach(var item in m_Items)
            {
                if(item.Index == key)
                {
                    IsChanged = true;
                    m_Items.Remove(item);
                    break;
                }
            }
            return this;
        }

        /// <summary>
        /// 修改資料夾
        /// </summary>
        /// <param name="key"></param>
        /// <param name="sourcePath"></param>
        /// <param name="installPath"></param>
        /// <param name="permission"></param>
        public DebProject ModifyFolder(string key, string sourcePath, string installPath, string permission)
        {
            // Same steps as ModifyFile, but it stores Type "dir", so the edited entry is moved to
            // the end and may change from a file to a folder.
            IsChanged = true;
            foreach (var item in m_Items)
            {
                if (item.Index == key)
                {
                    m_Items.Remove(item);
                    m_Items.Add(new DebFileItem
                    {
                        Index = key,
                        Type = "dir",
                        SourcePath = sourcePath,
                        InstallPath = installPath,
                        Permission = permission
                    });
                    break;
                }
            }
            return this;
        }

        /// <summary>
        /// 加入資料夾
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="installPath"></param>
        /// <param name="permission"></param>
        public DebProject AddFolder(string key, string sourcePath, string installPath, string permission)
        {
            // At build time a folder entry copies the whole source tree to InstallPath/<source
            // folder name>.
            IsChanged = true;
            m_Items.Add(new DebFileItem
            {
                Index = key,
                Type = "dir",
                SourcePath = sourcePath,
                InstallPath = installPath,
                Permission = permission
            });
            return this;
        }

        /// <summary>
        /// 讀取專案檔
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static DebProject LoadProject(string filePath)
        {
            // Returns null for a missing file and for any read or JSON failure. JSON that
            // deserializes to null also returns null, because the IsChanged access below throws
            // and is caught.
            if (!System.IO.File.Exists(filePath))
            {
                return null;
            }

            try
            {
                var content = System.IO.File.ReadAllText(filePath);
                var project = JsonConvert.DeserializeObject<DebProject>(content);
                // A freshly loaded project matches its file, so the true set by the constructor is
                // cleared.
                project.IsChanged = false;
                return project;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 專案檔存到其他路徑
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveAs(string filePath)
        {
            // Any existing file is deleted first, with errors ignored; a failure in the write
            // below propagates and leaves IsChanged true.
            try {
                System.IO.File.Delete(filePath);
            }
            catch {
            }
            System.IO.File.WriteAllText(filePath, JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented));
            IsChanged = false;
        }

        /// <summary>
        /// Returns an empty string when nothing is wrong, otherwise one line per problem found.
        /// </summary>
        public string ValidateDeb()
        {
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrEmpty(this.PackageName)) {
                sb.AppendLine("缺少產品名稱");
            }

            if (string.IsNullOrEmpty(this.Architecture)) {
                sb.AppendLine("缺少架構");
            }
            
            if (string.IsNullOrEmpty(this.Version)) {
                sb.AppendLine("缺少版號");
            }
            
            if (string.IsNullOrEmpty(this.Maintainer)) {
                sb.AppendLine("缺少作者");
            }
            
            if (string.IsNullOrEmpty(this.Description)) {
                sb.AppendLine("缺少產品描述");
            }

            // Service fields are checked only when a service is set, and all four are required.
            if(this.Service != null)
            {
                if (string.IsNullOrEmpty(this.Service.Description)) {
                    sb.AppendLine("服務缺少服務描述");
                }
                if (string.IsNullOrEmpty(this.Service.ExecStart)) {
                    sb.AppendLine("服務缺少啟動指令");
                }
                if (string.IsNullOrEmpty(this.Service.ExecStop)) {
                    sb.AppendLine("服務缺少停止指令");
                }
                if (string.IsNullOrEmpty(this.Service.WorkingDirectory)) {
                    sb.AppendLine("服務缺少工作路徑");
                }
            }

            // An empty item list is reported, but the remaining checks still run.
            if (m_Items.Count == 0) {
                sb.AppendLine("未加入任何檔案或資料夾");
            }

            // Each entry is checked against the local disk. Existence is checked first, so a
            // missing source hides a missing install path for the same entry. Types other than
            // file and dir pass without checks.
            Range((key, type, source, install, permission) =>
            {
                switch(type)
                {
                    case "file":
                        if (!File.Exists(source))
                        {
                            sb.AppendLine($"找不到檔案 '{source}'");
                            return;
                        }
                        else if (string.IsNullOrEmpty(install))
                        {
                            sb.AppendLine($"檔案 '{source}' 缺少安裝路徑");
                            return;
                        }
                        break;
                    case "dir":
                        if (!Directory.Exists(source))
                        {
                            sb.AppendLine($"找不到資料夾 '{source}'");
                            return;
                        }
                        else if (string.IsNullOrEmpty(install))
                        {
                            sb.AppendLine($"資料夾 '{source}' 缺少安裝路徑");
                            return;
                        }
                        break;
                }
            });
            return sb.ToString();
        }

        /// <summary>
        /// 建立 .deb 檔
        /// Ubuntu 差異:
        /// https://discourse.ubuntu.com/t/what-is-the-difference-between-the-control-file-and-debian-control/15728
        /// </summary>
        /// <param name="output"></param>
        public bool BuildDeb(string output, Action<string> actionNotify)
        {
            // Builds in a fresh GUID-named folder under "temp" in the current directory, so
            // separate builds do not share files. The \\?\ prefix lets the long path be created,
            // and its short form is used for every later path and as ar.exe's working folder. The
            // method returns true only when ar.exe exits with 0 and the .deb exists; other
            // failures throw.
            const string longUncPath = @"\\?\";
            
            var nowPath = Environment.CurrentDirectory;
            var tempPath = "temp";
            var packagePath = longUncPath + Path.Combine(nowPath, tempPath, Guid.NewGuid().ToString());
            actionNotify("建立暫存資料夾 " + packagePath);
            Directory.CreateDirectory(packagePath);

            StringBuilder sbTemp = new StringBuilder(260);
            // On a zero return the error code is read immediately, before another call can
            // overwrite it. The flags ask FormatMessage for the system text of that code, which
            // becomes the exception message.
            if (GetShortPathName(packagePath, sbTemp, (uint)sbTemp.Capacity) == 0)
            {
                int errorCode = Marshal.GetLastWin32Error();
                string errMsg = "";
                IntPtr ptrlpSource = IntPtr.Zero;
                FormatMessage(0x00001000 | 0x00000200 | 0x00000100, ref ptrlpSource, errorCode, 0, ref errMsg, 255, ref ptrlpSource);
                throw new Exception(errMsg);
            }
            packagePath = sbTemp.ToString();

            // debian 版號
            actionNotify("建立 debian-binary");
            // The package format version member; the ar call below places it first in the archive.
            File.WriteAllText(Path.Combine(packagePath, "debian-binary"), "2.0\n");

            // 前置安裝程式，(必須類型及權限有設定 Directory::775、File::110 才可以啟動服務，指定檔案修改建立權限有問題。)
            actionNotify("建立 preinst");
            if (!string.IsNullOrEmpty(this.PreInst))
            {
                // CRLF is turned into LF so the target shell does not see stray carriage returns.
                File.WriteAllText(Path.Combine(packagePath, "preinst"), this.PreInst.Replace("\r\n", "\n"));
            }

            // 建立目錄
            actionNotify("設定資料夾創建 script 於 preinst");
            // Collects mkdir -p lines for the payload folders. A dir entry gets one line for its
            // top folder plus one per subfolder that exists locally right now; a file entry gets
            // one line for its InstallPath.
            var sbPreinst = new StringBuilder();
            foreach (var item in m_Items)
            {
                switch (item.Type)
                {
                    case "dir":
                        sbPreinst.Append($@"
                        mkdir -p {ShellQuote(item.InstallPath + "/" + Path.GetFileName(item.SourcePath))}
                        ".Trim() + "\n");
                        foreach (var info in GetDirectories(item.SourcePath, null))
                        {
                            // Substring cuts the local source prefix and backslashes become
                            // slashes. For example, with source C:\src\app, install path /opt and
                            // subfolder C:\src\app\lib, the line is mkdir -p '/opt/app/lib'.
                            sbPreinst.Append($@"
                            mkdir -p {ShellQuote(item.InstallPath + "/" + Path.GetFileName(item.SourcePath) + info.Substring(item.SourcePath.Length).Replace("\\", "/"))}
                            ".Trim() + "\n");
                        }
                        break;
                    case "file":
                        // 本來要檢查方式一個檔案在某個資料夾，但是檔案權限範圍更改空間上的限制
                        sbPreinst.Append($@"
                        mkdir -p {ShellQuote(item.InstallPath)}
                        ".Trim() + "\n");
                        break;
                }
            }

            // 必須把建立目錄放到前置安裝程式，因為嘗試該資料夾有不存在的機會。
            var cmd = sbPreinst.ToString().Replace("\r\n", "\n") + "\n";
            // A user PreInst comes first and supplies its own first line, with the generated lines
            // after it; without one, a bash shebang is added. Either way this write replaces the
            // preinst written above.
            if (!string.IsNullOrEmpty(this.PreInst))
            {
                var temp = this.PreInst.Replace("\r\n", "\n") + "\n" + cmd;
                File.WriteAllText(Path.Combine(packagePath, "preinst"), temp);
            }
            else
            {
                cmd = "#!/bin/bash\n" + cmd;
                File.WriteAllText(Path.Combine(packagePath, "preinst"), cmd);
            }

            // 後置安裝程式
            actionNotify("建立 postinst");
            // postinst, prerm and postrm are written only when non-empty; the service block below
            // may create or extend them.
            if (!string.IsNullOrEmpty(this.PostInst))
            {
                File.WriteAllText(Path.Combine(packagePath, "postinst"), this.PostInst.Replace("\r\n", "\n"));
            }

            // 前置移除程式
            actionNotify("建立 prerm");
            if (!string.IsNullOrEmpty(this.Prerm))
            {
                File.WriteAllText(Path.Combine(packagePath, "prerm"), this.Prerm.Replace("\r\n", "\n"));
            }

            // 後置移除程式
            actionNotify("建立 postrm");
            if (!string.IsNullOrEmpty(this.Postrm))
            {
                File.WriteAllText(Path.Combine(packagePath, "postrm"), this.Postrm.Replace("\r\n", "\n"));
            }

            // 參考 https://www.debian.org/doc/debian-policy/ch-controlfields.html
            // 必須 UTF-8 formatting
            actionNotify("建立 control");
            // Trim strips the literal's surrounding blank lines, and one newline is then appended.
            // The file therefore starts with "Package:" and ends with a single newline. Section
            // and Priority are fixed values.
            File.WriteAllText(Path.Combine(packagePath, "control"), $@"
Package: {this.PackageName}
Architecture: {this.Architecture}
Version: {this.Version}
Section: misc
Priority: optional
Maintainer: {this.Maintainer}
Depends: {this.Depends}
Description: {this.Description}
                ".Trim().Replace("\r\n", "\n") + "\n");

            // 加入的檔案清單
            Dictionary<string, int> lstItems = new Dictionary<string, int>();
            // lstItems maps staged file paths to mode bits and lstFolders does the same for staged
            // folders; both feed data.tar.xz, and Add throws on a repeated path.
            Dictionary<string, int> lstFolders = new Dictionary<string, int>();

            // 建立配置檔
            if (this.Service != null)
            {
                // The unit file is named after the lowercased package name plus .service, the same
                // name used in every systemctl line below, so the two stay in step.
                actionNotify("建立 Ubuntu 服務");

                // 建立資料夾
                Directory.CreateDirectory(Path.Combine(packagePath, "etc", "systemd", "system"));

                // systemd service 設定檔
                var pathService = Path.Combine(packagePath, "etc", "systemd", "system", this.PackageName.ToLower() + ".service");
                File.WriteAllText(pathService, $@"
[Unit]
Description={this.Service.Description}
After=network-online.target

[Service]
WorkingDirectory={this.Service.WorkingDirectory}
ExecStart={this.Service.ExecStart}
ExecStop={this.Service.ExecStop}

[Install]
WantedBy=multi-user.target
                ".Trim().Replace("\r\n", "\n") + "\n");
                // Binary 110100100 is 420, octal 644: owner read and write, group and others read.
                lstItems.Add(pathService, Convert.ToInt32("110100100", 2)); // 644

                // 前置安裝程式追加
                if (!string.IsNullOrEmpty(this.PreInst))
                {
                    // preinst always exists at this point, so these lines go after its mkdir
                    // commands. They stop and disable an already installed unit before files are
                    // replaced.
                    File.AppendAllText(Path.Combine(packagePath, "preinst"), $@"
systemctl daemon-reload
systemctl stop {this.PackageName.ToLower()}.service
systemctl disable {this.PackageName.ToLower()}.service
echo 'done'
                    ".Replace("\r\n", "\n"));
                }
                else
                {
                    File.AppendAllText(Path.Combine(packagePath, "preinst"), $@"
#!/bin/bash
systemctl daemon-reload
systemctl stop {this.PackageName.ToLower()}.service
systemctl disable {this.PackageName.ToLower()}.service
echo 'done'
                    ".Replace("\r\n", "\n"));
                }

                // 後置安裝程式追加
                if (!string.IsNullOrEmpty(this.PostInst))
                {
                    // postinst reloads systemd, enables the unit and starts it. AppendAllText
                    // creates the file when no user script exists, which is why this branch writes
                    // the shebang itself.
                    File.AppendAllText(Path.Combine(packagePath, "postinst"), $@"
systemctl daemon-reload
systemctl enable {this.PackageName.ToLower()}.service
systemctl start {this.PackageName.ToLower()}.service
echo 'done'
                    ".Replace("\r\n", "\n"));
                }
                else
                {
                    File.AppendAllText(Path.Combine(packagePath, "postinst"), $@"#!/bin/bash
systemctl daemon-reload
systemctl enable {this.PackageName.ToLower()}.service
systemctl start {this.PackageName.ToLower()}.service
echo 'done'
                    ".Replace("\r\n", "\n"));
                }

                // 前置移除程式
                if (!string.IsNullOrEmpty(this.Prerm))
                {
                    // prerm stops and disables the unit before removal; like postinst, it is
                    // created with a shebang when no user script exists.
                    File.AppendAllText(Path.Combine(packagePath, "prerm"), $@"
systemctl stop {this.PackageName.ToLower()}.service
systemctl disable {this.PackageName.ToLower()}.service
systemctl daemon-reload
echo 'done'
                    ".Replace("\r\n", "\n"));
                }
                else
                {
                    File.AppendAllText(Path.Combine(packagePath, "prerm"), $@"#!/bin/bash
systemctl stop {this.PackageName.ToLower()}.service
systemctl disable {this.PackageName.ToLower()}.service
systemctl daemon-reload
echo 'done'
                    ".Replace("\r\n", "\n"));
                }
            }

            // 修改權限或移動檔案
            foreach (var item in m_Items)
            {
                actionNotify("蒐集檔案/資料夾資訊 " + item.SourcePath);
                // InstallPath is split on '/' and combined piece by piece, so a rooted value
                // cannot make Path.Combine drop the staging root. For example, "/opt/app" gives
                // "", "opt" and "app"; combining with "" leaves the path unchanged, giving
                // <packagePath>\opt\app.
                var arrInstall = item.InstallPath.Split(new char[] { '/' });
                var installPath = packagePath;
                foreach (var value in arrInstall)
                {
                    installPath = Path.Combine(installPath, value);
                }
                Directory.CreateDirectory(installPath);

                switch (item.Type)
                {
                    case "file":
                        var filePath = Path.Combine(installPath, Path.GetFileName(item.SourcePath));
                        // File.Copy is called without overwrite, so two entries that resolve to
                        // the same target throw here.
                        File.Copy(item.SourcePath, filePath);
                        lstItems.Add(filePath, PermissionBinToInt(item.Permission));
                        break;
                    case "dir":
                        var dirPath = Path.Combine(installPath, Path.GetFileName(item.SourcePath));
                        // The folder is copied under its own name and recorded with one mode value
                        // for the whole folder.
                        DirectoryExtend.Copy(item.SourcePath, dirPath);
                        lstFolders.Add(dirPath, PermissionBinToInt(item.Permission));
                        break;
                }
            }

            // 控制檔壓縮成 tar.xz
            actionNotify("壓縮 control.tar.xz");
            // Each binary string is an octal mode spelled out bit by bit, e.g. 111101101 = 493 =
            // 0755 for the scripts.
            new TarXzMaker(Path.Combine(packagePath, "control.tar.xz"))
                .AddFile(Path.Combine(packagePath, "control"), Convert.ToInt32("110110110", 2)) // 666
                .AddFile(Path.Combine(packagePath, "preinst"), Convert.ToInt32("111101101", 2)) // 755
                .AddFile(Path.Combine(packagePath, "postinst"), Convert.ToInt32("111101101", 2)) // 755
                .AddFile(Path.Combine(packagePath, "prerm"), Convert.ToInt32("111101101", 2)) // 755
                .AddFile(Path.Combine(packagePath, "postrm"), Convert.ToInt32("111101101", 2)) // 755
                .Build(packagePath);

            // 資料部分壓縮成 tar.xz
            actionNotify("壓縮 data.tar.xz");
            var dataTarXz = new TarXzMaker(Path.Combine(packagePath, "data.tar.xz"));
            // Single files, including the service unit, are added before folders, each with its
            // mode from the matching dictionary.
            foreach (var item in lstItems)
            {
                dataTarXz.AddFile(item.Key, item.Value);
                actionNotify("壓縮 data.tar.xz - add " + item.Key);
            }
            foreach (var item in lstFolders)
            {
                dataTarXz.AddFolder(item.Key, item.Value);
                actionNotify("壓縮 data.tar.xz - add " + item.Key);
            }
            actionNotify("壓縮 data.tar.xz, compressing...");
            dataTarXz.Build(packagePath);

            // .deb 壓縮
            actionNotify("壓縮 " + this.PackageName.ToLower() + ".deb");
            // "r" builds the archive from the three members in the listed order, and a .deb must
            // start with debian-binary, then control, then data. ar.exe has no full path, so the
            // normal executable search locates it.
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = "ar.exe",
                WorkingDirectory = packagePath,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                Arguments = $"r {this.PackageName.ToLower()}.deb debian-binary control.tar.xz data.tar.xz"
            });
            process.WaitForExit();
            var exitCode = process.ExitCode;
            process.Dispose();

            // 複製到目的位置
            string debPath = Path.Combine(packagePath, this.PackageName.ToLower() + ".deb");
            bool isOK = false;
            // Success needs both a zero exit code and the .deb on disk; the copy overwrites any
            // existing output file.
            if (exitCode == 0 && System.IO.File.Exists(debPath)) {
                System.IO.File.Copy(debPath, output, true);
                isOK = true;
            }

            // 清除
            try
            {
                // The staging folder is removed whatever the result. If the delete is denied, the
                // folder stays and the result is still returned; other delete errors propagate.
                System.IO.Directory.Delete(packagePath, true);
                return isOK;
            }
            catch (System.UnauthorizedAccessException)
            {
                return isOK;
            }
        }

        /// <summary>
        /// Collects every subfolder below path, adding each level's children before descending into
        /// them. For a folder a with subfolders b and d, where b holds c, the result is [a\b, a\d,
        /// a\b\c]. One list is shared across all recursion levels.
        /// </summary>
        private List<string> GetDirectories(string path, List<string> lstDir)
        {
            if (lstDir == null)
            {
                lstDir = new List<string>();
            }

            var getDirs = System.IO.Directory.GetDirectories(path);
            lstDir.AddRange(getDirs);
            foreach (var info in getDirs)
            {
                GetDirectories(info, lstDir);
            }
            return lstDir;
        }

        /// <summary>
        /// 路徑加上單引號，給 shell script 使用
        /// </summary>
        /// <param name="path"></param>
        private static string ShellQuote(string path)
        {
            // Wraps the path in single quotes and turns each ' into '\'' (close, escaped quote,
            // reopen), so it's becomes 'it'\''s'.
            return "'" + path.Replace("'", @"'\''") + "'";
        }

        /// <summary>
        /// Reads at most the last nine characters of an ls-style mode string, mapping '-' to 0 and
        /// anything else to 1. For example, "drwxr-xr-x" becomes "111101101", which is 493 (0755).
        /// The nine-character limit drops the leading type letter.
        /// </summary>
        private int PermissionBinToInt(string permission)
        {
            string str = "";
            var ary = permission.ToCharArray();
            for (int ix = ary.Length - 1; ix >= 0 && str.Length < 9; ix--)
            {
                str = (ary[ix] != '-' ? "1" : "0") + str;
            }
            return Convert.ToInt32(str, 2);
        }
    }
}
