/*
 * Packs chosen files and folder trees into a tar archive that is streamed through XZ compression
 * into a single output file. AddFile and AddFolder queue paths with a mode value and return the
 * instance so calls can be chained, and Build then writes everything in one pass. Entry names
 * inside the archive are the paths relative to the mask path, with forward slashes.
 */
using ICSharpCode.SharpZipLib.Tar;
using Joveler.Compression.XZ;
using System;
using System.Collections.Generic;
using System.IO;

namespace WinMakeDeb
{
    public class TarXzMaker
    {
        /// <summary>
        /// Path to mode value; Dictionary.Add throws ArgumentException if the same path is queued
        /// twice.
        /// </summary>
        private Dictionary<string, int> m_FilePaths;
        private Dictionary<string, int> m_FolderPaths;
        public string CompressFilePath { private set; get; }
        public TarXzMaker(string compressFilePath)
        {
            this.CompressFilePath = compressFilePath;
            this.m_FilePaths = new Dictionary<string, int>();
            this.m_FolderPaths = new Dictionary<string, int>();
        }
        public TarXzMaker AddFile(string filePath, int permission)
        {
            // A path that does not exist is skipped without any error, and the instance is still
            // returned.
            if (!System.IO.File.Exists(filePath))
            {
                return this;
            }
            this.m_FilePaths.Add(filePath, permission);
            return this;
        }
        public TarXzMaker AddFolder(string folderPath, int permission)
        {
            if (!System.IO.Directory.Exists(folderPath))
            {
                return this;
            }
            this.m_FolderPaths.Add(folderPath, permission);
            return this;
        }
        public void Build(string maskpath)
        {
            // Any old output file is deleted first, so each build starts from an empty archive.
            if (System.IO.File.Exists(this.CompressFilePath))
            {
                System.IO.File.Delete(this.CompressFilePath);
            }
            // The using blocks close in reverse order: the tar writer first, then the XZ stream,
            // then the file, so all tar data is pushed through the compressor before the file
            // closes.
            using (FileStream fs = System.IO.File.Create(this.CompressFilePath))
            using (XZStream xz = new XZStream(fs, new XZCompressOptions()))
            using (var tarArchive = TarArchive.CreateOutputTarArchive(xz))
            {
                tarArchive.RootPath = maskpath;
                foreach (var item in m_FilePaths)
                {
                    TarEntry tarEntry = TarEntry.CreateEntryFromFile(item.Key);
                    tarEntry.Name = item.Key.Substring(maskpath.Length + 1).Trim().Replace("\\", "/");
                    tarEntry.TarHeader.Mode = item.Value;
                    tarArchive.WriteEntry(tarEntry, false);
                }
                foreach (var item in m_FolderPaths)
                {
                    this.AddDirectoryToArchive(tarArchive, item.Key, maskpath, item.Value);
                }
            }
        }
        
        /// <summary>
        /// Recurses through the tree, writing the files of each directory before going into its
        /// subdirectories. It writes entries only for files, not for directories, and every file
        /// gets the same mode.
        /// </summary>
        private void AddDirectoryToArchive(TarArchive tar, string path, string maskpath, int permission)
        {
            foreach (var fileName in System.IO.Directory.GetFiles(path))
            {
                TarEntry tarEntry = TarEntry.CreateEntryFromFile(fileName);
                tarEntry.Name = fileName.Substring(maskpath.Length + 1).Trim().Replace("\\", "/");
                tarEntry.TarHeader.Mode = permission;
                tar.WriteEntry(tarEntry, false);
            }
            foreach (var directory in System.IO.Directory.GetDirectories(path))
            {
                this.AddDirectoryToArchive(tar, directory, maskpath, permission);
            }
        }

        /// <summary>
        /// Calls action with "file" for each file and then with "dir" for each subdirectory, just
        /// before going into it.
        /// </summary>
        private void DirLoop(string path, Action<string, string> action)
        {
            foreach (var file in System.IO.Directory.GetFiles(path))
            {
                action.Invoke("file", file);
            }
            foreach (var dir in System.IO.Directory.GetDirectories(path))
            {
                action.Invoke("dir", dir);
                this.DirLoop(dir, action);
            }
        }
    }
}
