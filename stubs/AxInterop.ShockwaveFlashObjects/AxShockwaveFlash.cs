// STAND-IN for the Flash Player ActiveX control in its WinForms wrapper (a renderer), which can't be had.
// It is a plain WinForms control, so FlashPlayerControl2.xaml can hold it in a WindowsFormsHost; it
// shows only its background and never plays a movie.
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public class AxShockwaveFlash : Control
    {
        /// <summary>The background as 0xRRGGBB.</summary>
        public int BackgroundColor { get; set; }

        /// <summary>The path or URL of the movie to play.</summary>
        public string Movie { get; set; }

        public int ScaleMode { get; set; }

        /// <summary>No movie ever plays here.</summary>
        public bool Playing
        {
            get { return false; }
        }

        public void Play()
        {
        }

        public void StopPlay()
        {
        }

        public void Stop()
        {
        }
    }
}
