/*
 * Runs every action an element binds to an event string by passing each one to the element's
 * DataProvider.OnAction, and reports whether any action was found.
 */
using System.Collections.Generic;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;

namespace RendaDex.Media.PlayerComponent.Util
{
    class Eventshandler
    {
        /// <summary>
        /// element must not be null, because it is dereferenced before any check.
        /// </summary>
        public static bool Handle(Element element, string eventString)
        {
            //find items actions
            var actions = element.FindActionByEvent(eventString);
            if (actions.Count > 0)
            {
                foreach (ActionData action in actions)
                {
                    element.DataProvider.OnAction(action);
                }
                return true;
            }
            return false;
        }
        private static List<ActionData> FindActionByEvent(Element element, string eventString)
        {
            return new List<ActionData>();
        }
    }
}
