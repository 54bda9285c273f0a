/*
 * Multi-binding converter that picks a shape image resource. It expects exactly two values: an
 * image name and the resource dictionary that holds the images.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ModPlusStyle;

namespace Reinforcement.Common.Models.TransverseShapes
{
    public class TransverseShapeImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2 &&
                values[0] is TransverseShapeImageName imageName &&
                values[1] is System.Windows.ResourceDictionary resourceDictionary)
            {
                // Before the lookup it sets two shared brushes in that dictionary to colors that
                // fit the current theme. This changes every resource that uses those brushes.
                var theme = ThemeManager.GetTheme(resourceDictionary);
                ((SolidColorBrush)resourceDictionary["LocalRedBrush"]).Color = theme.IsDark ? Colors.OrangeRed : Colors.DarkRed;
                ((SolidColorBrush)resourceDictionary["LocalBlueBrush"]).Color = theme.IsDark ? Colors.DodgerBlue : Colors.Blue;
                // The resource key is the enum member's name, so each image name needs a resource
                // with exactly that key.
                return resourceDictionary[imageName.ToString()];
            }

            // Any other input is passed back unchanged as the original values array.
            return values;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only a one-way binding is supported.
            throw new NotSupportedException();
        }
    }
}
