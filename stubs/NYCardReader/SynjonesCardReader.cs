// STAND-IN for the NY (Synjones) ID-card reader SDK (a device), which can't be had: no card is ever
// put on the reader, so ReadCard waits until it is cancelled and then reports no card.
using System.Threading;

namespace NYCardReader
{
    public interface ICardReader
    {
        /// <summary>Set true, from any thread, to make a waiting ReadCard return.</summary>
        bool IsCancel { get; set; }

        /// <summary>Waits for a card.</summary>
        /// <param name="data">the card's data (a SynjonesCardReader.IDCardData), or null</param>
        /// <returns>whether a card was read</returns>
        bool ReadCard(out object data, out string message);
    }

    public class SynjonesCardReader : ICardReader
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

        public bool ReadCard(out object data, out string message)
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
