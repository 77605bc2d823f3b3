using System.Collections.Generic;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;

namespace RendaDex.Media.PlayerComponent.Util
{
    class Eventshandler
    {
        public static bool Handle(Element ele, string eventString)
        {
            //find items actions
            var aInts = ele.FindActionByEvent(eventString);
            if (aInts.Count > 0)
            {
                foreach (ActionData a in aInts)
                {
                    ele.DataProvider.OnAction(a);
                }
                return true;
            }
            return false;
        }
        private static List<ActionData> FindActionByEvent(Element ele, string eventString)
        {
            return new List<ActionData>();
        }
    }
}
