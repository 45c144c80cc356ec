namespace TorviTra
{
    /// <summary>
    /// A place log messages are stored; writers lock on _lockObject.
    /// </summary>
    public abstract class LogTarget
    {
        protected static readonly object _lockObject = new object();

        internal abstract void Store(string msg);
    }
}
