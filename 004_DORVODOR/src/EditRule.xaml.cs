/*
 * Edits one brace-delimited rule token inside a larger text. The user picks a context, one of its
 * fields and, if the field takes a value, a value from a text box or one of two suggestion lists.
 * The constructor uses IsInsideBraces to find the brace segment holding the caret. If there is
 * one, TryParseValue splits it into context, field and value, SetContextFieldValue preselects
 * them, and OK later replaces that segment instead of inserting at the caret.
 * SetupPropertyValueFields alone decides which value control and grid rows are shown, and the
 * finished text is exposed as Result.
 */
using System;
using System.Linq;
using System.Windows;
using System;
using SW.Common.Helpers;
using System.Text.RegularExpressions;
using SW.Common;
using SW.Common.Configs.Sections;
using SW.Common.Interfaces;
using SW.Common.Logger;
using System.Windows.Controls;

namespace DORVODOR
{
	public partial class EditRule : Window
	{
		public string Result { get; private set; }

		public string ResultWithBraces { get; private set; }
		//Логгер
		private ILog _logger = LogManager.GetLogger("EditRule");

		private EditRuleDlgParams dlgParams;
		/// <summary>
		/// Set by the constructor when the caret lies inside braces; the range runs from the
		/// opening brace to just past the closing one.
		/// </summary>
		private bool _replace = false;
		private int _startReplace;
		private int _finishReplace;

		public EditRule(EditRuleDlgParams editRuleDlgParams)
		{
			_logger.Debug("Edit Rule dialog is called");
			if (editRuleDlgParams.Contexts == null) throw new ArgumentException("Contexts");

			InitializeComponent();

			rowEdrValue.Height = new GridLength(0);

			cmbEdrContentObject.ItemsSource = editRuleDlgParams.Contexts;
			cmbVariableName.ItemsSource = editRuleDlgParams.VaultVarsList;
			cmbSerGen.ItemsSource = editRuleDlgParams.VaultSerGensList;

			if (editRuleDlgParams.ModifyCursorPosition)
			{
				// Moves the caret to just after the first '{', where IsInsideBraces counts it as
				// inside; with no brace IndexOf gives -1, so the caret goes to 0. This changes the
				// caller's params object.
				editRuleDlgParams.SourcePosition = editRuleDlgParams.SourceText.IndexOf('{') + 1;
			}
			dlgParams = editRuleDlgParams;

			// Hides all value controls before any field is known.
			SetupPropertyValueFields("", null);

			int start;
			int finish;
			if (IsInsideBraces(editRuleDlgParams.SourceText, editRuleDlgParams.SourcePosition, out start, out finish))
			{
				_startReplace = start;
				_finishReplace = finish;
				_replace = true;

				string context;
				string field;
				string value;

				if (TryParseValue(editRuleDlgParams.SourceText.Substring(start, finish - start), out context, out field, out value))
				{
					SetContextFieldValue(context, field, value);
				}
			}
		}

		private void SetContextFieldValue(string context, string field, string value)
		{
			// Matches the parsed context against ModelId and then the field against Name; if
			// either is not found, the selection stays as it was.
			var foundContext = dlgParams.Contexts.Cast<DorvodorContextConfiguration>().FirstOrDefault(e => e.ModelId == context);
			if (foundContext != null)
			{
				cmbEdrContentObject.SelectedItem = foundContext;
				cmbEdrContentProperty.ItemsSource = foundContext.Fields;

				var foundField = foundContext.Fields.Cast<DorvodorFieldContextConfiguration>().FirstOrDefault(e => e.Name == field);
				if (foundField != null)
				{
					cmbEdrContentProperty.SelectedItem = foundField;
					// Runs after the field is selected, so the parsed value is what ends up in the
					// control even if the selection handlers reset it to empty.
					SetupPropertyValueFields(value, foundField);
				}
			}
		}

		/// <summary>
		/// Shows at most one value control: none unless the field takes a value, then the variable
		/// combo if PDMVariable, else the SerGen combo if SerGen, else the text box. The SerGen row
		/// is 30 high only for SerGen; the value row is shared by the variable combo and the text
		/// box.
		/// </summary>
		private void SetupPropertyValueFields(string value, DorvodorFieldContextConfiguration fieldToSelect)
		{
			bool showValue = false;
			bool showPdmVariable = false;
			bool showSerGen = false;

			if (fieldToSelect != null && fieldToSelect.Value)
			{
				if (fieldToSelect.PDMVariable)
				{
					showPdmVariable = true;
					cmbVariableName.Text = value;
				}
				else if (fieldToSelect.SerGen)
				{
					showSerGen = true;
					cmbSerGen.Text = value;
				}
				else
				{
					showValue = true;
					txtEdrPropertyValue.Text = value;
				}
			}

			txtEdrPropertyValue.Visibility = showValue ? Visibility.Visible : Visibility.Hidden;
			cmbSerGen.Visibility = showSerGen ? Visibility.Visible : Visibility.Hidden;
			cmbVariableName.Visibility = showPdmVariable ? Visibility.Visible : Visibility.Hidden;
			rowEdrSerGen.Height = showSerGen ? new GridLength(30) : new GridLength(0);
			rowEdrValue.Height = (showPdmVariable || showValue) ? new GridLength(30) : new GridLength(0);
		}

