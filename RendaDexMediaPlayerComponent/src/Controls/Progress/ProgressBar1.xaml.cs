/*
 * Spinner with a message. The XAML rotates the ring for as long as the control is shown, and the
 * label shows ProgressText, a dependency property with a default message.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Controls.Progress
{
    public partial class ProgressBar1 : UserControl, System.Windows.Markup.IComponentConnector
    {
        public static DependencyProperty ProgressTextProperty;

        static ProgressBar1()
        {
            // Registered once per type in the static constructor. The change callback does
            // nothing, so the label picks up the value only on Loaded.
            ProgressTextProperty = DependencyProperty.Register("ProgressText", typeof(string), typeof(ProgressBar1), new FrameworkPropertyMetadata("请您输入..", new PropertyChangedCallback(OnProgressTextChanged)));
        }

        public ProgressBar1()
        {
            InitializeComponent();
        }

        public string ProgressText
        {
            get
            {
                return (string)this.GetValue(ProgressTextProperty);
            }
            set
            {
                this.SetValue(ProgressTextProperty, value);
            }
        }

        private static void OnProgressTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Copies ProgressText into the label once; a value set after loading does not reach the
        /// label.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.MsgText.Text = ProgressText;
        }
    }
}
