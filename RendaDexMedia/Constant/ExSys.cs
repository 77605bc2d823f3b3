using System;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// An error of the program itself, with a formatted message.
    /// </summary>
    public class ExSys : Exception
    {
        public ExSys(string format, params object[] args)
            : base(args == null || args.Length == 0 ? format : string.Format(format, args))
        {
        }
    }
}
