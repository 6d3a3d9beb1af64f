/*
 * Settings for the optional systemd unit that BuildDeb writes out.
 */
using Newtonsoft.Json;


namespace WinMakeDeb
{
    public class DebService
    {
        public string Description;
        public string ExecStart;
        public string ExecStop;
        public string WorkingDirectory;
    }
}
