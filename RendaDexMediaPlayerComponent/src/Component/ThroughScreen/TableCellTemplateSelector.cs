/*
 * Builds one cell DataTemplate per table row from that row's CSS and column name, and hands it
 * back to the ListView by row index. ParseCellTemplate converts the CSS with WpfStylesFromCss,
 * turns the result into XAML attributes, wraps them in one of the markup skeletons below, parses
 * the XAML and stores the template in a dictionary. SelectTemplate later finds the row index of
 * the item being displayed and returns the stored template. So every row index the ListView shows
 * must be registered first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using RendaDex.Media.PlayerComponent.Util;

namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    /// <summary>
    /// 单元格DataTemplate
    /// </summary>
    public class TableCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Outer skeleton that declares the WPF and x namespaces so XamlReader.Parse can resolve
        /// the element names; {0} receives the whole cell markup.
        /// </summary>
        readonly string baseXaml = @"
<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
        {0}
</DataTemplate > ";

        /// <summary>
        /// {0} takes extra Border attributes (the BorderBrush binding), {1} the inner TextBlock;
        /// only the left and right edges get a 0.5 border.
        /// </summary>
        const string bdXaml = @"<Border BorderThickness='0.5,0' {0}>
    {1}
  </Border>";

        /// <summary>
        /// Used only by the waitingQueue column: the TextBox sits in a ScrollViewer whose scroll
        /// bars are hidden.
        /// </summary>
        readonly string baseSvXaml = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
    <ScrollViewer Tag=""b"" HorizontalScrollBarVisibility=""Hidden"" VerticalScrollBarVisibility=""Hidden"">
        {0}
    </ScrollViewer >
</DataTemplate >";

        readonly string blockContentXaml = @"<TextBlock {0}/>";
        readonly string boxContentXaml = @"<TextBox BorderThickness=""0.5,0"" IsReadOnly=""True"" {0}/>";
        /// <summary>
        /// Row index to template; written by ParseCellTemplate and read by SelectTemplate.
        /// </summary>
        private readonly Dictionary<int, DataTemplate> _table;

        public TableCellTemplateSelector()
        {
            _table = new Dictionary<int, DataTemplate>();
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container != null)
            {
                // The row index is taken from the enclosing ListView's container generator, and
                // the dictionary indexer throws if ParseCellTemplate never registered that index.
                var listView = NYVisualTreeHelper.FindParent<ListView>(container);
                var generator = listView.ItemContainerGenerator;
                DependencyObject itemContainer = generator.ContainerFromItem(item);
                int index = generator.IndexFromContainer(itemContainer);
                return _table[index];
            }
            // Without a container there is no ListView to ask for an index, so the base selector
            // decides.
            return base.SelectTemplate(item, container);
        }

        public void ParseCellTemplate(int rowIndex, string columnname, string cssstyle)
        {
            if (string.IsNullOrWhiteSpace(cssstyle))
            {
                throw new ArgumentNullException("cssstyle");
            }

            var wpfstyle = new WpfStylesFromCss();
            StringBuilder s = new StringBuilder();
            if (wpfstyle.ParseCssStyle(cssstyle))
            {
                // A missing background-color becomes Transparent so the cell always gets an
                // explicit Background.
                if (!wpfstyle.WpfStyleValues.ContainsKey("Background"))
                {
                    wpfstyle.WpfStyleValues.Add("Background", "Transparent");
                }

                foreach (var value in wpfstyle.WpfStyleValues)
                {
                    // Each style turns into a double-quoted attribute. For example,
                    // "color:red;font-size:20" yields Foreground="red" FontSize="20"
                    // Background="Transparent" followed by a trailing space.
                    s.AppendFormat("{0}=\"{1}\" ", value.Key, value.Value);
                }

                string xaml = null;
                // The column name chooses the bound property of TypeWaitPersonModel; all but
                // waitingQueue put a TextBlock inside a Border whose brush binds to the ancestor
                // ListView's BorderBrush.
                switch (columnname)
                {
                    case "businessName":
                        s.Append("Text=\"{Binding TypeName,Mode=OneWay}\" ");
                        xaml = string.Format(baseXaml, string.Format(bdXaml, "BorderBrush=\"{ Binding BorderBrush, RelativeSource = { RelativeSource AncestorType ={ x:Type ListView}, Mode = FindAncestor}}\"", string.Format(blockContentXaml, s.ToString())));
                        break;

                    case "next":
                        s.Append("Text=\"{Binding Next,Mode=OneWay}\" ");
                        xaml = string.Format(baseXaml, string.Format(bdXaml, "BorderBrush=\"{ Binding BorderBrush, RelativeSource = { RelativeSource AncestorType ={ x:Type ListView}, Mode = FindAncestor}}\"", string.Format(blockContentXaml, s.ToString())));
                        break;

                    case "waitingQueue":
                        s.Append("Text=\"{Binding Queue,Mode=OneWay}\" ");
                        // Here the BorderBrush binding goes on the TextBox itself, since no Border
                        // wraps it.
                        s.Append("BorderBrush=\"{ Binding BorderBrush, RelativeSource = {RelativeSource AncestorType ={x:Type ListView}, Mode = FindAncestor}}\"");
                        xaml = string.Format(baseSvXaml, string.Format(boxContentXaml, s.ToString()));
                        break;

                    case "name":
                        s.Append("Text=\"{Binding Name,Mode=OneWay}\" ");
                        xaml = string.Format(baseXaml, string.Format(bdXaml, "BorderBrush=\"{ Binding BorderBrush, RelativeSource = { RelativeSource AncestorType ={ x:Type ListView}, Mode = FindAncestor}}\"", string.Format(blockContentXaml, s.ToString())));
                        break;

                    case "addWaitingNumber":
                        s.Append("Text=\"{Binding WaitCount,Mode=OneWay}\" ");
                        xaml = string.Format(baseXaml, string.Format(bdXaml, "BorderBrush=\"{ Binding BorderBrush, RelativeSource = { RelativeSource AncestorType ={ x:Type ListView}, Mode = FindAncestor}}\"", string.Format(blockContentXaml, s.ToString())));
                        break;

                    default:
                        // An unknown column registers nothing for the row.
                        return;
                }
                var template = XamlReader.Parse(xaml) as DataTemplate;
                // Add throws if the same rowIndex is registered twice.
                _table.Add(rowIndex, template);
            }
        }
    }
}
