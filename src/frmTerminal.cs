/*
 * Shows a shell session in a read-only text box. The caller sets SSHStream, then uses the Send
 * methods, which write to the stream and also echo the sent text to the box. WaitString reads
 * replies from the same stream until the expected text appears or the time runs out. Result
 * returns everything shown.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace WinMakeDeb
{
    public partial class frmTerminal : Form
    {
        Renci.SshNet.ShellStream m_SSHStream;

        public string Result
        {
            get
            {
                return this.txtTerminal.Text;
            }
        }

        public Renci.SshNet.ShellStream SSHStream
        {
            set
            {
                this.m_SSHStream = value;
            }
            get
            {
                return this.m_SSHStream;
            }
        }

        private void SSHStream_DataReceived(object sender, Renci.SshNet.Common.ShellDataEventArgs e)
        {
            this.AppendLine(Encoding.UTF8.GetString(e.Data));
        }

        public frmTerminal()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Marshals itself onto the UI thread when called from another thread. It appends the text
        /// as given, without adding a line break, then scrolls to the end.
        /// </summary>
        private void AppendLine(string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(AppendLine), new object[] { message });
                return;
            }
            this.txtTerminal.Text += message;

            this.txtTerminal.SelectionStart = this.txtTerminal.Text.Length;
            this.txtTerminal.ScrollToCaret();
            this.txtTerminal.Refresh();
        }

        public void SendCommand(string command)
        {
            // The shell receives only "\n", while the echo uses "\r\n" so that the multiline text
            // box starts a new line.
            this.SSHStream.Write(command + "\n");
            this.AppendLine(command + "\r\n");
        }

        public void SendChar(char c)
        {
            this.SSHStream.Write(c.ToString());
            this.AppendLine(c.ToString());
        }

        public void SendChars(params char[] chars)
        {
            this.SSHStream.Write(new string(chars));
            this.AppendLine(new string(chars));
        }

        /// <summary>
        /// Reads up to 2048 bytes per pass and shows them. The expected text is searched for only
        /// within the chunk from that read, not across the whole output. The timeout is checked
        /// between reads, so it depends on each Read call returning.
        /// </summary>
        public bool WaitString(string expected, int timeoutSeconds)
        {
            int initBufferSize = 1024 * 2;
            DateTime begin = System.DateTime.Now;
            while (System.DateTime.Now.Subtract(begin).TotalSeconds < timeoutSeconds)
            {
                byte[] buffer = new byte[initBufferSize];
                int receivedBytes = this.m_SSHStream.Read(buffer, 0, initBufferSize);
                string message = Encoding.UTF8.GetString(buffer, 0, receivedBytes);
                this.AppendLine(message);
                if (message.Contains(expected)) return true;
                Thread.Sleep(1);
            }
            return false;
        }
    }
}
