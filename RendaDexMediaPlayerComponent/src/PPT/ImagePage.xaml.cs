/*
 * Code-behind for a user control whose constructor just loads its markup.
 */
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.PPT
{
	/// <summary>
	/// ImagePage.xaml 的交互逻辑
	/// </summary>
	public partial class ImagePage : UserControl
	{
		public ImagePage()
		{
			InitializeComponent();
		}
	}
}
