using RendaDex.Media.PlayerComponent.Core;

namespace RendaDex.Media.PlayerComponent.Implements
{
    public class ActionAdpater : IActionAdpater
    {
        OnActionlistener onAction;
        public ActionAdpater(OnActionlistener onAction) { this.onAction = onAction; }

        public bool OnAction(object obj)
        {
            bool b = false;
            if (obj is string)
            {
                string s = obj as string;
                onAction.OnAction(s);
            }
            return b;
        }

    }
}
