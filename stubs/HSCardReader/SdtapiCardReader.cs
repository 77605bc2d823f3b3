// STAND-IN for the HS (Sdtapi) ID-card reader SDK (a device), which can't be had: no card is ever put
// on the reader, so ReadCard waits until it is cancelled and then reports no card.
using System.Threading;

namespace HSCardReader
{
    public interface ICardReader
    {
        /// <summary>Set true, from any thread, to make a waiting ReadCard return.</summary>
        bool IsCancel { get; set; }

        /// <summary>Waits for a card on the reader at a serial port.</summary>
        /// <param name="data">the card's data (a SdtapiCardReader.IDCardData), or null</param>
        /// <param name="port">the reader's port number</param>
        /// <returns>whether a card was read</returns>
        bool ReadCard(out object data, out string message, int port);
    }

    public class SdtapiCardReader : ICardReader
    {
        /// <summary>What is read from an ID card.</summary>
        public class IDCardData
        {
            public string IDCardNo;
            public string Name;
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
