/*
 * Exercises the package project with xUnit: building a .deb, validating, and saving then
 * reloading. xUnit makes a new instance for each test, so each test gets its own temporary folder,
 * created in the constructor and deleted in Dispose. MakeProject writes real source files into
 * that folder. The build test checks its output with dpkg-deb, sh and tar, so those programs must
 * be on the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WinMakeDeb.Tests
{
    public class DebProjectTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public DebProjectTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            // Deletes recursively, since MakeProject leaves files and nested folders behind.
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// 一個檔案、一個含子資料夾的資料夾及服務
        /// </summary>
        internal static DebProject MakeProject(string folder)
        {
            var file = Path.Combine(folder, "hello.sh");
            File.WriteAllText(file, "#!/bin/sh\necho hello\n");
            // The space in "my data" checks that paths containing spaces are quoted in the scripts
            // and kept in the archive.
            var data = Path.Combine(folder, "my data");
            Directory.CreateDirectory(Path.Combine(data, "sub"));
            File.WriteAllText(Path.Combine(data, "a.txt"), "a");
            File.WriteAllText(Path.Combine(data, "sub", "b.txt"), "b");
            return new DebProject()
                .SetPackageName("WmdTest")
                .SetVersion("1.2")
                .SetMaintainer("Tester <tester@example.com>")
                .SetArchitecture("all")
                .SetDescription("test package")
                .SetDepends("bash")
                .SetService("Test service", "/opt/wmdtest", "/opt/wmdtest/bin/hello.sh", "/bin/true")
                .AddFile("1", file, "/opt/wmdtest/bin", "-rwxr-xr-x")
                .AddFolder("2", data, "/opt/wmdtest", "rw-r--r--");
        }

        internal static string Run(string fileName, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Standard output is read to the end before standard error, and both are joined so
            // assertions can match text from either.
            var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        [Fact]
        public void BuildDeb_WritesPackageThatDpkgDebReads()
        {
            var deb = Path.Combine(m_Folder, "wmdtest.deb");
            // The log callback discards its messages; only the returned flag and the file's
            // contents are checked.
            Assert.True(MakeProject(m_Folder).BuildDeb(deb, message => { }));

            var control = Run("dpkg-deb", $"-f {deb}");
            Assert.Contains("Package: WmdTest", control);
            Assert.Contains("Version: 1.2", control);
            Assert.Contains("Architecture: all", control);
            Assert.Contains("Depends: bash", control);
            var contents = Run("dpkg-deb", $"-c {deb}");
            Assert.Matches(@"-rwxr-xr-x .* opt/wmdtest/bin/hello.sh", contents);
            Assert.Matches(@"-rw-r--r-- .* opt/wmdtest/my data/a.txt", contents);
            Assert.Matches(@"-rw-r--r-- .* opt/wmdtest/my data/sub/b.txt", contents);
            // With a service set, the build adds a unit file named after the lower-cased package
            // name.
            Assert.Matches(@"-rw-r--r-- .* etc/systemd/system/wmdtest.service", contents);
            Assert.Contains("ExecStart=/opt/wmdtest/bin/hello.sh", Run("dpkg-deb", $"--fsys-tarfile {deb}"));
            var preinst = Run("dpkg-deb", $"-I {deb} preinst");
            // preinst creates every install directory with its path quoted, including the
            // subfolder inside the added folder.
            Assert.Contains("mkdir -p '/opt/wmdtest/bin'\n", preinst);
            Assert.Contains("mkdir -p '/opt/wmdtest/my data/sub'\n", preinst);
            // Control scripts must be executable and listed in this order. postinst exists even
            // though PostInst was never set, while postrm is absent.
            Assert.Matches(@"-rwxr-xr-x .* preinst\n-rwxr-xr-x .* postinst\n-rwxr-xr-x .* prerm\n",
                Run("sh", $"-c \"dpkg-deb --ctrl-tarfile {deb} | tar tv\""));
            Assert.Contains("postinst", Run("dpkg-deb", $"-I {deb}"));
            Assert.DoesNotContain("postrm", Run("dpkg-deb", $"-I {deb}"));
        }

        [Fact]
        public void ValidateDeb_ReportsWhatIsMissing()
        {
            // An empty project reports every missing field except the version.
            var empty = new DebProject().ValidateDeb();
            Assert.Contains("缺少產品名稱", empty);
            Assert.Contains("缺少作者", empty);
            Assert.Contains("缺少產品描述", empty);
            Assert.Contains("未加入任何檔案或資料夾", empty);
            Assert.DoesNotContain("缺少版號", empty);

            var service = MakeProject(m_Folder).SetService("", "", "", "").ValidateDeb();
            // With all four service fields blank and everything else valid, exactly these four
            // messages come back, in this order.
            Assert.Equal(new[] { "服務缺少服務描述", "服務缺少啟動指令", "服務缺少停止指令", "服務缺少工作路徑" },
                service.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));

            var missing = Path.Combine(m_Folder, "missing.sh");
            // A missing source file gives exactly one message, ending with a newline.
            Assert.Equal($"找不到檔案 '{missing}'" + Environment.NewLine,
                MakeProject(m_Folder).AddFile("3", missing, "/opt", "rwxr-xr-x").ValidateDeb());
        }

        [Fact]
        public void SaveAsThenLoadProject_KeepsEverything()
        {
            var path = Path.Combine(m_Folder, "project.json");
            var project = MakeProject(m_Folder).SetPreInst("echo pre").SetPostInst("echo post").SetPrerm("echo rm").SetPostrm("echo postrm");
            project.SaveAs(path);
            // Saving clears IsChanged, and a freshly loaded project starts unchanged.
            Assert.False(project.IsChanged);

            var loaded = DebProject.LoadProject(path);
            Assert.False(loaded.IsChanged);
            Assert.Equal(
                new[] { "WmdTest", "1.2", "Tester <tester@example.com>", "all", "test package", "bash", "echo pre", "echo post", "echo rm", "echo postrm" },
                new[] { loaded.PackageName, loaded.Version, loaded.Maintainer, loaded.Architecture, loaded.Description, loaded.Depends, loaded.PreInst, loaded.PostInst, loaded.Prerm, loaded.Postrm });
            Assert.Equal(
                new[] { "Test service", "/opt/wmdtest", "/opt/wmdtest/bin/hello.sh", "/bin/true" },
                new[] { loaded.Service.Description, loaded.Service.WorkingDirectory, loaded.Service.ExecStart, loaded.Service.ExecStop });
            var items = "";
            loaded.Range((key, type, source, install, permission) => items += $"{key} {type} {Path.GetFileName(source)} {install} {permission};");
            // Range yields items in the order they were added, with their keys and with the type
            // "file" or "dir".
            Assert.Equal("1 file hello.sh /opt/wmdtest/bin -rwxr-xr-x;2 dir my data /opt/wmdtest rw-r--r--;", items);

            Assert.Null(DebProject.LoadProject(Path.Combine(m_Folder, "none.json")));
            // Both a missing file and truncated JSON load as null rather than throwing.
            File.WriteAllText(path, "{ \"Package\": ");
            Assert.Null(DebProject.LoadProject(path));
        }
    }
}
