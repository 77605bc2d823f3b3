/*
 * Process-wide countdown that raises ReturnTimeoutEvent after a set period without a reset. A
 * single background thread subtracts 1000 from ReturnTime about every 1040 ms. When the value
 * reaches zero or below, it raises the event, pauses a second and restarts from the initial value.
 * Callers such as the browser control restart the countdown through ResetReturnTime, and
 * SetReturnTime changes both the initial and the current value under the same lock.
 */
using RendaDex.Media.Constant;
using System;
using System.Threading;

namespace RendaDex.Media.PlayerComponent.Core
{
    public static class ReturnTimeListener
    {
        /// <summary>
        /// Remaining milliseconds; iniReturnTime is the value that each reset restores.
        /// </summary>
        static int ReturnTime = 5000;
        static int iniReturnTime = 5000;
        static object lckObject = new object();

        public static void SetReturnTime(int returntime)
        {
            lock (lckObject)
            {
                iniReturnTime = returntime;
                ReturnTime = returntime;
            }
        }

        public static void ResetReturnTime()
        {
            lock (lckObject)
            {
                ReturnTime = iniReturnTime;
            }
         
        }

      

        public static void StartThInterval()
        {
            try
            {
                // A running thread is left alone, so repeated calls keep a single countdown loop.
                if (IsRunning)
                    return;

                if (ThInterval == null)
                {
                    ThInterval = new Thread(ThIntervalRun);
                    ThInterval.IsBackground = true;
                }
                ThInterval.Start();
            }
            catch (ThreadAbortException)
            {

            }
        }

        public static void StopThInterval()
        {
            try
            {
                if (ThInterval != null && ThInterval.IsAlive)
                {
                    ThInterval.Abort();
                }
                return;
            }
            catch (ThreadAbortException)
            {
                return;
            }
            finally
            {
                // Clearing the field lets the next StartThInterval create a fresh thread.
                ThInterval = null;
            }
        }

        public static bool IsRunning
        {
            get
            {
                if (ThInterval == null)
                    return false;
                if (ThInterval.IsAlive)
                    return true;

                return false;
            }
        }


        private static Thread ThInterval;
        private static void ThIntervalRun(object args)
        {
            while (true)
            {
                // Example: starting from 5000, the fifth tick brings ReturnTime to 0 about 5.2 s
                // after the last reset, and the event fires.
                Thread.Sleep(1040);
                lock (lckObject)
                {
                    ReturnTime -= 1000;
                    NTrace.LogAppMessage("Player", "ReturnTime=>{0}", ReturnTime);
                }
                if (ReturnTime <= 0)
                {
                   

                    if (null != ReturnTimeoutEvent)
                    {
                        try
                        {
                            // The handler runs on this background thread with a null argument; its
                            // exceptions are swallowed, and the countdown still resets afterwards.
                            ReturnTimeoutEvent(null);
                            Thread.Sleep(1000);
                        }
                        catch (Exception)
                        { }
                    }
                    ResetReturnTime();
                }

            }
        }

        public static event ReturnTimeoutEventHandler ReturnTimeoutEvent;
    }
}
