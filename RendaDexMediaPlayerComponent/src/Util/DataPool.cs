/*
 * Holds one value of type E together with an update time and a list of listeners. A producer
 * stores the value with Update, then calls Finish to pass it to the OnFinished of each non-null
 * listener, or Error to call their OnError.
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.PlayerComponent.Core;

namespace RendaDex.Media.PlayerComponent.Util
{
    public class DataPool<E>
    {
        /// <summary>
        /// Being static in a generic class, this one lock is shared by every DataPool instance with
        /// the same E rather than held per instance.
        /// </summary>
        private static readonly Object lockListeners = new Object();
        DateTime updateTime = new DateTime(0);
        E data;
        List<IonFinishListener<E>> listeners = new List<IonFinishListener<E>>();
        public void Update(E data){ this.data = data; }
        public int Getlistenersize()
        {
            if (listeners != null)
            {
                return listeners.Count;
            }
            return 0;
        }

        public void Addlistener(IonFinishListener<E> listener) 
        {
            lock (lockListeners)
            {
                if (listeners != null)
                {
                    listeners.Add(listener);
                }
            }
        }
        public void Removelistener(IonFinishListener<E> listener){
            listeners.Remove(listener);
        }
        public void SetUpdateTime(DateTime updateTime) 
        {
            if (listeners != null)
            {
                this.updateTime = updateTime;
            }
        }
        public DateTime GetUpdateTime() { return updateTime; }
        public E GetData() { return data; }
        /// <summary>
        /// For a value-type E this is always false.
        /// </summary>
        public bool IsEmpty() { return data == null; }
        public void Finish()
        {
            // Listeners run while the lock is held. A listener that adds or removes a listener
            // during the callback changes the list being enumerated, and the foreach then throws.
            lock (lockListeners)
            {
                foreach (var listener in listeners)
                {
                    if (listener != null)
                        listener.OnFinished(data);
                }
            }
        }
        public void Error()
        {
            lock (lockListeners)
            {
                foreach (var listener in listeners)
                {
                    if(listener != null)
                        listener.OnError();
                }
            }

        }
    }
}
