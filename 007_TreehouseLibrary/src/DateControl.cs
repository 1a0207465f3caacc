/*
 * A TextBox for date entry that checks each edit against the short date patterns of the culture
 * held by Date.DateReaderThread, and turns the text red with a tooltip when the text does not
 * parse. A parsed value is committed to the DateValue dependency property only when focus is lost.
 * Setting DateValue directly or through binding writes the date's DateString back into the text.
 * The DateResetting flag makes the first accepted text change leave colour and tooltip alone;
 * later accepted changes restore black text and clear the tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TreehouseModel;

namespace TreehouseLibrary
{
  public class DateControl : TextBox
  {
    private bool dateResetting = false;
    /// <summary>
    /// The message is looked up as an application resource whose key is the English sentence
    /// itself, so the resource dictionaries must define that key or FindResource throws.
    /// </summary>
    private string ErrorMessage()
    {
      return Application.Current.FindResource("Date not recognized. Value will not be set.").ToString();
    }

    public bool DateResetting
    {
      get { return dateResetting; }
      set { dateResetting = value; }
    }

    public DateControl()
    {
      // Starting true means the first accepted OnTextChanged only clears the flag and does not
      // reset Foreground or ToolTip.
      DateResetting = true;
    }
    /// <summary>
    /// The property is registered under the name DateValue with a null default, and renders again
    /// on change; OnDateChange copies later non-null values into Text.
    /// </summary>
    public static DependencyProperty ValueProperty = DependencyProperty.Register("DateValue",
                                                                                 typeof(TreehouseModel.Date),
                                                                                 typeof(DateControl),
                                                                                 new FrameworkPropertyMetadata((Date) null, 
                                                                                                               FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                                               new PropertyChangedCallback(OnDateChange)));

    public TreehouseModel.Date DateValue
    {
      get
      {
        return (TreehouseModel.Date) GetValue(ValueProperty);
      }
      set
      {
        SetValue(ValueProperty, value);
        // A null value leaves whatever text is showing, so a rejected or blank entry stays
        // visible.
        if (value != null)
        {
          string dateSeparatorCharacter = Application.Current.FindResource("dateSeparatorCharacter").ToString();
          Text = value.DateString;
        }
      }
    }

    private static void OnDateChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DateControl dateControl = (DateControl) d;
      TreehouseModel.Date value = (TreehouseModel.Date) e.NewValue;
      // This callback also runs for bound updates that bypass the CLR setter, so both paths
      // refresh Text.
      if (value != null)
      {
        string dateSeparatorCharacter = Application.Current.FindResource("dateSeparatorCharacter").ToString();
        dateControl.Text = value.DateString;
      }
    }

    private bool IsAllWhitespace
    {
      get
      {
        // Empty Text has no characters, so it also counts as all whitespace and is treated as
        // acceptable.
        foreach (char ch in Text.ToCharArray())
        { if (DateControl.Whitespace.IndexOf(ch) < 0) return false; }
        return true;
      }
    }

    private const string Whitespace =
      " \n\t\r\x000C\x000B";

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      base.OnTextChanged(e);
      if (!IsAllWhitespace)
      {
        System.DateTime thedate;   // per DateReaderThread.CurrentCulture.
        // A fresh CultureInfo is built from the reader thread culture's name, and every short date
        // pattern ('d') of that culture is tried, so any short form of that culture is accepted.
        System.Globalization.CultureInfo parseCulture = new System.Globalization.CultureInfo(TreehouseModel.Date.DateReaderThread.CurrentCulture.Name);
        if (!System.DateTime.TryParseExact(Text, parseCulture.DateTimeFormat.GetAllDateTimePatterns('d'), parseCulture, System.Globalization.DateTimeStyles.None, out thedate))
        {
          Foreground = Brushes.Red;
          ToolTip = ErrorMessage();
          return;   // Do not fall through and clear highlights though.
        }
      }

      // This is reached only for blank or parsable text.
      if (!DateResetting)
      {
        Foreground = Brushes.Black;
        ToolTip = null;
      }
      else
        DateResetting = false;
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
      base.OnLostFocus(e);
      if (IsAllWhitespace)
      {
        // Blank text commits null rather than an error.
        DateValue = null;
        return;
      }

      int day = -1;
      int month = -1;
      int year = -1;
      string input = string.Empty;

      System.DateTime thedate;
      System.Globalization.CultureInfo parseCulture = new System.Globalization.CultureInfo(TreehouseModel.Date.DateReaderThread.CurrentCulture.Name);
      if (System.DateTime.TryParseExact(Text, parseCulture.DateTimeFormat.GetAllDateTimePatterns('d'), parseCulture, System.Globalization.DateTimeStyles.None, out thedate))
      {
        day = thedate.Day;
        month = thedate.Month;
        year = thedate.Year;
        input = Text;
      }
      else
      {
        Foreground = Brushes.Red;
        ToolTip = ErrorMessage();
        // A failed parse clears the committed value as well as flagging the text.
        DateValue = null;
        return;
      }

      // The Date constructor takes month before day, and the raw text is kept alongside the parsed
      // parts.
      DateValue = new TreehouseModel.Date(month, day, year, input);
    }
  }
}
