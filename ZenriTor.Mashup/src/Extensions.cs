/*
 * Finds a resource by key by walking from an element up its visual tree, using the first element
 * whose own Resources hold the key, and falls back to the application's resources.
 */
using System.Windows;
using System.Windows.Media;

namespace ZenriTor.Mashup
{
    public static class Extensions
    {
        public static T FindResource<T>(this DependencyObject initial, string key) where T : DependencyObject
        {
            // The literal ComboBoxItem type-name prefix is stripped, so only the text after it is
            // looked up.
            if (key.Contains("System.Windows.Controls.ComboBoxItem: "))
            {
                key = key.Replace("System.Windows.Controls.ComboBoxItem: ", "");
            }

            for (DependencyObject o = initial; (o != null); o = VisualTreeHelper.GetParent(o))
            {
                if (o is FrameworkElement &&
                     (o as FrameworkElement).Resources.Contains(key))
                    return (T)(o as FrameworkElement).Resources[key];
            }
            if (Application.Current.Resources.Contains(key))
                return (T)Application.Current.Resources[key];

            // Null when neither the tree nor the application holds the key.
            return null;
        }
    }
}
