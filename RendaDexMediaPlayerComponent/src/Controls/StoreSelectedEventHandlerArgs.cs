/*
 * Carries the chosen StoreInfo as the payload of a store-selected event; it is given once at
 * construction and can only be read afterwards.
 */
using RendaDex.Media.PlayerComponent.Controls.Models;

namespace RendaDex.Media.PlayerComponent.Controls
{
    public class StoreSelectedEventHandlerArgs
    {
        private StoreInfo _store;

        public StoreSelectedEventHandlerArgs(StoreInfo store)
        {
            _store = store;
        }

        public StoreInfo Store
        {
            get { return _store; }
        }
    }
}
