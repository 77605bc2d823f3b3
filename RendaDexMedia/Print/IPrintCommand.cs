using System;

namespace RendaDex.Media.Print
{
    /// <summary>
    /// Prints a file in the background; one of the two events tells how it ended.
    /// </summary>
    public interface IPrintCommand
    {
        event Action PrintEndedEvent;

        event Action PrintFaildEvent;

        void PrintImgFile(string path);
    }
}
