/*
 * Code-behind that only loads the user control's content from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.PPT
{
    /// <summary>
    /// PreViewShow.xaml 的交互逻辑
    /// </summary>
    public partial class PreViewShow : UserControl
    {
        public PreViewShow()
        {
            InitializeComponent();
        }
    }
}
