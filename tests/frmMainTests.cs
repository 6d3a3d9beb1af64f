using System;
using System.IO;
using Xunit;

namespace WinMakeDeb.Tests
{
    public class frmMainTests : IDisposable
    {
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
                form.chkService.Checked = false;
                form.lstItems.Items[0].Selected = true;
                form.btnRemove.PerformClick();
                Assert.Single(form.lstItems.Items);
                Assert.True(form.SaveProject());
            }
            var saved = DebProject.LoadProject(path);
            Assert.Equal("2.0", saved.Version);
            Assert.Null(saved.Service);
            var items = "";
            saved.Range((key, type, source, install, permission) => items += type + ";");
            Assert.Equal("dir;", items);
        }
    }
}
