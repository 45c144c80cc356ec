/*
 * Serializable record of three string properties; the constructor sets each to an empty string, so
 * a new instance holds no nulls.
 */
using System;

namespace ActiveNet
{
    [Serializable()]
    public class AnalyteFile
    {
        public string Key { get; set; }
        public string File { get; set; }
        public string SelectedColumns { get; set; }

        public AnalyteFile()
        {
            this.Key = string.Empty;
            this.File = string.Empty;
            this.SelectedColumns = string.Empty;
        }
    }
}
