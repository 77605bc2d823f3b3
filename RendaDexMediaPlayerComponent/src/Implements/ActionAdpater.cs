/*
 * Adapts an OnActionlistener to IActionAdpater: OnAction passes only string payloads to the
 * listener, ignores any other object and always returns false.
 */
using RendaDex.Media.PlayerComponent.Core;

namespace RendaDex.Media.PlayerComponent.Implements
{
    public class ActionAdpater : IActionAdpater
    {
        OnActionlistener onAction;
        public ActionAdpater(OnActionlistener onAction) { this.onAction = onAction; }

        public bool OnAction(object obj)
        {
            if (obj is string)
            {
                onAction.OnAction(obj as string);
            }
            return false;
        }

    }
}
