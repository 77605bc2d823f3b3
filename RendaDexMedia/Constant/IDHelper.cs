using System.Threading;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Numbers unique within the process (the ids of the program's elements).
    /// </summary>
    public static class IDHelper
    {
        private static long lastID;

        public static long NewID()
        {
            return Interlocked.Increment(ref lastID);
        }
    }
}
