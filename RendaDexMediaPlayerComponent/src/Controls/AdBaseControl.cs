/*
 * Base class for timed media controls: it holds the source, play length, stretch and volume for
 * subclasses to use, and exposes Play, Pause and Stop as empty overridable hooks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.Controls.Models;
using RendaDex.Media.Win32.API;
using Vlc.DotNet.Core;
using Vlc.DotNet.Wpf;

namespace RendaDex.Media.PlayerComponent.Controls
{
    public class AdBaseControl:UserControl
    {
        public string Source { get; set; }

        public int Length { get; set; }

        public virtual Stretch Stretch { get; set; }

        public virtual int Volume { get; set; }

        public event PlayOverEventHandler PlayOver;

        /// <summary>
        /// Raises PlayOver with the error flag when any handler is attached; with no handlers the
        /// call does nothing.
        /// </summary>
        protected void SendOverEvent(bool isError)
        {
            if (PlayOver != null)
            {
                PlayOver(isError);
            }
        }

        public virtual void Play()
        {

        }

        public virtual void Pause()
        {

        }

        public virtual void Stop()
        {
        }
    }
}
