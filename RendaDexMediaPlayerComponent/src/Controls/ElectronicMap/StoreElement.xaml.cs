/*
 * Displays one store's code and name and keeps its StoreInfo so click handlers can read it back
 * through Store.
 */
using System.Windows;
using System.Windows.Controls;
using RendaDex.Media.PlayerComponent.Controls.Models;
namespace RendaDex.Media.PlayerComponent.Controls.ElectronicMap
{
    /// <summary>
    /// StoreElement.xaml 的交互逻辑
    /// </summary>
    public partial class StoreElement : UserControl
    {
        RendaDex.Media.PlayerComponent.Controls.Models.StoreInfo _store;

        public RendaDex.Media.PlayerComponent.Controls.Models.StoreInfo Store
        {
            get { return _store; }
            set { _store = value; }
        }

        /// <summary>
        /// The store must be non-null, since its Code and Name are read here. The text is set only
        /// in this constructor, so assigning Store later leaves the displayed values unchanged.
        /// </summary>
        public StoreElement(StoreInfo store)
        {
            InitializeComponent();

            _store = store;

            txtStoreNum.Text = store.Code;
            txtStoreName.Text = store.Name;
        }
    }
}
