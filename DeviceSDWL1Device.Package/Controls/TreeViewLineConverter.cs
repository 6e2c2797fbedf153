using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// Navigation TreeView Special Expand Border handle
    /// </summary>
    public class TreeViewLineConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Convert TreeViewItem's value (Whether Last Item)
        /// </summary>
        /// <param name="value"> TreeViewItem's value</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">converter parameter</param>
        /// <param name="culture">culture culture</param>
        /// <returns>Whether Last TreeViewItem</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects the TreeViewItem itself as the bound value, not its data item; anything else
            // throws.
            TreeViewItem item = (TreeViewItem)value;
            ItemsControl ic = ItemsControl.ItemsControlFromItemContainer(item);
            // True only for the last container in its parent, e.g. the third of three items gives
            // index 2 == 3 - 1.
            return ic.ItemContainerGenerator.IndexFromContainer(item) == ic.Items.Count - 1;
        }

        /// <summary>
        /// Override the convert back method.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>check whether expand or not</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; the converted value is never written back.
            return false;
        }

        #endregion IValueConverter Members
    }
}
