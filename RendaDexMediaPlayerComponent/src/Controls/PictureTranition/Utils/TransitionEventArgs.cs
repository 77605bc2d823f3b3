using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Elements;
using System;

namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils
{
    /// <summary>
    /// The transition that ran and the contents it went from and to.
    /// </summary>
    public class TransitionEventArgs : EventArgs
    {
        public TransitionEventArgs(Transition transition, object oldContent, object newContent)
        {
            Transition = transition;
            OldContent = oldContent;
            NewContent = newContent;
        }

        public Transition Transition { get; private set; }

        public object OldContent { get; private set; }

        public object NewContent { get; private set; }
    }
}
