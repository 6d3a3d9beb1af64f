/*
 * Drives the main form end to end. One test opens a saved project, checks the controls it fills,
 * edits the form, saves, and reloads the file to confirm the changes. The other test builds a .deb
 * and installs it over SSH using connection settings read from environment variables. Each test
 * instance gets its own temporary folder, created in the constructor and deleted recursively in
 * Dispose, so files never carry over between tests.
 */
using System;
using System.IO;
using WinMakeDeb.Properties;
using Xunit;

namespace WinMakeDeb.Tests
{
    public class frmMainTests : IDisposable
    {
        /// <summary>
        /// A GUID folder name keeps parallel or repeated runs from sharing files.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public frmMainTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void OpenEditSaveAndRemove()
        {
            var path = Path.Combine(m_Folder, "project.json");
            // The project is written to disk first, so the test also covers loading through
            // OpenProject.
            DebProjectTests.MakeProject(m_Folder).SetPostInst("echo post").SaveAs(path);
            using (var form = new frmMain())
            {
                form.Show();
                form.OpenProject(path);
                Assert.Equal(new[] { "WmdTest", "1.2", "all", "bash", "echo post" },
                    new[] { form.txtPackageName.Text, form.txtVersion.Text, form.txtArchitecture.Text, form.txtDepends.Text, form.txtPostInst.Text });
                Assert.True(form.chkService.Checked);
                Assert.Equal("/opt/wmdtest/bin/hello.sh", form.txtExecStart.Text);
                Assert.Equal(2, form.lstItems.Items.Count);
                Assert.Equal("/opt/wmdtest/bin", form.lstItems.Items[0].SubItems[2].Text);

                form.txtVersion.Text = "2.0";
                // Unchecking the service box must make the saved project's Service null.
                form.chkService.Checked = false;
                // Removing the first row, the one installed under /opt/wmdtest/bin, must leave
                // only the dir entry, which is checked after the reload.
                form.lstItems.Items[0].Selected = true;
                form.btnRemove.PerformClick();
                Assert.Single(form.lstItems.Items);
                Assert.True(form.SaveProject());
            }
            var saved = DebProject.LoadProject(path);
            Assert.Equal("2.0", saved.Version);
            Assert.Null(saved.Service);
            var items = "";
            // Range calls the callback once per item, so a single dir item yields exactly "dir;".
            saved.Range((key, type, source, install, permission) => items += type + ";");
            Assert.Equal("dir;", items);
        }

        /// <summary>
        /// 遠端主機由 .ci/run 的設定指向本機的 sshd
        /// </summary>
        [Fact]
        public void InstallBuiltDebOnRemoteHost()
        {
            var password = Environment.GetEnvironmentVariable("WINMAKEDEB_TEST_PASSWORD");
            // Missing settings make the test fail with a hint rather than pass silently.
            Assert.True(password != null, "WINMAKEDEB_TEST_* settings (see .ci/run) are not set");
            var file = Path.Combine(m_Folder, "wmdremote.txt");
            File.WriteAllText(file, "remote");
            var path = Path.Combine(m_Folder, "project.json");
            new DebProject().SetPackageName("wmdremote").SetMaintainer("Tester").SetArchitecture("all").SetDescription("remote test")
                .AddFile("1", file, "/opt/wmdremote", "rw-r--r--").SaveAs(path);
            try
            {
                using (var form = new frmMain())
                {
                    form.Show();
                    form.OpenProject(path);
                    Assert.True(form.BuildDeb(Path.Combine(m_Folder, "wmdremote.deb")));
                    form.txtHost.Text = Environment.GetEnvironmentVariable("WINMAKEDEB_TEST_HOST");
                    form.txtPort.Text = Environment.GetEnvironmentVariable("WINMAKEDEB_TEST_PORT");
                    form.txtUser.Text = Environment.GetEnvironmentVariable("WINMAKEDEB_TEST_USER");
                    // The wrong password runs first, so the failure path is logged before the real
                    // install. The later check only needs its text to appear somewhere in the log.
                    form.txtPassword.Text = password + "-wrong";
                    form.btnInstall.PerformClick();
                    Assert.Contains("遠端安裝失敗", form.txtLog.Text);

                    form.txtPassword.Text = password;
                    form.btnInstall.PerformClick();
                    Assert.Contains("Setting up wmdremote (1.0)", form.txtLog.Text);
                }
                // The installed file is read from this machine's filesystem, so the remote host
                // must be this machine.
                Assert.Equal("remote", File.ReadAllText("/opt/wmdremote/wmdremote.txt"));
                Assert.Contains("Status: install ok installed", DebProjectTests.Run("dpkg", "-s wmdremote"));

                // Reload reads the persisted settings. The stored Password must not contain the
                // plain text, yet a new form shows the original again, so the form saves it in
                // another form and restores it on load.
                Settings.Default.Reload();
                Assert.DoesNotContain(password, Settings.Default.Password);
                using (var form = new frmMain())
                {
                    Assert.Equal(password, form.txtPassword.Text);
                }
            }
            finally
            {
                // Runs even after a failed assertion, so the next run starts with the package
                // removed.
                DebProjectTests.Run("dpkg", "-r wmdremote");
            }
        }
    }
}
