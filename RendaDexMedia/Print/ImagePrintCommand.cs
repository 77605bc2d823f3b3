using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Printing;
using System.Threading;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Print
{
    /// <summary>
    /// Prints an image, as large as fits the page and centred, on the Windows default printer. Then it
    /// asks the print service every second for the job printing there: the job is done when none is
    /// printing any more or another one is; it failed when the printer reports an error, paper out or
    /// offline (the job is cancelled) or when the image could not be spooled.
    /// </summary>
    internal class ImagePrintCommand : IPrintCommand
    {
        private const int PollMilliseconds = 1000;

        private readonly IPrintService service;

        public ImagePrintCommand(IPrintService service)
        {
            this.service = service;
        }

        public event Action PrintEndedEvent;

        public event Action PrintFaildEvent;

        public void PrintImgFile(string path)
        {
            var thread = new Thread(() => Print(path));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Print(string path)
        {
            string printer;
            try
            {
                using (Image image = Image.FromFile(path))
                using (var document = new PrintDocument())
                {
                    printer = document.PrinterSettings.PrinterName;
                    document.DocumentName = Path.GetFileName(path);
                    document.PrintController = new StandardPrintController();
                    document.PrintPage += (sender, e) =>
                    {
                        e.Graphics.DrawImage(image, Fit(image.Size, e.MarginBounds));
                        e.HasMorePages = false;
                    };
                    document.Print();
                }
            }
            catch (Exception ex)
            {
                NTrace.LogError(ex);
                PrintFaildEvent?.Invoke();
                return;
            }

            PrintSystemJobInfo first = null;
            while (true)
            {
                Thread.Sleep(PollMilliseconds);
                PrintSystemJobInfo job = service.GetCurrentJob(printer);
                if (job == null || (first != null && !service.Compte(first, job)))
                {
                    PrintEndedEvent?.Invoke();
                    return;
                }
                if (job.IsInError || job.IsPaperOut || job.IsOffline)
                {
                    service.CancelJob(job);
                    PrintFaildEvent?.Invoke();
                    return;
                }
                first = first ?? job;
            }
        }

        private static Rectangle Fit(Size image, Rectangle page)
        {
            double scale = Math.Min((double)page.Width / image.Width, (double)page.Height / image.Height);
            int width = (int)(image.Width * scale);
            int height = (int)(image.Height * scale);
            return new Rectangle(page.X + (page.Width - width) / 2, page.Y + (page.Height - height) / 2, width, height);
        }
    }
}
