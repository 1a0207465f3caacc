using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Forms;

namespace TreehouseLibrary
{
  public class TreeListViewConverter : IValueConverter
  {
    public const double Indentation = 10;

    //Convert from the data type to a type that the display can bind to:
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return null;

      Cursor.Current = Cursors.WaitCursor;
      //When we are asked to get the margin (left indent) right for a tree item:
      if (targetType == typeof(double) && typeof(DependencyObject).IsAssignableFrom(value.GetType())) {
        DependencyObject relativeTo = value as DependencyObject;
        // Starts at -1 so the item that holds value is not counted. Inside a third-level item, 3
        // items are counted, giving levelsDeep 2 and a margin of 20.
        int levelsDeep = -1;

        //Go from child to parent to root, counting TreeViewItems:
        for (; relativeTo != null; relativeTo = VisualTreeHelper.GetParent(relativeTo))
        {
          if (typeof(TreeViewItem).IsAssignableFrom(relativeTo.GetType()))
            levelsDeep++;
        }

        return Indentation * levelsDeep;
      }
      else
        throw new NotSupportedException(String.Format("Cannot convert from <{0}> to <{1}> using <TreeListViewConverter>.", value.GetType(), targetType));
    }

    //Convert from the type that the display uses to the underlying data type:
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException("This method is not supported.");
    }
  }
}
