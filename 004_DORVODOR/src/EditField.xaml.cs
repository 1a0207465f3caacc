/*
 * Provides a modal editor for one field mapping, seeded from an EditFieldDlgParams. The stored
 * name is split into a context, chosen in a combo box, and a name part, which is typed in a text
 * box or picked from a variable list depending on the context's flags. The value is edited
 * directly or through the EditRule dialog, which receives the current caret position. OK runs a
 * chain of checks and reports only the first failure, then writes the combined name and value back
 * into the same FieldConfiguration instance and exposes it as Result. The private tempNameValue
 * carries the name part across context switches, so it is not lost when a context hides or clears
 * the name controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SW.Common.Configs.Sections;
using SW.Common.Helpers;
using SW.Common.Helpers.Validate;
using SW.Common.Interfaces;
using System.Linq;
using SW.Common.Logger;

namespace DORVODOR
{
    /// <summary>
    /// Bundles the inputs of the field editor; Field is required, and the two validation callbacks
    /// are optional and skipped when null.
    /// </summary>
    public class EditFieldDlgParams
    {
        public EditFieldDlgParams()
        {
        }
        public FieldConfiguration Field { get; set; }
        public IList<DorvodorContextConfiguration> ValueContexts { get; set; }
        public IList<DorvodorFieldContextConfiguration> NameContexts { get; set; }
        public List<string> VaultVarsList { get; set; }
        public List<string> VaultSerGensList { get; set; }
        /// <summary>
        /// Receives the combined context-plus-name string; returning false shows the
        /// field-name-same message and blocks OK.
        /// </summary>
        public Func<string, bool> ValidateFieldNameFunc { get; set; }
        /// <summary>
        /// Receives the context Name and the typed name part; called only when the free-text name
        /// box is the active name control.
        /// </summary>
        public Func<string, string, bool> ValidateFieldValueFunc { get; set; }
    }

    /// <summary>
    /// Interaction logic for EditField.xaml
    /// </summary>
    public partial class EditField : Window
    {
        private EditFieldDlgParams dlgParams;
        public FieldConfiguration Result { get; private set; }
        /// <summary>
        /// Name part held outside the controls, so switching to a context without a name and back
        /// restores what was entered.
        /// </summary>
        private string tempNameValue = string.Empty;
        private ILog _logger = LogManager.GetLogger("EditField");

        public EditField(EditFieldDlgParams editFieldDlgParams)
        {
            _logger.Debug("Edit Field dialog is called");
            // Checked before the window is built, because every later step reads or writes this
            // field.
            if (editFieldDlgParams.Field == null)
            {
                throw new ArgumentException("Field");
            }
            InitializeComponent();
            dlgParams = editFieldDlgParams;
            // Item1 is matched against the name contexts by Name; Item2 is the name part shown in
            // whichever name control the selected context calls for.
            var nameTuple = ValidateHelper.ParseFieldName(editFieldDlgParams.Field.Name);
            cmbEdfName.ItemsSource = editFieldDlgParams.NameContexts;
            // Null when NameContexts is null or no context has a matching Name, which makes OK
            // report an empty name until a context is chosen.
            cmbEdfName.SelectedValue = editFieldDlgParams.NameContexts?.FirstOrDefault(e => e.Name == nameTuple.Item1);
            cmbVariableName.ItemsSource = editFieldDlgParams.VaultVarsList;
            tempNameValue = nameTuple.Item2;

            txtEdfValue.Text = editFieldDlgParams.Field.Value;
            // Starts the selection-change counter at zero; the handler ignores changes while Tag
            // is still null, so setting the text above is not counted.
            txtEdfValue.Tag = 0;

            // The label texts swap with the mapping direction, so the target label always names
            // the side being written to and the source label names the other side.
            if (editFieldDlgParams.Field.MappingDirection == FieldMappingDirection.ToPDM)
            {
                lblTarget.Content = string.Format("{0} {1}", $"SOLIDWORKS PDM {editFieldDlgParams.Field.GetTargetContext()}", "variable");
                lblSource.Content = string.Format("{0}", "SOLIDWORKS Electrical variable");
            }
            else
            {
                lblTarget.Content = string.Format("{0} {1}", $"SOLIDWORKS Electrical  {editFieldDlgParams.Field.GetTargetContext()}", "variable");
                lblSource.Content = string.Format("{0}", "SOLIDWORKS PDM variable");
            }
           
            // Runs the selection handler explicitly now that tempNameValue holds the parsed name
            // part, so the right name control is shown and filled; the handler does not read its
            // event argument.
            cmbEdfName_SelectionChanged(cmbEdfName, null);
        }

        /// <summary>
        /// Validates in order: context chosen, name present when a name control is active, name
        /// accepted by ValidateFieldNameFunc, then value accepted by ValidateFieldValueFunc. Every
        /// check after the first runs only while validateResult is still true, so a click shows at
        /// most one message.
        /// </summary>
        private void btnEdfOK_Click(object sender, RoutedEventArgs e)
        {
            var validateResult = true;
            var validateContext = cmbEdfName.SelectedValue as DorvodorFieldContextConfiguration;
            // A context whose ToString is empty also counts as not chosen, since that text is what
            // GetFieldName combines with the name part.
            if (validateContext == null || string.IsNullOrEmpty(validateContext?.ToString()))
            {
                System.Windows.MessageBox.Show(ResourceHelper.GetResourceString("edfFieldNameEmptyMessage"), ResourceHelper.GetResourceString("edfFieldNameEmptyCaption"));
                cmbEdfName.Focus();
                validateResult = false;
            }

            // Reads the name from whichever control the selection handler made visible.
            var validateFieldName = cmbVariableName.IsVisible ? cmbVariableName.Text : txtEdfName.Text;
            var isNameRequired = false;
            Control validationControl;
            if (cmbVariableName.IsVisible)
            {
                validationControl = cmbVariableName;
            }
            else
            {
                validationControl = txtEdfName;
            }
            // A name is required only when the active name control is both enabled and visible;
            // contexts without a name disable it, so an empty name passes.
            isNameRequired =
                (txtEdfName.IsEnabled && txtEdfName.IsVisible)
                || (cmbVariableName.IsVisible && cmbVariableName.IsEnabled);
            if (validateResult && isNameRequired && string.IsNullOrWhiteSpace(validateFieldName))
            {
                System.Windows.MessageBox.Show(ResourceHelper.GetResourceString("edfFieldNameEmptyMessage"), ResourceHelper.GetResourceString("edfFieldNameEmptyCaption"));
                validationControl.Focus();
                validateResult = false;
            }
            // Built even after a failed check; the null-conditional keeps a missing context from
            // throwing here.
            var eFieldName = ValidateHelper.GetFieldName(validateContext?.ToString(), validateFieldName);
           
            if (validateResult && dlgParams.ValidateFieldNameFunc != null && !dlgParams.ValidateFieldNameFunc(eFieldName))
            {
                System.Windows.MessageBox.Show(ResourceHelper.GetResourceString("edfFieldNameSameMessage"), ResourceHelper.GetResourceString("edfFieldNameSameCaption"));
                validationControl.Focus();
                validateResult = false;
            }
            // Applies only to the free-text name box, not the variable combo; the error text is
            // the context's ValidateErrorId resource formatted with its ValidateRegex.
            if (validateResult && txtEdfName.IsEnabled && txtEdfName.IsVisible && dlgParams.ValidateFieldValueFunc != null && !dlgParams.ValidateFieldValueFunc(validateContext.Name, txtEdfName.Text)
                )
            {
                System.Windows.MessageBox.Show(ResourceHelper.GetResourceString(validateContext.ValidateErrorId, validateContext.ValidateRegex), ResourceHelper.GetResourceString("edfFieldNameSameCaption"));
                validationControl.Focus();
                validateResult = false;
            }
            if (validateResult)
            {
                // Writes into the caller's FieldConfiguration instance, so the caller sees the
                // change through its own reference; Result points at that same object.
                dlgParams.Field.Name = eFieldName;
                dlgParams.Field.Value = txtEdfValue.Text;
                Result = dlgParams.Field;
                DialogResult = true;
                Close();
            }
        }

        private void btnEdfCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Does nothing when no value contexts were supplied. Otherwise EditRule gets the current
        /// text and caret, and while the counter in Tag is below 1, ModifyCursorPosition asks it to
        /// place the caret just after the first '{' instead. The text is replaced only when
        /// EditRule closes with true.
        /// </summary>
        private void btnEdfValueEdit_Click(object sender, RoutedEventArgs e)
        {
            if (dlgParams.ValueContexts != null)
            {
                var ruleParams = new EditRuleDlgParams
                {
                    Contexts = dlgParams.ValueContexts,
                    SourceText = txtEdfValue.Text,
                    SourcePosition = txtEdfValue.CaretIndex,
                    VaultVarsList = dlgParams.VaultVarsList,
                    VaultSerGensList = dlgParams.VaultSerGensList,
                    ModifyCursorPosition = (int)txtEdfValue.Tag < 1
                };
                var dlg = new EditRule(ruleParams) { Owner = this };
                if (dlg.ShowDialog() ?? false)
                {
                    txtEdfValue.Text = dlg.Result;
                }
            }
        }

        /// <summary>
        /// Counts selection changes in the text box's Tag; the type check skips counting until the
        /// constructor has stored an int there.
        /// </summary>
        private void txtEdfValue_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var ctl = sender as TextBox;
            if (ctl != null && ctl.Tag != null && ctl.Tag.GetType() == typeof(int))
            {
                ctl.Tag = (int)ctl.Tag + 1;
            }
        }

        /// <summary>
        /// Shows and fills the name control the selected context calls for. For a context whose
        /// Value flag is set, PDMVariable picks the variable combo, otherwise the text box; the
        /// saved name part is restored, and the control gets focus when that part is empty.
        /// Otherwise the name controls are disabled and cleared, but any non-blank text is saved in
        /// tempNameValue first. E.g. typing ABC, switching to a context without Value and then back
        /// shows ABC again.
        /// </summary>
        private void cmbEdfName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var validateContext = cmbEdfName.SelectedValue as DorvodorFieldContextConfiguration;
            if (validateContext != null && validateContext.Value)
            {
                if (validateContext.PDMVariable)
                {
                    cmbVariableName.IsEnabled = true;
                    cmbVariableName.Visibility = System.Windows.Visibility.Visible;
                    txtEdfName.IsEnabled = false;
                    txtEdfName.Visibility = System.Windows.Visibility.Hidden;
                    cmbVariableName.Text = tempNameValue;
                    if (string.IsNullOrEmpty(tempNameValue))
                    {
                        cmbVariableName.Focus();
                    }
                }
                else
                {
                    cmbVariableName.IsEnabled = false;
                    cmbVariableName.Visibility = System.Windows.Visibility.Hidden;
                    txtEdfName.IsEnabled = true;
                    txtEdfName.Visibility = System.Windows.Visibility.Visible;
                    txtEdfName.Text = tempNameValue;
                    if (string.IsNullOrEmpty(tempNameValue))
                    {
                        txtEdfName.Focus();
                    }
                }
            }
            else
            {
                // Saves from both controls, the text box only if it was enabled; it is checked
                // second, so its text wins when both hold text. Visibility is left unchanged.
                if (validateContext != null && validateContext.PDMVariable)
                {
                    cmbVariableName.IsEnabled = false;
                    if (!string.IsNullOrWhiteSpace(cmbVariableName.Text))
                    {
                        tempNameValue = cmbVariableName.Text;
                    }
                    cmbVariableName.Text = string.Empty;
                    if (txtEdfName.IsEnabled && !string.IsNullOrWhiteSpace(txtEdfName.Text))
                    {
                        tempNameValue = txtEdfName.Text;
                    }
                    txtEdfName.IsEnabled = false;
                    txtEdfName.Text = string.Empty;
                }
                else
                {
                    txtEdfName.IsEnabled = false;
                    if (!string.IsNullOrWhiteSpace(txtEdfName.Text))
                    {
                        tempNameValue = txtEdfName.Text;
                    }
                    txtEdfName.Text = string.Empty;
                }

            }

        }

        /// <summary>
        /// Loads the localized resource strings into this window's resources once the window has
        /// loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _logger.Debug("Edit Field dialog is loaded. Loading Resources");
            ResourceHelper.LoadResources(this.Resources);
        }
    }
}
