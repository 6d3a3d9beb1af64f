/*
 * One payload entry: DebProject sets Type to "file" or "dir" and looks entries up by Index.
 */
using Newtonsoft.Json;

namespace WinMakeDeb
{
    public class DebFileItem
    {
        public string Index { get; set; }
        public string Type { get; set; }
        public string SourcePath { get; set; }
        public string InstallPath { get; set; }
        public string Permission { get; set; }
    }
}
