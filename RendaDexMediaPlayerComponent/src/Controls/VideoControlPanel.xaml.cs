/*
 * Shows a strip of player buttons that starts hidden and reports each click through a single
 * event. Every click handler raises ButtonClick with a ButtonType and marks the routed event
 * handled. The host changes the look of the play and full-screen buttons by calling SetPlayState
 * and SetFullState, which swap in templates from the control's resources.
 */
using RendaDex.Media.PlayerComponent.Controls;
using System.Windows;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// VideoControlPanel.xaml 的交互逻辑
    /// </summary>
    public partial class VideoControlPanel : UserControl
    {
        /// <summary>
        /// These values are passed to ButtonClick: BtnPlay sends Play, BtnNext sends Speed, BtnLast
        /// sends RewindDown and BtnFull sends Full.
        /// </summary>
        public enum ButtonType
        {
            Play,
            Speed,
            RewindDown,
            Full
        }

        public delegate void ButtonClickHandle(ButtonType button);
        public event ButtonClickHandle ButtonClick;

        public VideoControlPanel()
        {
            this.InitializeComponent();
            // The panel starts hidden, so the host must set Visibility to show it.
            this.Visibility = Visibility.Hidden;
        }

        public void SetPlayState(int state)
        {
            // Zero selects StartButtonTemplate; any other value, such as 1 or -1, selects
            // PauseButtonTemplate.
            if (state == 0)
            {
                this.BtnPlay.Template = (ControlTemplate)this.Resources["StartButtonTemplate"];
            }
            else
            {
                this.BtnPlay.Template = (ControlTemplate)this.Resources["PauseButtonTemplate"];
            }
        }


        public void SetFullState(int state)
        {
            // Zero selects FullButtonTemplate; any non-zero value selects NoFullButtonTemplate.
            if (state == 0)
            {
                this.BtnFull.Template = (ControlTemplate)this.Resources["FullButtonTemplate"];
            }
            else
            {
                this.BtnFull.Template = (ControlTemplate)this.Resources["NoFullButtonTemplate"];
            }
        }

        private void BtnLast_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick.Invoke(ButtonType.RewindDown);
            }


            // Marking the event handled stops the click from bubbling up to parent elements.
            e.Handled = true;
        }

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick.Invoke(ButtonType.Play);
            }
            e.Handled = true;
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick.Invoke(ButtonType.Speed);
            }
            e.Handled = true;
        }

        private void BtnFull_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick.Invoke(ButtonType.Full);
            }
            e.Handled = true;
        }
    }
}
