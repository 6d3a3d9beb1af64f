// Stand-in for the package Joveler.Compression.XZ, which cannot be restored here (its dependency
// Joveler.DynLoader is not served). Only what TarXzMaker calls: XZCompressOptions and a write-only
// XZStream(Stream, XZCompressOptions). The compression is real: the data is piped through the
// xz program of Debian's xz-utils, and its output is written to the base stream.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Joveler.Compression.XZ
{
    public class XZCompressOptions
    {
    }

    public class XZStream : Stream
    {
        private Process m_Xz;
        private Task m_CopyOutput;

        public XZStream(Stream baseStream, XZCompressOptions options)
        {
            m_Xz = Process.Start(new ProcessStartInfo("xz", "--compress --stdout")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            m_CopyOutput = Task.Run(() => m_Xz.StandardOutput.BaseStream.CopyTo(baseStream));
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_Xz.StandardInput.BaseStream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            m_Xz.StandardInput.BaseStream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_Xz != null)
            {
                m_Xz.StandardInput.Close();
                m_CopyOutput.Wait();
                m_Xz.WaitForExit();
                int exitCode = m_Xz.ExitCode;
                m_Xz.Dispose();
                m_Xz = null;
                if (exitCode != 0)
                {
                    throw new IOException("xz exited with code " + exitCode);
                }
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