		/// <summary>
		/// Requires a context and a field, reads the value from the control matching the field's
		/// kind, and rejects an empty mandatory value or a non-empty value that fails
		/// ValidateRegex. It appends ':value' to the field name only when a value was given; e.g.
		/// field Name with value X gives Name:X, which FormatRule combines with the context
		/// ModelId.
		/// </summary>
		private void btnEdfOK_Click(object sender, RoutedEventArgs e)
		{
			string propertyValueAsString = "";
			Control resultValueField = cmbVariableName;

			var context = cmbEdrContentObject.SelectedValue as DorvodorContextConfiguration;
			var field = cmbEdrContentProperty.SelectedValue as DorvodorFieldContextConfiguration;

			if (context == null || field == null)
			{
				MessageBox.Show(ResourceHelper.GetResourceString("edrfPropertInvalidMessage"), ResourceHelper.GetResourceString("edrfPropertInvalidCaption"));
				return;
			}

			bool hasValue = field.Value;
			bool mandatoryValue = field.ValueMandatory;
			bool isPdmVariable = field.PDMVariable;
			bool isSerGen = field.SerGen;

			if (hasValue)
			{
				if (isPdmVariable)
				{
					resultValueField = cmbVariableName;
					propertyValueAsString = cmbVariableName.Text;
				}
				else if (isSerGen)
				{
					resultValueField = cmbSerGen;
					propertyValueAsString = cmbSerGen.Text;
				}
				else
				{
					resultValueField = txtEdrPropertyValue;
					propertyValueAsString = txtEdrPropertyValue.Text;
				}
			}

			if (hasValue && String.IsNullOrWhiteSpace(propertyValueAsString) && mandatoryValue)
			{
				MessageBox.Show(ResourceHelper.GetResourceString("edrfValueInvalidMessage"), ResourceHelper.GetResourceString("edrfPropertInvalidCaption"));
				resultValueField.Focus();
				return;
			}

			// Regex.Match succeeds on a match anywhere in the text unless the pattern anchors it.
			if (hasValue && !String.IsNullOrWhiteSpace(propertyValueAsString) && !Regex.Match(propertyValueAsString, field.ValidateRegex).Success)
			{
				MessageBox.Show(ResourceHelper.GetResourceString(field.ValidateErrorId, field.ValidateRegex), ResourceHelper.GetResourceString("edrfPropertInvalidCaption"));
				resultValueField.Focus();
				return;
			}

			string resultInnerVal = field.Name;
			if (hasValue && !String.IsNullOrWhiteSpace(propertyValueAsString))
			{
				resultInnerVal += ":" + propertyValueAsString;

			}
			string formattedResult = RuleEvaluator.FormatRule(resultInnerVal, context.ModelId);

			// Insert case: with SourceText ab and SourcePosition 1 the token goes between a and b.
			// Replace case: the whole old token, braces included, is swapped for the new one.
			if (!_replace)
			{
				Result =
					dlgParams.SourceText.Substring(0, dlgParams.SourcePosition) +
					formattedResult +
					dlgParams.SourceText.Substring(dlgParams.SourcePosition, dlgParams.SourceText.Length - dlgParams.SourcePosition);
			}
			else
			{
				Result =
					dlgParams.SourceText.Substring(0, _startReplace) +
					formattedResult +
					dlgParams.SourceText.Substring(_finishReplace, dlgParams.SourceText.Length - _finishReplace);
			}

			DialogResult = true;
			Close();
		}

		private void btnEdfCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void cmbEdrContentObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var selectedContext = cmbEdrContentObject.SelectedValue as DorvodorContextConfiguration;

			if (selectedContext != null)
			{
				// Clears the field selection before swapping its list, so no field from the
				// previous context stays selected.
				cmbEdrContentProperty.SelectedIndex = -1;
				cmbEdrContentProperty.ItemsSource = selectedContext.Fields;

				SetupPropertyValueFields("", null);
			}
		}

		private void cmbEdrContentProperty_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var field = cmbEdrContentProperty.SelectedValue as DorvodorFieldContextConfiguration;

			// Null when a context change clears the field selection, so the value fields just
			// reset stay as they are.
			if (field == null) return;

			SetupPropertyValueFields("", field);
		}

		/// <summary>
		/// Splitting on both braces puts every odd-indexed part between a '{' and a '}', and offset
		/// tracks where each part ends, counting its closing delimiter. E.g. a{X.f}b with caret 3:
		/// parts a, X.f, b; offset reaches 2 then 6, so part 1 holds the caret, start becomes 1 and
		/// finish 6, covering {X.f}. A caret on the '{' itself falls in part 0 and counts as
		/// outside.
		/// </summary>
		private static bool IsInsideBraces(string value, int caretPosition, out int start, out int finish)
		{
			string[] parts = value.Split(new[] { '{', '}' });
			int offset = 0;
			start = 0;
			finish = 0;
			bool insideBraces = false;
			for (int i = 0; i < parts.Length; i++)
			{
				start = offset;
				offset += parts[i].Length + 1;
				if (caretPosition < offset)
				{
					start--;
					finish = offset;
					insideBraces = (i % 2) == 1;
					break;
				}
			}
			return insideBraces;
		}

		/// <summary>
		/// Expects context.field or context.field:value once the braces are removed. Only the first
		/// '.' separates the context from the rest, and only the text between the first and second
		/// ':' becomes the value. Without a '.', split has one element, so reading split[1] throws,
		/// and the catch turns that into false.
		/// </summary>
		private bool TryParseValue(string source, out string context, out string field, out string value)
		{
			context = String.Empty;
			field = String.Empty;
			value = String.Empty;

			source = source.Replace("{", "").Replace("}", "");

			try
			{
				string[] split = source.Split(new[] { '.' }, 2);
				context = split[0];

				string[] fieldWithValue = split[1].Split(':');
				field = fieldWithValue[0];

				if (fieldWithValue.Length > 1)
				{
					value = fieldWithValue[1];
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			_logger.Debug("Edit Rule dialog is loaded. Loading Resources");
			ResourceHelper.LoadResources(Resources);
		}
	}
}
