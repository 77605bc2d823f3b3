/*
 * Two Queue_properties subclasses that fill opposite subsets of the inherited fields using the
 * base class's factory methods, plus QueueList, a plain holder of four strings. Call_properties
 * sets Call, Free, Pause and Work and leaves Wait null; Wait_properties sets only Wait.
 */
using System.Web;

namespace QueueMode
{
    public class Call_properties : Queue_properties
    {
        public Call_properties()
        {
            Call = Queue_properties.Create_Call();
            Free = Queue_properties.Create_Free();
            Pause = Queue_properties.Create_Pause();
            Work = Queue_properties.Create_Work();
            Wait = null;
        }
    }


    public class Wait_properties : Queue_properties
    {
        public Wait_properties()
        {
            Call = null;
            Free = null;
            Pause = null;
            Work = null;
            Wait = Queue_properties.Create_Wait();
        }
    }

    public class QueueList
    {
        public string QueueNumber
        {
            get;
            set;
        }
        public string WinNumber
        {
            get;
            set;
        }
        public string WinName
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
    }
}
