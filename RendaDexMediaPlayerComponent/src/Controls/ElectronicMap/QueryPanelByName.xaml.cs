/*
 * Lists the stores that match a chosen letter across five columns and raises a store-selected
 * event when one is clicked. A letter button click shrinks every button back to 30x30, enlarges
 * the clicked one, and passes its text to MapDataProvider.Instance.StoreInfoWithTop. The returned
 * stores are rebuilt as StoreElement controls dealt round-robin into the columns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RendaDex.Media.PlayerComponent.Controls.Models;
namespace RendaDex.Media.PlayerComponent.Controls.ElectronicMap
{
    /// <summary>
    /// QueryPanelByName.xaml 的交互逻辑
    /// </summary>
    public partial class QueryPanelByName : QueryPanelBase
    {
        /// <summary>
        /// Column targets in left-to-right order; QueryStoreByTop picks one by result index modulo
        /// 5.
        /// </summary>
        StackPanel[] panels;
        public QueryPanelByName()
        {
            InitializeComponent();
            // The index order here sets which column each result lands in, so it must match the
            // visual order of Panel1 to Panel5.
            panels = new StackPanel[5];
            panels[0] = Panel1;
            panels[1] = Panel2;
            panels[2] = Panel3;
            panels[3] = Panel4;
            panels[4] = Panel5;
            // The initial-letter buttons that Button_Click reads the pinyin initial from.
            for (char c = 'A'; c <= 'Z'; c++)
            {
                Buttons.Children.Add(new Button { Content = c.ToString(), Width = 30, Height = 30 });
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Resets every child so only the latest clicked button stays enlarged; this relies on
            // every child of Buttons being a Button.
            int count = Buttons.Children.Count;
            for (int i = 0; i < count; i++)
            {
                Button btn = Buttons.Children[i] as Button;
                btn.Width = 30;
                btn.Height = 30;
            }
            Button toggleBut = sender as Button;
            toggleBut.Width = 40;
            toggleBut.Height = 40;
            // The button's text, for example "B", is the key handed to the data query.
            QueryStoreByTop(toggleBut.Content.ToString());
        }
        void QueryStoreByTop(string top)
        {
            var infos = MapDataProvider.Instance.StoreInfoWithTop(top);

            // All five columns are emptied first so results from the previous letter never mix
            // with the new ones.
            panels[0].Children.Clear();
            panels[1].Children.Clear();
            panels[2].Children.Clear();
            panels[3].Children.Clear();
            panels[4].Children.Clear();
            int count = infos.Count;
            for (int i = 0; i < count; i++)
            {
                // Example: 7 stores give indices 0,1,2,3,4,0,1, so Panel1 and Panel2 hold two
                // stores and the rest hold one.
                int index = i % 5;
                StoreElement storeElement = new StoreElement(infos[i]);
                storeElement.FontSize = 16;
                storeElement.Height = 40;
                storeElement.MouseLeftButtonUp += StoreElement_MouseLeftButtonUp;
                panels[index].Children.Add(storeElement);
            }
        }

        void StoreElement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Wraps the clicked element's StoreInfo and forwards it through the base class's
            // InvokeStoreSelected, with this panel as sender.
            if (sender is StoreElement)
            {
                StoreSelectedEventHandlerArgs args = new StoreSelectedEventHandlerArgs((sender as StoreElement).Store);
                InvokeStoreSelected(this, args);
            }
        }


    }
}
