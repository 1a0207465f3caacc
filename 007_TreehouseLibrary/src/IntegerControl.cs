/*
 * A TextBox for entering a whole number that holds its committed value in the nullable long
 * IntegerValue dependency property. Each edit is checked: text that cannot become a long is
 * reverted to the last good text. Valid text is parsed either on every change or only on focus
 * loss, as UpdateOnlyOnFocusLoss selects. The disableUpdatesThroughTextChange flag is raised
 * around programmatic writes to Text so that OnTextChanged only records the text and FireChanged
 * stays silent. This lets IntegerValueChanged fire once per user change and never for
 * SetIntegerValue.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TreehouseLibrary;

namespace TreehouseLibrary
{
  public class IntegerControl : TextBox, INotifyPropertyChanged
  {
    /// <summary>
    /// If this field is not set, ParentWindow falls back to the window of the enclosing
    /// VisualTreeNode.
    /// </summary>
    private VisualTreeViewer _parentWindow;
    /// <summary>
    /// While this flag is true, text changes are taken as coming from code, not the user, and
    /// change notifications are held back.
    /// </summary>
    private bool disableUpdatesThroughTextChange = false;

    public event PropertyChangedEventHandler PropertyChanged;
    protected void Notify(string propName)
    {
      if (PropertyChanged != null)
	  {
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
	  }
    }

    public event EventHandler<IntegerChangedEventArgs> IntegerValueChanged;

    private static void OnIntegerChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IntegerControl ic = (IntegerControl) d;

      long? newValue = (long?) e.NewValue;

      if (newValue != null)
      {
        // We want to preserve the caret position from the end here:
        int lengthAfter = ic.Text.Length - ic.CaretIndex;
        // For example, with text "1234" and the caret at 2, lengthAfter is 2; after the text
        // becomes "56789" the caret is put at 3, so two characters still follow it.
        ic.Text = newValue.Value.ToString();
        ic.CaretIndex = Math.Max(0, ic.Text.Length - lengthAfter);
      }

      // Tell the view that there was a change in the ViewModel:
      ic.FireChanged(newValue, (long?) e.OldValue);
    }

    /// <summary>
    /// Value from model
    /// </summary>
    public long? IntegerValue
    {
      get { return (long?) GetValue(IntegerValueProperty); }
      private set 
      { 
        long? oldValue = (long?) GetValue(IntegerValueProperty);
        // The flag is raised before SetValue, so the FireChanged call made by OnIntegerChange
        // returns early and the event fires only once, after the flag is cleared.
        disableUpdatesThroughTextChange = true; SetValue(IntegerValueProperty, value);
        int lengthAfter = Text.Length - CaretIndex;
        Text = value.Value.ToString();
        CaretIndex = Math.Max(0, Text.Length - lengthAfter);
        disableUpdatesThroughTextChange = false;
        FireChanged(value, oldValue);
      }
    }

    /// <summary>
    /// The property is registered with a null default; OnIntegerChange keeps Text in step with it.
    /// </summary>
    public static DependencyProperty IntegerValueProperty = DependencyProperty.Register("IntegerValue", typeof(long?), typeof(IntegerControl), new FrameworkPropertyMetadata((long?) null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnIntegerChange)));

    private static void OnUpdateOnlyOnFocusLossChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }
    
    /// <summary>
    /// Whether this control will wait until focus is lost to read text value or update as text is entered
    /// </summary>
    public bool UpdateOnlyOnFocusLoss
    {
      get { return (bool) GetValue(UpdateOnlyOnFocusLossProperty); }
      set 
      { 
        SetValue(UpdateOnlyOnFocusLossProperty, value);
      }
    }

    /// <summary>
    /// The default of true means text is parsed only when focus leaves the box.
    /// </summary>
    public static DependencyProperty UpdateOnlyOnFocusLossProperty = DependencyProperty.Register("UpdateOnlyOnFocusLoss", typeof(bool), typeof(IntegerControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnUpdateOnlyOnFocusLossChange)));

    public VisualTreeViewer ParentWindow
    {
      get
      {
        if (_parentWindow == null)
        {
          // This requires the control's Parent to be a FrameworkElement whose TemplatedParent is a
          // VisualTreeNode, otherwise the cast throws.
          VisualTreeNode vtn = (VisualTreeNode) ((FrameworkElement) Parent).TemplatedParent;
          return vtn.ParentWindow;
        }
        else
          return _parentWindow;
      }
      set { _parentWindow = value; }
    }

    /// <summary>
    /// This text is restored when an edit makes the text invalid.
    /// </summary>
    private string lastGoodText = "";
    public IntegerControl()
    {
    }

    private bool IsValidChange()
    {
      // A zero length string is considered a valid partial change:
      if (Text.Length == 0)
        return true;

      // A minus sign by itself is considered a valid partial change:
      if (Text.Length == 1 && Text[0] == '-')
        return true;

      long parseResult;
      // Anything long.TryParse rejects, including values beyond the range of long, is an invalid
      // change.
      if (!long.TryParse(Text, out parseResult))
      {
        return false;
      }
      return true;
    }

    private void UpdateValue()
    {
      // Empty text and a lone minus sign leave the committed value unchanged.
      if (Text.Length == 0)
        return;

      // A minus sign by itself is considered a valid partial change:
      if (Text.Length == 1 && Text[0] == '-')
        return;

      long? newValue = null;
      
      try
      {
        newValue = Int64.Parse(Text);
      }
      catch(Exception)
      {
        IntegerValue = null;
        return;
      }
      IntegerValue = newValue;
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      base.OnTextChanged(e);
      if (disableUpdatesThroughTextChange)
      {
        // Programmatic text is accepted as the new fallback without checks or parsing.
        lastGoodText = Text;
        return;
      }

      if (!IsValidChange())
      {
        
        // After an invalid keystroke the caret moves back one place: typing "a" after "12" gives
        // "12a" with the caret at 3, which reverts to "12" with the caret at 2.
        int previousIndex = this.CaretIndex - 1;
        Text = lastGoodText;
        if (previousIndex >= 0 && previousIndex <= Text.Length)
          this.CaretIndex = previousIndex;
      }
      else if (!UpdateOnlyOnFocusLoss)
        UpdateValue();
      
      lastGoodText = Text;
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
      base.OnLostFocus(e);
      if (UpdateOnlyOnFocusLoss)
        UpdateValue();
      // When the user has cleared the box, the committed value is shown again, since UpdateValue
      // ignores empty text.
      if (IntegerValue != null && Text.Length == 0)
        Text = IntegerValue.ToString();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      // Return moves focus to the parent window, which triggers OnLostFocus and so commits the
      // value.
      if (e.Key == System.Windows.Input.Key.Return)
        ParentWindow.Focus();
    }

    private void FireChanged(long? newValue, long? oldValue)
    {
      if (disableUpdatesThroughTextChange)
        return;

      if (IntegerValueChanged != null)
        IntegerValueChanged(this, new IntegerChangedEventArgs(oldValue, newValue));
    }

    public void SetIntegerValue(long newValue)
    {
      // The value and text are updated under the flag and no FireChanged follows, so this change
      // raises no IntegerValueChanged event.
      disableUpdatesThroughTextChange = true; SetValue(IntegerValueProperty, newValue);
      int lengthAfter = Text.Length - CaretIndex;
      Text = newValue.ToString();
      CaretIndex = Math.Max(0, Text.Length - lengthAfter);
      disableUpdatesThroughTextChange = false;
    }

  }

  /// <summary>
  /// OldValue and NewValue carry the property values before and after a change, and either can be
  /// null.
  /// </summary>
  public class IntegerChangedEventArgs : EventArgs
  {
    public long? OldValue { get; private set; }
    public long? NewValue { get; private set; }
    public IntegerChangedEventArgs(long? oldValue, long? newValue)
    {
      OldValue = oldValue;
      NewValue = newValue;
    }
  }
}
