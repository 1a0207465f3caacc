using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using TreehouseModel;

namespace TreehouseLibrary
{
    public class NumericControl : TextBox
    {
        #region Dependency Property

        /// <summary>
        /// The registered name is "NumericValue" while the field is named ValueProperty. Bindings
        /// in XAML must use NumericValue.
        /// </summary>
        public static DependencyProperty ValueProperty = DependencyProperty.Register("NumericValue", typeof(DoubleWrapper), typeof(NumericControl),
    new FrameworkPropertyMetadata(null,
    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnNumberChange)));

        /// <summary>
        /// If the number bound to NumericValue in XAML is set externally, make sure it's reflected in the UI.
        /// </summary>
        /// <param name="d">The NumericControl</param>
        /// <param name="e">Information about the new value</param>
        private static void OnNumberChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericControl ctrl = (NumericControl)d;

            DoubleWrapper val = (DoubleWrapper)e.NewValue;

            // An external value is copied into the text only while the box is empty, so text the
            // user is editing is never overwritten from outside.
            if (val != null && ctrl.Text == "")
            {
                // If a different number is bound to the NumericValue property in XAML, make sure the UI updates to show the number.
                ctrl.Text = val.value.ToString();
            }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// The number that this control displays / modifies.
        /// </summary>
        public DoubleWrapper NumericValue
        {
            get
            {
                return (DoubleWrapper)GetValue(ValueProperty);
            }
            set
            {
                // The setter ignores null, so UpdateValue's null assignment for invalid input
                // leaves the last stored value in place.
                if (value != null)
                {
                    SetValue(ValueProperty, value);
                }
            }
        }
        #endregion

        #region Member Variables

        private Boolean numberResetting = true;
        private String lastGoodText = "";

        #endregion

        #region Constructor

        public NumericControl() { }

        #endregion

        #region Private Methods

        /// <summary>
        /// True while the text is empty or only a leading decimal point or minus sign: valid, but no number yet.
        /// </summary>
        private bool HasNoNumberYet
        {
            get { return Text.Length == 0 || (Text.Length == 1 && ((Text[0] == '.') || (Text[0] == '-'))); }
        }

        /// <summary>
        /// Converts the user-entered text into a number.
        /// </summary>
        /// <returns>NaN if user-entered text is not a valid number, otherwise the value of the user-entered text.</returns>
        private Double IsValidChange()
        {
            Double num = Double.NaN;

            // Empty string is valid, but won't set any value.
            if (HasNoNumberYet) // Leading decimal or negative sign is also ok.
            {
                return 0;
            }

            try
            {
                // Current-culture parsing is tried first and then invariant parsing; a failure of
                // both yields NaN.
                if (!Double.TryParse(Text, out num))
                {
                    num = Double.Parse(Text, CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                num = Double.NaN;
            }

            return num;
        }

        /// <summary>
        /// Sets the value of the number that was computed to see if the user-entered text was a valid number.
        /// </summary>
        /// <param name="value">The new value of the number. NaN = no magnitude, invalid value.</param>
        private void UpdateValue(Double value)
        {
            if (!Double.IsNaN(value))
            {
                int savedIndex = this.CaretIndex;
                this.NumericValue = new DoubleWrapper(value);
                this.CaretIndex = savedIndex;
            }
            else
            {
                this.NumericValue = null;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// If the user changes the text in the control, validate that text to make sure it's a proper number.
        /// </summary>
        /// <param name="e">Details on the text changed event.</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            Double dbl = IsValidChange();

            // On invalid input the text goes back to the last valid text and the caret moves back
            // one place, where the rejected character was. Setting Text here raises OnTextChanged
            // again with valid text.
            if (Double.IsNaN(dbl))
            {
                // The text entered is not valid.  Start by restoring the old text and figuring out the caret position.
                int caret = CaretIndex - 1; // The text wasn't changed because user entered an invalid character, so need to move back caret current position

                Text = lastGoodText;

                if ((caret >= 0) && (caret <= Text.Length))
                {
                    CaretIndex = caret; // Restore the position of the caret.
                }
            }
            else
            {
                // The first valid text change after construction does not update the value, so the
                // initial text does not write back to the binding.
                if (!numberResetting && !HasNoNumberYet)
                {
                    UpdateValue(dbl);
                }
                else
                {
                    numberResetting = false;
                }

            }

            lastGoodText = Text;

            base.OnTextChanged(e);
        }


        /// <summary>
        /// If the user changes the value of the number by clicking something else, set this control to show the last good number.
        /// </summary>
        /// <param name="e">Details about the focus lost event.  Unused.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            // On losing focus the text is redrawn from the stored value, which drops partial input
            // such as "-" or "." and reformats it.
            if (this.NumericValue != null)
            {
                Text = NumericValue.value.ToString();
            }
        }

        #endregion
    }
}
