/*
 * Shows a fixed title above the print code, and styles the code text from Model when the control
 * loads.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.Controls.WeiXin
{
    public partial class PlayerCodeStyleA : BasePlayerCode, System.Windows.Markup.IComponentConnector
    {
        public PlayerCodeStyleA()
        {
            InitializeComponent();
        }

        public override string CodeText
        {
            set
            {
                // The update is queued onto the UI dispatcher, so CodeText may be set from any
                // thread; the text appears once the queued action runs.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.TxtNumber.Text = value;
                }));
            }
        }

        #region 事件处理Handle

        /// <summary>
        /// With no Model the XAML defaults stay. Strikethrough and underline go into one
        /// collection, so both can apply together.
        /// </summary>
        private void BasePlayerCode_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Model == null)
            {
                return;
            }
            this.TxtNumber.FontStyle = Model.IsItalic ? FontStyles.Italic : FontStyles.Normal;
            this.TxtNumber.FontWeight = Model.IsBold ? FontWeights.Bold : FontWeights.Normal;
            var collection = new List<TextDecoration>();
            if (this.Model.IsStrickout)
            {
                foreach (var item in TextDecorations.Strikethrough)
                {
                    collection.Add(item);
                }
            }
            if (Model.IsUnderLine)
            {
                foreach (var item in TextDecorations.Underline)
                {
                    collection.Add(item);
                }
            }
            this.TxtNumber.TextDecorations = new TextDecorationCollection(collection);
            this.TxtNumber.FontSize = Model.FontSize;
            // The title is five ninths of the code size; FontSize 36, for example, gives a
            // 20-point title.
            this.TxtTitle.FontSize = this.Model.FontSize * 5 / 9;
            this.TxtNumber.Foreground = new SolidColorBrush(Model.Foreground);
            this.TxtNumber.FontFamily = new FontFamily(Model.FontName);
        }

        #endregion
    }
}
