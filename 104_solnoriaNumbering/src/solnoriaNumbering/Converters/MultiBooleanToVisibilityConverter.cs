/*
 * A multi-binding converter that returns Collapsed as soon as any bound value is a false bool, and
 * Visible otherwise, even with no values or only non-bool values. Converting back throws.
 */
using System;

using System.Windows;
using System.Windows.Data;

using System.Globalization;

namespace solnoriaNumbering.Converters
{
   public class MultiBooleanToVisibilityConverter : System.Windows.Data.IMultiValueConverter
   {
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         foreach(var bo in values)
            if(bo is bool && !(bool)bo)
               return Visibility.Collapsed;

         return Visibility.Visible;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException();
      }

   }
}
