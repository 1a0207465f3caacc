/*
 * A WPF value converter that maps a document type string ("part", "drawing" or "assembly") to the
 * pack URI of the matching 20-pixel image in the library's resources, and returns null in every
 * other case. Only one-way binding is supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace TreehouseLibrary
{
  public class DocumentTypeToImageConverter20 : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
        return null;

      // Only ImageSource targets are handled, and any other target type gets null.
      if (targetType != typeof(ImageSource))
        return null;

      string type = "";
      // A value that is not a string leaves type empty, which falls to the default case.
      if (value.GetType() == typeof(string))
        type = (string) value;

      switch (type)
      {
        case "part":
          // A URI string is returned, not an ImageSource object.
          return "pack://application:,,,/TreehouseLibrary;component/Images/assemblypart20.png";
        case "drawing":
          return "pack://application:,,,/TreehouseLibrary;component/Images/drawing20.png";
        case "assembly":
          return "pack://application:,,,/TreehouseLibrary;component/Images/assembly20.png";
        default:
          return null;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotImplementedException(); }
  }
}
