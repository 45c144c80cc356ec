using System.IO;

namespace TorviTra
{
    public sealed class TextFileLogTarget : LogTarget
    {
        internal override void Store(string msg)
        {
            try
            {
                lock (_lockObject)
                {
                    FileInfo fi = new FileInfo("\\SD Card\\log.txt");
                    using (StreamWriter w = fi.AppendText())
                    {
                        w.Write(msg);
                    }
                }
            }
            catch
            {
                // Nothing we can really do. Swallow the exception
            }
        }
    }
}
