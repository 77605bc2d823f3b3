/*
 * Screen element for one service window inside a ThroughScreenRegion. Prepare reads background,
 * border and window number from the element data and adds a border child when a positive width is
 * given. The region matches incoming messages through GetWinNumber and then walks
 * GetElement().Children to update the items.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Util;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    /// <summary>
    /// 透屏窗口控件
    /// </summary>
    [Description("throughscreenwindow")]
    public class ThroughScreenWindow: BaseElementView
    {
        /// <summary>
        /// 背景图片的全路径
        /// </summary>
        private string background;

        /// <summary>
        /// Empty when not configured; the region compares it case-insensitively with field 2 of a
        /// message.
        /// </summary>
        private string windowNumber;

        /// <summary>
        /// These defaults are overwritten in Prepare by the element data, even when that data is
        /// empty.
        /// </summary>
        private string borderColorText = "#000000";

        private string borderWidthText = "1";

        public ThroughScreenWindow()
        {
            Visibility = Visibility.Visible;
        }

        public override void Prepare()
        {
            string bg = element.ElementData["background"];
            string windNum = element.ElementData["windowNumber"];

            #region 读取背景

            if (!string.IsNullOrEmpty(bg))
            {
                bg = bg.Replace(@"/", @"\");
                bg = element.DataProvider.FilePrefix + bg;
                if (File.Exists(bg))
                {
                    BitmapPool.RegisterBitmap(bg);
                    background = bg;
                }
            }

            #endregion

            double borderWidth = 0;
            borderColorText = element.ElementData["borderColor"];
            borderWidthText = element.ElementData["borderWidth"];     //边框宽度

            // new Color() has all channels zero, which is fully transparent; it is used when no
            // borderColor is given.
            Color borderColor = new Color();
            if (!string.IsNullOrEmpty(borderColorText))
            {
                borderColor = (Color)ColorConverter.ConvertFromString(borderColorText);
            }
            if (!string.IsNullOrEmpty(borderWidthText))
            {
                // Double.Parse uses the current culture and throws on text that is not a number.
                borderWidth = Double.Parse(borderWidthText);
            }
            // The border is sized to this element's Width and Height as they stand during Prepare.
            if (borderWidth > 0)
            {
                var border = new Border();
                border.BorderBrush = new SolidColorBrush(borderColor);
                border.BorderThickness = new Thickness(borderWidth);
                border.Width = this.Width;
                border.Height = this.Height;
                Children.Add(border);
            }

            // A null number becomes "", so the region's ToLower call on it never sees null.
            windowNumber = string.IsNullOrEmpty(windNum) ? "" : windNum;
        }

        public override void Play()
        {
            if (element.Children.Count == 0)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    element.EmptyComplate();
                }));
            }
           
            if (!string.IsNullOrEmpty(background))
            {
                Background = new ImageBrush(BitmapPool.GetBitmap(background));
            }
            // Unlike the region, visibility is restored whether or not a background exists.
            Visibility = Visibility.Visible;
        }

        public override bool DoAction(ActionData action)
        {
            return true;
        }

        public override void Stop()
        {
            Background = null;
            Visibility = Visibility.Hidden;
        }

        public override void Release()
        {
            Stop();
            base.Release();
        }

        public override void DoDraw()
        {
         }

        public override bool TopMost()
        {
            return false;
        }


        public string GetWinNumber()
        {
            return windowNumber;
        }

        /// <summary>
        /// Exposes the element so the region can enumerate this window's child items.
        /// </summary>
        public Element GetElement()
        {
            return element;
        }

    }
}
