// STAND-IN for the YA (Yinan) ID-card reader SDK (a device), which can't be had: no card is ever put
// on the reader, so ReadCard waits until it is cancelled and then reports no card.
using System.Threading;

namespace YACardReader
{
    public interface ICardReader
    {
        /// <summary>Set true, from any thread, to make a waiting ReadCard return.</summary>
        bool IsCancel { get; set; }

        /// <summary>Waits for a card on the reader at a serial port.</summary>
        /// <param name="data">the card's data (a boxed YinanCardReader.PERSONINFOW), or null</param>
        /// <param name="port">the reader's port number</param>
        /// <returns>whether a card was read</returns>
        bool ReadCard(out object data, out string message, int port);
    }

    public class YinanCardReader : ICardReader
    {
        /// <summary>What is read from an ID card.</summary>
        public struct PERSONINFOW
        {
            public string cardId;
            public string name;
        }

        private volatile bool isCancel;

        public bool IsCancel
        {
            get { return isCancel; }
            set { isCancel = value; }
        }

        public bool ReadCard(out object data, out string message, int port)
        {
            while (!isCancel)
            {
                Thread.Sleep(100);
            }
            data = null;
            message = null;
            return false;
        }
    }
}
