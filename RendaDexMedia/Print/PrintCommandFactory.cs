using System;

namespace RendaDex.Media.Print
{
    public static class PrintCommandFactory
    {
        /// <summary>Kind 1: an image file on the Windows default printer, followed through <paramref name="service"/>.</summary>
        public static IPrintCommand CreateCommand(int kind, IPrintService service)
        {
            switch (kind)
            {
                case 1:
                    return new ImagePrintCommand(service);
                default:
                    throw new ArgumentOutOfRangeException(nameof(kind), kind, "unknown print command");
            }
        }
    }
}
