using System.Printing;

namespace RendaDex.Media.Print
{
    /// <summary>
    /// The print jobs of a Windows print queue, as the program's window looks them up.
    /// </summary>
    public interface IPrintService
    {
        /// <summary>The job printing now on <paramref name="printName"/>, or null.</summary>
        PrintSystemJobInfo GetCurrentJob(string printName);

        /// <summary>True when both are the same job.</summary>
        bool Compte(PrintSystemJobInfo job1, PrintSystemJobInfo job2);

        void CancelJob(PrintSystemJobInfo job);
    }
}
