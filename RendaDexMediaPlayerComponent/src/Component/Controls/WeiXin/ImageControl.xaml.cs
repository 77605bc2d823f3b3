/*
 * Wraps a single image with a loading indicator that sits over it in the same grid cell, letting
 * callers set the picture, its stretch mode and whether the indicator shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.Component.Controls.WeiXin {
    public partial class ImageControl : UserControl {
        public ImageControl() {
            InitializeComponent();
        }

        public void SetImageSource(ImageSource source) {
            this.image.Source = source;
        }

        public void SetImageStretch(Stretch strech) {
            this.image.Stretch = strech;
        }

        /// <summary>
        /// loading动画显隐方法
        /// </summary>
        public void SetLoadingVisibility(Visibility visibility) {
            this.Loading.Visibility = visibility;
        }
    }
}
