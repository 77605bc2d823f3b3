using System.Windows;

namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Transitions
{
    /// <summary>
    /// Holds the styles and storyboards that TransitionFactory looks up by key (WalkoffTransition.xaml).
    /// </summary>
    public partial class WalkoffTransition : FrameworkElement
    {
        public WalkoffTransition()
        {
            InitializeComponent();
        }
    }
}
