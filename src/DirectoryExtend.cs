/*
 * Copies a folder tree recursively: each level's files first, then each subfolder into a
 * same-named folder under the destination. A missing source throws DirectoryNotFoundException, and
 * an existing target file makes File.Copy throw, since it is called without overwrite.
 */
using Renci.SshNet.Sftp;


namespace WinMakeDeb
{
    public static class DirectoryExtend
    {
        public static void Copy(string sourcePath, string destPath)
        {
            if (!System.IO.Directory.Exists(sourcePath))
            {
                throw new System.IO.DirectoryNotFoundException();
            }

            System.IO.Directory.CreateDirectory(destPath);

            foreach (string fil in System.IO.Directory.GetFiles(sourcePath))
            {
                System.IO.File.Copy(fil, System.IO.Path.Combine(destPath, System.IO.Path.GetFileName(fil)));
            }
            foreach (string dir in System.IO.Directory.GetDirectories(sourcePath))
            {
                Copy(dir, System.IO.Path.Combine(destPath, System.IO.Path.GetFileName(dir)));
            }
        }
    }
}
