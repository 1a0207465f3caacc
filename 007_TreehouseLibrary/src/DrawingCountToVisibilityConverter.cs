/*
 * A one-way converter that makes an element Visible when the bound drawing count is a positive int
 * and Hidden otherwise.
 */
using System;
using System.Windows.Data;

namespace TreehouseLibrary
{
  public class DrawingCountToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Any value that is not an int becomes null here, so it also gives Hidden, which keeps the
      // element's layout space.
      int? drawingsShowing = value as int?;
      return drawingsShowing.HasValue && drawingsShowing.Value > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotImplementedException(); }
  }
}
