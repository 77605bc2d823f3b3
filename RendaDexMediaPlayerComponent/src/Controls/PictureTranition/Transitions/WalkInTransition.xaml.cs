using System.Windows;

namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Transitions
{
    /// <summary>
    /// Holds the styles and storyboards that TransitionFactory looks up by key (WalkInTransition.xaml).
    /// </summary>
    public partial class WalkInTransition : FrameworkElement
    {
        public WalkInTransition()
        {
            InitializeComponent();
        }
    }
}
