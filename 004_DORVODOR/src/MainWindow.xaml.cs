/*
 * Edits the vault-stored settings of the DORVODOR connector in a WPF window: connection,
 * drawing-version and log options, a tree of folder and file models with their name rules, and
 * field-mapping rules per model. SWPDMConfigManager is bound to a provider for the current vault,
 * the four configuration sections are loaded into fields, and WindowHelper copies them to and from
 * the controls. Edits made in the tree and in the rule dialogs are written straight into the
 * section objects, and TrySaveConfig validates them and writes them back. Vault connections,
 * variable lists and serial number generator lists are cached per vault name. InitDorvodor must
 * run before Window_Loaded so that the config manager has a provider when the sections are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using EPDM.Interop.epdm;
using SW.Common;
using SW.Common.Configs;
using SW.Common.Configs.Elements;
using SW.Common.Configs.Providers;
using SW.Common.Configs.Sections;
using SW.Common.Helpers;
using SW.Common.Helpers.Validate;
using SW.Common.Interfaces;

namespace DORVODOR
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These section objects back the whole form. TryLoadConfig fills all four, and import
        /// replaces _swe and _epdm. TrySaveConfig writes back _swe, _epdm and _log but not
        /// _dorvodor, which here is only read for model definitions and contexts.
        /// </summary>
        private EpdmConfigurationSection _epdm;
        private SweConfigurationSection _swe;
        private DorvodorConfigurationSection _dorvodor;
        private LogConfigurationSection _log;
        /// <summary>
        /// Passed together with the sections to WindowHelper's form readers and writers.
        /// </summary>
        private ExternalConfigData _externalConfigData;
        private ILog _logger;
        /// <summary>
        /// Filled only by LoadVaultsList, so in hosted mode it stays null when it is handed to
        /// UserConfigManager.GetVault.
        /// </summary>
        private List<string> vaults;
        /// <summary>
        /// Cache read by GetCurrentVaultName. A blank value makes the next GetCurrentVaultName call
        /// ask UserConfigManager for a vault again.
        /// </summary>
        private string currentVaultName;

        public ILog Logger
        {
            // Creates the named logger on first use and returns the same instance afterwards. The
            // private setter discards its value.
            get
            {
                if (_logger == null)
                {
                    _logger = SW.Common.Logger.LogManager.GetLogger("DORVODOR");
                }
                return _logger;
            }
            private set
            {
            }
        }

        public BasicConfigProvider ConfigProvider
        {
            // Returns whichever provider SWPDMConfigManager currently holds, so it follows every
            // later Init call, such as a vault switch.
            get { return SWPDMConfigManager.GetConfigProvider(); }
        }

        private bool IsNonDllMode()
        {
            // The window runs standalone only when the entry executable is named "DORVODOR". Otherwise
            // it is hosted, and the host has to call InitDorvodor and set the vault.
            return Assembly.GetEntryAssembly()?.GetName()?.Name?.Equals("DORVODOR") ?? false;
        }

        /// <summary>
        /// One connection manager per vault name, created on first request in
        /// GetCurrentVaultConnection and reused for the life of the window.
        /// </summary>
        private Dictionary<string, epdmconnector.IEpdmConnectionManager> _vaultConnections = new Dictionary<string, epdmconnector.IEpdmConnectionManager>();
        /// <summary>
        /// Variable names per vault, filled once by ReadCurrentVaultVariables. The dialogs index
        /// this dictionary directly with the current vault name, so VaultChanged must have run for
        /// that vault first.
        /// </summary>
        private Dictionary<string, List<string>> _vaultVariables = new Dictionary<string, List<string>>();
        /// <summary>
        /// Cleared by the import handler before FillMissingVariablesToList. Any entries present
        /// afterwards are shown to the user and logged.
        /// </summary>
        public System.Collections.Generic.List<string> missingVariables = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Serial number generator names per vault, cached the same way as the variables and
        /// indexed directly by the rule dialogs.
        /// </summary>
        private Dictionary<string, List<string>> _vaultNumberGenerators = new Dictionary<string, List<string>>();

        public MainWindow()
        {
            // Resources are loaded before the controls are built. In standalone mode
            // initialization follows at once, with no outside call needed.
            ResourceHelper.LoadResources(Resources);
            InitializeComponent();
            if (IsNonDllMode())
            {
                InitDorvodor();
            }
        }

        /// <summary>
        /// Runs the startup steps in a fixed order. The vault list is loaded first in standalone
        /// mode so that GetCurrentVaultName can choose from it. The connection request then
        /// resolves the vault name, which also caches that vault's variables and generators through
        /// VaultChanged. Only after that can the config manager be bound to the vault's provider.
        /// The combo is set to the already-current name, so cmbVault_SelectionChanged returns early
        /// instead of reloading.
        /// </summary>
        public void InitDorvodor()
        {
            if (IsNonDllMode())
            {
                LoadVaultsList();
            }
            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(GetCurrentVaultConnection()), true);
            cmbVault.SelectedItem = currentVaultName;
            // Swallowing Paste keeps clipboard text out of the log depth box. Typed characters are
            // filtered separately by txtLogStoryDepth_PreviewTextInput.
            txtLogStoryDepth.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (sender, args) =>
            {
                args.Handled = true;
            }));
            SW.Common.Logger.LogManager.CleanupOldLogs(null);
            InitDrawingVersionsCombo();
            // Needs the connection from above. It reloads the resources in the vault's language
            // once the vault instance is available.
            SetCurrentLanguage();
            Logger.Info("Started DORVODOR Tool");
            Logger.Info("Connector version: 2025.SP02");
        }

        /// <summary>
        /// Builds one combo item per key of GlobalConst.DRAWING_VERSIONS. The caption comes from
        /// the resource "DWGVersion_" plus the key, or is the key itself when that lookup returns
        /// null. The key is kept in Tag, so code reading the selection gets the key and not the
        /// caption.
        /// </summary>
        private void InitDrawingVersionsCombo()
        {
            cmbDrawingVersion.Items.Clear();
            foreach (string version in GlobalConst.DRAWING_VERSIONS.Keys)
            {
                string caption = ResourceHelper.GetResourceString("DWGVersion_" + version);
                ComboBoxItem item = new ComboBoxItem();
                item.Content = caption ?? version;
                item.Tag = version;
                cmbDrawingVersion.Items.Add(item);
            }
        }

        /// <summary>
        /// Reads the four sections through the provider set by SWPDMConfigManager.Init. An
        /// exception returns false with its message. Success also requires all four sections to be
        /// non-null, and a null section returns false with an empty message.
        /// </summary>
        private bool TryLoadConfig(out string message)
        {
            message = string.Empty;
            try
            {
                Logger.Debug("Loading config");
                // The false argument is passed to all four section loaders alike.
                _epdm = SWPDMConfigManager.EpdmConfig(false);
                _swe = SWPDMConfigManager.SweConfig(false);
                _dorvodor = SWPDMConfigManager.DorvodorConfig(false);
                _log = SWPDMConfigManager.LogConfig(false);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                Logger.Error(message);
                return false;
            }
            return _epdm != null && _swe != null && _dorvodor != null && _log != null;
        }

        /// <summary>
        /// Returns null when no vault name can be resolved. Otherwise it creates the manager for
        /// that name once and then returns the cached one. Resolving the name may itself prompt the
        /// user, show an error or close the window (see GetCurrentVaultName).
        /// </summary>
        private epdmconnector.IEpdmConnectionManager GetCurrentVaultConnection()
        {
            string vaultName = GetCurrentVaultName();
            if (string.IsNullOrWhiteSpace(vaultName))
            {
                return null;
            }
            if (!_vaultConnections.ContainsKey(vaultName))
            {
                _vaultConnections[vaultName] = new epdmconnector.EpdmConnectionManager(vaultName, 0, new UserInteractionProvider(true));
            }
            return _vaultConnections[vaultName];
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string message;
            // A load failure shows the message and closes the window. The context menu below is
            // still assigned in that case.
            if (TryLoadConfig(out message))
            {
                SetValuesToForm();
            }
            else
            {
                MessageBox.Show(message, ResourceHelper.GetResourceString("LoadExceptionCaption"));
                Close();
            }
            // The menu comes from the tree's own resources under "FileContextMenu". The as cast
            // leaves it null if that resource is not a ContextMenu.
            treeFolderFile.ContextMenu = treeFolderFile.Resources["FileContextMenu"] as ContextMenu;
            Logger.Debug("DORVODOR loaded successfully");
        }

        private void LoadVaultsList()
        {
            // Vault names are enumerated through a connection manager created without a vault
            // name. The list feeds the combo and is also the candidate list for
            // UserConfigManager.GetVault.
            Logger.Debug("Loading vaults list");
            epdmconnector.EpdmConnectionManager connectionManager = new epdmconnector.EpdmConnectionManager(null, 0, null);
            vaults = connectionManager.GetVaultsList(false);
            cmbVault.ItemsSource = vaults;
            Logger.Debug("Vaults list: " + StringUtil.ListToString<string>(vaults, ","));
        }

        private void SetValuesToForm()
        {
            // General settings are set first, then the tree is built from the filtered models.
            // ShowTreeProperties is called with no folder, file or flags because nothing is
            // selected yet.
            Helpers.WindowHelper.SetValuesToForm(this, _epdm, _swe, _log, _externalConfigData);
            // Only models that have an DORVODOR definition are shown. Files also need DoExport set;
            // folders are shown whatever their flag.
            IEnumerable<DorvodorFolderConfiguration> dorvodorFolders = _dorvodor.Folders.Cast<DorvodorFolderConfiguration>();
            IEnumerable<DorvodorFileConfiguration> dorvodorFiles = _dorvodor.Files.Cast<DorvodorFileConfiguration>();
            IEnumerable<EpdmFolderConfiguration> folders = _epdm.Folders.Cast<EpdmFolderConfiguration>()
                .Where(folder => dorvodorFolders.Any(dorvodorFolder => dorvodorFolder.ModelId == folder.ModelId));
            IEnumerable<EpdmFileConfiguration> files = _epdm.Files.Cast<EpdmFileConfiguration>()
                .Where(file => dorvodorFiles.Any(dorvodorFile => dorvodorFile.ModelId == file.ModelId) && file.DoExport);
            Helpers.WindowHelper.SetValuesToTree(this, _dorvodor, folders, files);
            Helpers.WindowHelper.ShowTreeProperties(this, _dorvodor, null, null, null);
        }

        /// <summary>
        /// Uses the same model filter as SetValuesToForm, so the missing-variable check covers only
        /// objects that appear in the tree.
        /// </summary>
        private void FillMissingVariablesToList()
        {
            IEnumerable<DorvodorFolderConfiguration> dorvodorFolders = _dorvodor.Folders.Cast<DorvodorFolderConfiguration>();
            IEnumerable<DorvodorFileConfiguration> dorvodorFiles = _dorvodor.Files.Cast<DorvodorFileConfiguration>();
            IEnumerable<EpdmFolderConfiguration> folders = _epdm.Folders.Cast<EpdmFolderConfiguration>()
                .Where(folder => dorvodorFolders.Any(dorvodorFolder => dorvodorFolder.ModelId == folder.ModelId));
            IEnumerable<EpdmFileConfiguration> files = _epdm.Files.Cast<EpdmFileConfiguration>()
                .Where(file => dorvodorFiles.Any(dorvodorFile => dorvodorFile.ModelId == file.ModelId) && file.DoExport);
            Helpers.WindowHelper.FillMissingVariablesToList(this, folders, files);
        }

        /// <summary>
        /// Closes without calling TrySaveConfig, so nothing is written to the provider.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Cancel pressed");
            Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Apply pressed");
            string message;
            // The message box appears only for an exception during saving. Validation and
            // cyclic-reference refusals return false with an empty message because they have
            // already shown their own dialogs.
            if (!TrySaveConfig(out message) && !string.IsNullOrWhiteSpace(message))
            {
                MessageBox.Show(message, ResourceHelper.GetResourceString("SaveExceptionCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("OK pressed");
            string message;
            // The window closes only after a successful save. On success the message is empty, so
            // the second check only fires after an exception while saving, and the window stays
            // open.
            if (TrySaveConfig(out message))
            {
                Close();
            }
            if (!string.IsNullOrWhiteSpace(message))
            {
                MessageBox.Show(message, ResourceHelper.GetResourceString("SaveExceptionCaption"));
            }
        }

        /// <summary>
        /// Saves in steps: check mandatory name rules, copy form values into the sections, look for
        /// cyclic references, then write. The name rules are checked before GetValuesFromForm
        /// because they already live in the section objects, written there by txtFle_LostFocus and
        /// the rule dialogs. Returns true only when both writes complete.
        /// </summary>
        private bool TrySaveConfig(out string message)
        {
            Logger.Debug("Trying to save configuration data");
            message = string.Empty;
            bool saved = false;
            // Only one save runs at a time through this window's monitor.
            lock (this)
            {
                string validationMessage;
                if (!IsMandatoryFieldsValid(out validationMessage))
                {
                    Logger.Debug("Required fields are not set: " + validationMessage);
                    MessageBox.Show(validationMessage, ResourceHelper.GetResourceString("InvalidMandatoryFieldsCaption"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                try
                {
                    Logger.Debug("Reading entered values from the form");
                    Helpers.WindowHelper.GetValuesFromForm(this, _epdm, _swe, _log, _externalConfigData);
                    Logger.Debug("Searching for cyclic references");
                    List<FieldError> cyclicReferences = ValidateHelper.FindCyclicReferences(_epdm, _dorvodor);
                    if (cyclicReferences.Count > 0)
                    {
                        Logger.Debug(string.Format("Found {0} cyclic references", cyclicReferences.Count));
                        // Answering Yes saves despite the cyclic references. No aborts with an
                        // empty message, so the caller shows nothing more.
                        if (MessageBox.Show(ResourceHelper.GetResourceString("CyclicReferencesWarning", new object[] { ValidateHelper.GetFieldErrorsInfo(cyclicReferences) }), ResourceHelper.GetResourceString("InvalidMandatoryFieldsFinishMessage"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        {
                            return false;
                        }
                    }
                    Logger.Debug("Saving configs");
                    // The SW and EPDM sections are written together with a null provider argument,
                    // whereas export passes a file provider. The log section is written separately
                    // afterwards. If that second write throws, the first has already happened.
                    SWPDMConfigManager.SaveSWPDMConfiguration(_swe, _epdm, null);
                    SWPDMConfigManager.SaveConfigurationSection(_log);
                    saved = true;
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    Logger.Error(ex.ToString());
                }
            }
            return saved;
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Help button pressed");
            try
            {
                // The help file is looked for in a "Help" folder next to the executing assembly.
                // Failures are only logged, and the user sees no message.
                string helpDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Help";
                System.Windows.Forms.Help.ShowHelp(null, Path.Combine(helpDir, "dorvodor_help.CHM"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        private void treeFolderFile_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView tree = sender as TreeView;
            Control selected = tree?.SelectedItem as Control;
            if (selected != null)
            {
                // A new selection restarts the edit counters kept in the name-rule text boxes' Tag
                // (see UpdateNameRuleEditField).
                ResetNameRuleEditFields();
                EpdmFolderConfiguration folder = selected.Tag as EpdmFolderConfiguration;
                EpdmFileConfiguration file = selected.Tag as EpdmFileConfiguration;
                // A folder tag gets folder flags. Anything else goes to GetShowPropertiesForFile,
                // which returns default flags for a null file.
                Helpers.ShowPropertiesFlags flags = folder != null ? GetShowPropertiesForFolder(folder) : GetShowPropertiesForFile(file);
                if (tree.ContextMenu != null)
                {
                    MenuItem removeItem = LogicalTreeHelper.FindLogicalNode(tree.ContextMenu, "RemoveFileModel") as MenuItem;
                    if (removeItem != null)
                    {
                        // Folders always get ShowDoExport false, so "RemoveFileModel" is enabled
                        // only for files whose definition allows export to be switched.
                        removeItem.IsEnabled = flags.ShowDoExport;
                    }
                }
                Helpers.WindowHelper.ShowTreeProperties(this, _dorvodor, folder, file, flags);
            }
        }

        private void ResetNameRuleEditFields()
        {
            // Counts SelectionChanged events since the last tree selection. ShowEditRuleDialog
            // passes ModifyCursorPosition as true while the count is below 2. For example: select
            // a node and the count is 0; one selection event makes it 1, still true; a second
            // makes it 2, so the flag turns false.
            txtFleNameRule.Tag = 0;
            txtFleSubFolder.Tag = 0;
        }

        private void UpdateNameRuleEditField(object sender)
        {
            // Only an int Tag is incremented. A null or other Tag is left as it is, so counting
            // starts only after ResetNameRuleEditFields has stored 0.
            TextBox textBox = sender as TextBox;
            if (textBox != null && textBox.Tag != null && textBox.Tag.GetType() == typeof(int))
            {
                textBox.Tag = (int)textBox.Tag + 1;
            }
        }

        /// <summary>
        /// Copies the display and enable options from the DORVODOR file definition with the same
        /// ModelId. A null file or a null lookup result gives default flags. The mapping directions
        /// are enabled only when the definition lists at least one allowed context element.
        /// </summary>
        private Helpers.ShowPropertiesFlags GetShowPropertiesForFile(EpdmFileConfiguration file)
        {
            Helpers.ShowPropertiesFlags flags = new Helpers.ShowPropertiesFlags();
            if (file != null)
            {
                DorvodorFileConfiguration dorvodorFile = _dorvodor.Files[file.ModelId];
                if (dorvodorFile != null)
                {
                    flags.ShowNameRule = dorvodorFile.NameRule;
                    flags.EnableNameRule = dorvodorFile.NameRuleEdit;
                    flags.ShowSubFolder = dorvodorFile.SubFolder;
                    flags.ShowExtension = dorvodorFile.Extension;
                    flags.EnableToSwPdm = dorvodorFile.ToSwPdm != null && dorvodorFile.ToSwPdm.ConfigElements.Any();
                    flags.EnableFromSwPdm = dorvodorFile.FromSwPdm != null && dorvodorFile.FromSwPdm.ConfigElements.Any();
                    flags.ShowDoExport = dorvodorFile.DoExportAllowed;
                    flags.ShowFileMask = dorvodorFile.FileMask;
                }
            }
            return flags;
        }

        /// <summary>
        /// Same mapping as for files, but from the folder definition. Folders never show the
        /// DoExport check box or the file mask.
        /// </summary>
        private Helpers.ShowPropertiesFlags GetShowPropertiesForFolder(EpdmFolderConfiguration folder)
        {
            Helpers.ShowPropertiesFlags flags = new Helpers.ShowPropertiesFlags();
            if (folder != null)
            {
                DorvodorFolderConfiguration dorvodorFolder = _dorvodor.Folders[folder.ModelId];
                if (dorvodorFolder != null)
                {
                    flags.ShowDefaultRootPath = dorvodorFolder.DefaultRootFolder;
                    flags.ShowNameRule = dorvodorFolder.NameRule;
                    flags.EnableNameRule = dorvodorFolder.NameRuleEdit;
                    flags.ShowFolderPath = dorvodorFolder.FolderPath;
                    flags.EnableToSwPdm = dorvodorFolder.ToSwPdm != null && dorvodorFolder.ToSwPdm.ConfigElements.Any();
                    flags.EnableFromSwPdm = dorvodorFolder.FromSwPdm != null && dorvodorFolder.FromSwPdm.ConfigElements.Any();
                    flags.ShowDoExport = false;
                    flags.ShowFileMask = false;
                }
            }
            return flags;
        }

        /// <summary>
        /// Writes the text of the box that lost focus into the selected tree object. A folder takes
        /// the name rule, folder path and default root. A file takes the name rule, subfolder,
        /// extension and file mask. A box that does not belong to the selected kind changes
        /// nothing.
        /// </summary>
        private void txtFle_LostFocus(object sender, RoutedEventArgs e)
        {
            Control selected = treeFolderFile.SelectedItem as Control;
            if (selected != null)
            {
                EpdmFolderConfiguration folder = selected.Tag as EpdmFolderConfiguration;
                EpdmFileConfiguration file = selected.Tag as EpdmFileConfiguration;
                if (folder != null)
                {
                    if (sender == txtFleNameRule)
                    {
                        folder.NameRule = txtFleNameRule.Text;
                    }
                    if (sender == txtFleFolderPath)
                    {
                        folder.FolderPath = txtFleFolderPath.Text;
                    }
                    if (sender == txtFleDefaultRootFolder)
                    {
                        folder.DefaultRootFolder = txtFleDefaultRootFolder.Text;
                    }
                }
                if (file != null)
                {
                    if (sender == txtFleNameRule)
                    {
                        file.NameRule = txtFleNameRule.Text;
                    }
                    if (sender == txtFleSubFolder)
                    {
                        file.SubFolder = txtFleSubFolder.Text;
                    }
                    if (sender == txtFileExtension)
                    {
                        file.Extension = txtFileExtension.Text;
                    }
                    if (sender == txtFileMask)
                    {
                        file.FileMask = txtFileMask.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the rule editor for a name rule or subfolder. A null object returns false without
        /// a dialog. Contexts are always taken for the ToSwPdm direction. On OK the text box
        /// receives the new rule, and the result is also returned because setting Text from code
        /// does not trigger the LostFocus write-back. The caller must store it in the object
        /// itself.
        /// </summary>
        private bool ShowEditRuleDialog(TextBox editField, EpdmObjectConfigurationBase objectConfig, out string dlgRes)
        {
            dlgRes = "";
            if (objectConfig == null)
            {
                return false;
            }
            IList<DorvodorFieldContextConfiguration> nameContexts;
            // The name contexts returned here are not passed to the rule dialog.
            IList<DorvodorContextConfiguration> contexts = GetAllowedContexts(objectConfig, true, out nameContexts);
            EditRule dialog = new EditRule(new EditRuleDlgParams
            {
                Contexts = contexts,
                SourceText = editField.Text,
                SourcePosition = editField.CaretIndex,
                VaultVarsList = _vaultVariables[GetCurrentVaultName()],
                VaultSerGensList = _vaultNumberGenerators[GetCurrentVaultName()],
                ModifyCursorPosition = (int)editField.Tag < 2
            });
            dialog.Owner = this;
            bool? result = dialog.ShowDialog();
            if (result.GetValueOrDefault())
            {
                dlgRes = dialog.Result;
                editField.Text = dialog.Result;
            }
            return result.GetValueOrDefault();
        }

        private void btnFleNameRuleEdit_Click(object sender, RoutedEventArgs e)
        {
            EpdmObjectConfigurationBase selected = GetSelectedFileOrFolder();
            string rule = null;
            // The object is not null here, because ShowEditRuleDialog returns false for a null
            // object.
            if (ShowEditRuleDialog(txtFleNameRule, selected, out rule))
            {
                selected.NameRule = rule;
            }
        }

        private EpdmObjectConfigurationBase GetSelectedFileOrFolder()
        {
            // Casting to the shared base type covers both folder and file nodes. Returns null when
            // nothing is selected or the tag is of another type.
            Control selected = treeFolderFile.SelectedItem as Control;
            EpdmObjectConfigurationBase objectConfig = null;
            if (selected != null)
            {
                objectConfig = selected.Tag as EpdmObjectConfigurationBase;
            }
            return objectConfig;
        }

        private void btnFleSubFolderEdit_Click(object sender, RoutedEventArgs e)
        {
            EpdmObjectConfigurationBase selected = GetSelectedFileOrFolder();
            string rule = null;
            // Only a file stores the subfolder rule. For a folder, the result stays in the text
            // box alone.
            if (ShowEditRuleDialog(txtFleSubFolder, selected, out rule))
            {
                EpdmFileConfiguration file = selected as EpdmFileConfiguration;
                if (file != null)
                {
                    file.SubFolder = rule;
                }
            }
        }

        /// <summary>
        /// Entry point for a host to choose the vault. The name is set before VaultChanged so that
        /// the per-vault caches are filled under it. This does not rebind SWPDMConfigManager, which
        /// cmbVault_SelectionChanged does after calling it. A failure while reading the lists shows
        /// an error and closes the window.
        /// </summary>
        public void SetVaultName(string vaultName)
        {
            Logger.Debug("Setting vault name to " + vaultName);
            currentVaultName = vaultName;
            try
            {
                VaultChanged();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
                MessageBox.Show(this, ex.Message, ResourceHelper.GetResourceString("LoadVaultsListIssue"), MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        public bool IsCurrentValutLoggedIn()
        {
            // Getting the connection can resolve the vault name and create the manager as a side
            // effect. Returns true only if a manager exists and reports Connected.
            epdmconnector.IEpdmConnectionManager connection = GetCurrentVaultConnection();
            return connection != null && connection.Connected;
        }

        /// <summary>
        /// Maps the vault's EdmLanguage to a two-letter culture code for ResourceHelper. Languages
        /// without a case leave the previous code in place. Resources are reloaded whenever a vault
        /// instance is available, even if the code did not change.
        /// </summary>
        private void SetCurrentLanguage()
        {
            epdmconnector.IEpdmConnectionManager connection = GetCurrentVaultConnection();
            if (connection != null)
            {
                IEdmVault5 vault = connection.GetPDMVaultInstance();
                if (vault != null)
                {
                    switch (vault.Language)
                    {
                        case EdmLanguage.EdmLang_English:
                            ResourceHelper.currLanguage = "en";
                            break;
                        case EdmLanguage.EdmLang_Chinese:
                            ResourceHelper.currLanguage = "zh";
                            break;
                        case EdmLanguage.EdmLang_Czech:
                            ResourceHelper.currLanguage = "cs";
                            break;
                        case EdmLanguage.EdmLang_French:
                            ResourceHelper.currLanguage = "fr";
                            break;
                        case EdmLanguage.EdmLang_Italian:
                            ResourceHelper.currLanguage = "it";
                            break;
                        case EdmLanguage.EdmLang_Japanese:
                            ResourceHelper.currLanguage = "ja";
                            break;
                        case EdmLanguage.EdmLang_Polish:
                            ResourceHelper.currLanguage = "pl";
                            break;
                        case EdmLanguage.EdmLang_Korean:
                            ResourceHelper.currLanguage = "ko";
                            break;
                        case EdmLanguage.EdmLang_Russian:
                            ResourceHelper.currLanguage = "ru";
                            break;
                        case EdmLanguage.EdmLang_Spanish:
                            ResourceHelper.currLanguage = "es";
                            break;
                        case EdmLanguage.EdmLang_Portuguese:
                            ResourceHelper.currLanguage = "pt";
                            break;
                        case EdmLanguage.EdmLang_Turkish:
                            ResourceHelper.currLanguage = "tr";
                            break;
                    }
                    ResourceHelper.LoadResources(Resources);
                }
            }
        }

        /// <summary>
        /// Returns the cached name when it is not blank. Otherwise it asks UserConfigManager for a
        /// vault from the known list and then loads that vault's lists. VaultChanged calls back
        /// into this method, but once a non-blank name is stored, that call returns at the first
        /// check. If GetVault throws, an error is shown, the window closes and the empty string is
        /// returned.
        /// </summary>
        private string GetCurrentVaultName()
        {
            if (!string.IsNullOrWhiteSpace(currentVaultName))
            {
                return currentVaultName;
            }
            currentVaultName = string.Empty;
            try
            {
                currentVaultName = UserConfigManager.GetVault(true, vaults);
                VaultChanged();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
                MessageBox.Show(this, ex.Message, ResourceHelper.GetResourceString("LoadVaultsListIssue"), MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
            return currentVaultName;
        }

        private static Func<string, bool> ValidateFieldNameFunc(FieldConfiguration currentField, FieldsConfiguration dataSource)
        {
            // Accepts a name equal to the edited rule's own name, so keeping the name unchanged
            // passes. Any other name is accepted only if no field in the source has it. For
            // example, with fields A and B while editing A: "A" passes, "B" fails, "C" passes.
            return name => currentField.Name == name || !dataSource.Cast<FieldConfiguration>().Any(field => field.Name == name);
        }

        /// <summary>
        /// Looks up the single name context with this field name. Zero matches, several matches or
        /// a null list make Single throw, and those cases count as valid. An empty or blank
        /// ValidateRegex also counts as valid. Otherwise Regex.Match must succeed somewhere in the
        /// value, since the pattern is not anchored here.
        /// </summary>
        private bool IsFieldValueValid(string fieldName, string fieldValue, IList<DorvodorFieldContextConfiguration> fieldsConfiguration)
        {
            DorvodorFieldContextConfiguration fieldConfig = null;
            try
            {
                fieldConfig = fieldsConfiguration.Single(fldName => fldName.Name == fieldName);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
                return true;
            }
            if (fieldConfig == null)
            {
                return false;
            }
            string validateRegex = fieldConfig.ValidateRegex;
            bool isValid = true;
            if (!string.IsNullOrEmpty(validateRegex.Trim()))
            {
                isValid = Regex.Match(fieldValue, validateRegex).Success;
            }
            return isValid;
        }

        /// <summary>
        /// Replaces a rule in the configuration list and in the grid's renderer. The grid is used
        /// through dynamic, so only its UnselectAll and ItemsSource members are needed. The old
        /// name is removed before the new field is added, which handles renaming: editing rule "A"
        /// into "B" removes A and then adds B. With removeOnly set, newField is never touched and
        /// may be null.
        /// </summary>
        private static void UpdateFieldCollection(string fieldNameToRemove, object selectedGrid, FieldsConfiguration rulesList, FieldConfiguration newField, bool removeOnly = false)
        {
            ((dynamic)selectedGrid).UnselectAll();
            Helpers.FieldsMappingRenderer renderer = ((dynamic)selectedGrid).ItemsSource as Helpers.FieldsMappingRenderer;
            rulesList.RemoveElement(fieldNameToRemove);
            // The renderer receives a placeholder that carries only the name to remove.
            renderer.Remove(new FieldConfiguration { Name = fieldNameToRemove });
            if (removeOnly)
            {
                return;
            }
            rulesList.AddElement(newField.Name, newField);
            renderer.Add(newField);
        }

        /// <summary>
        /// Finds the DORVODOR definition with the object's ModelId and takes its ToSwPdm or
        /// FromSwPdm list. It keeps the contexts whose ModelId appears by name in that list. When
        /// the list names a TargetContext, nameContexts becomes that context's fields that are not
        /// read-only; otherwise it stays null. If nothing is allowed, all contexts are returned.
        /// For example, allowed {X} with contexts X and Y gives [X], while allowed {Z} gives X and
        /// Y.
        /// </summary>
        private IList<DorvodorContextConfiguration> GetAllowedContexts(EpdmObjectConfigurationBase epdmObjectConfig, bool isToSwPdm, out IList<DorvodorFieldContextConfiguration> nameContexts)
        {
            DorvodorContextsConfiguration contexts = _dorvodor.Contexts;
            IList<DorvodorContextConfiguration> allowedContexts = new List<DorvodorContextConfiguration>();
            DorvodorAllowedContextsConfiguration allowedConfig = null;
            nameContexts = null;
            string targetNameContext = string.Empty;
            DorvodorObjectConfigurationBase dorvodorObject = _dorvodor.FindObjectByModelId(epdmObjectConfig.ModelId);
            if (dorvodorObject != null)
            {
                allowedConfig = isToSwPdm ? dorvodorObject.ToSwPdm : dorvodorObject.FromSwPdm;
                targetNameContext = allowedConfig?.TargetContext;
            }
            if (allowedConfig != null)
            {
                foreach (DorvodorContextConfiguration context in contexts)
                {
                    if (allowedConfig.GetElementsList().Any(ctx => (ctx as DorvodorAllowedContextConfiguration).Name.Equals(context.ModelId)))
                    {
                        allowedContexts.Add(context);
                    }
                }
            }
            if (!string.IsNullOrEmpty(targetNameContext))
            {
                DorvodorContextConfiguration targetContext = contexts.GetElementsList().Cast<DorvodorContextConfiguration>().FirstOrDefault(elem => elem.ModelId == targetNameContext);
                nameContexts = targetContext?.Fields.Cast<DorvodorFieldContextConfiguration>().Where(ctx => !ctx.ReadOnly).ToList();
            }
            if (allowedContexts.Count <= 0)
            {
                return contexts.Cast<DorvodorContextConfiguration>().ToList();
            }
            return allowedContexts;
        }

        /// <summary>
        /// Builds one line per validation result, naming the file or folder model by its UI name.
        /// Returns true only when the validator reports nothing.
        /// </summary>
        private bool IsMandatoryFieldsValid(out string message)
        {
            message = string.Empty;
            StringBuilder builder = new StringBuilder();
            bool hasErrors = false;
            IList<ValidateResult> results = ValidateHelper.ValidateMandatoryFieldsInFileStructure(_epdm, _dorvodor);
            if (results.Count > 0)
            {
                hasErrors = true;
                foreach (ValidateResult result in results)
                {
                    ValidateResultGeneric<EpdmFileConfiguration> fileResult = result as ValidateResultGeneric<EpdmFileConfiguration>;
                    ValidateResultGeneric<EpdmFolderConfiguration> folderResult = result as ValidateResultGeneric<EpdmFolderConfiguration>;
                    string modelId = fileResult == null ? folderResult?.Target?.ModelId : fileResult.Target?.ModelId;
                    builder.Append(ResourceHelper.GetResourceString("EmptyNameRuleMessage", new object[] { Helpers.WindowHelper.GetModelUIName(modelId, _dorvodor) }) + Environment.NewLine);
                }
            }
            if (hasErrors)
            {
                // Colons are stripped from the collected lines before the header is inserted, so
                // the header text keeps its own colons.
                builder.Replace(":", "");
                builder.Insert(0, ResourceHelper.GetResourceString("InvalidMandatoryFieldsStartMessage").ToString() + Environment.NewLine);
            }
            message = builder.ToString();
            return !hasErrors;
        }

        private void txtFleNameRule_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateNameRuleEditField(sender);
        }

        private void txtFleSubFolder_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateNameRuleEditField(sender);
        }

        private void txtLogStoryDepth_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character of the composed text is checked. A non-digit cancels the
            // input, and together with the blocked Paste the box receives only typed digits.
            if (!char.IsDigit(e.Text, e.Text.Length - 1))
            {
                e.Handled = true;
            }
        }

        private void btnLogDestinationDirectory_Click(object sender, RoutedEventArgs e)
        {
            // The callback writes the chosen path into the text box. The box's current text is
            // passed in as the last argument.
            Helpers.WindowHelper.ShowFolderDialog(ResourceHelper.GetResourceString("SelectLogDestinationDirectory").ToString(), path => txtLogDestinationDirectory.Text = path, txtLogDestinationDirectory.Text);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Logger.Debug("Closing DORVODOR");
        }

        /// <summary>
        /// Loads a vault's variable list at most once per window. A blank vault name or an existing
        /// entry skips the call to the vault.
        /// </summary>
        private void ReadCurrentVaultVariables()
        {
            string vaultName = GetCurrentVaultName();
            if (string.IsNullOrWhiteSpace(vaultName))
            {
                return;
            }
            if (_vaultVariables.ContainsKey(vaultName))
            {
                return;
            }
            Logger.Debug("Reading variables list for vault " + vaultName);
            _vaultVariables[vaultName] = GetCurrentVaultConnection().GetVaultVariablesList();
            Logger.Debug("Variables list has been loaded succesfully");
        }

        public List<string> GetVaultVariables()
        {
            // Indexing throws KeyNotFoundException if the current vault's variables have not been
            // read yet.
            return _vaultVariables[GetCurrentVaultName()];
        }

        /// <summary>
        /// Same once-per-vault caching as ReadCurrentVaultVariables, for serial number generators.
        /// </summary>
        private void ReadCurrentVaultSerGens()
        {
            string vaultName = GetCurrentVaultName();
            if (string.IsNullOrWhiteSpace(vaultName))
            {
                return;
            }
            if (_vaultNumberGenerators.ContainsKey(vaultName))
            {
                return;
            }
            Logger.Debug("Reading serial number generators list for vault " + vaultName);
            _vaultNumberGenerators[vaultName] = GetCurrentVaultConnection().GetVaultSerialsGeneratorsList();
            Logger.Debug("Serial number generators list has been loaded succesfully");
        }

        private void cmbVault_DropDownClosed(object sender, EventArgs e)
        {
        }

        private void tabControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the mapping rule editor for the selected object in the given direction, with that
        /// direction's contexts and the current vault's lists. The name is saved before the dialog
        /// because the dialog may rename the rule, and the old entry must be removed under its old
        /// name. On OK, the dialog's result replaces that entry in the ToSwPdm or FromSwPdm list
        /// and in the grid. Any exception is logged and shown.
        /// </summary>
        private void EditMappingRule(bool isToSwPdm, FieldConfiguration rule, bool editMode = true)
        {
            IList<DorvodorFieldContextConfiguration> nameContexts;
            Logger.Debug("Preparing edit mapping rule dialog");
            try
            {
                EpdmObjectConfigurationBase selected = GetSelectedFileOrFolder();
                IList<DorvodorContextConfiguration> valueContexts = GetAllowedContexts(selected, isToSwPdm, out nameContexts);
                Logger.Debug("Current vault is " + GetCurrentVaultName());
                List<string> vaultVariables = _vaultVariables[GetCurrentVaultName()];
                List<string> numberGenerators = _vaultNumberGenerators[GetCurrentVaultName()];
                string originalName = rule.Name;
                EditField dialog = new EditField(new EditFieldDlgParams
                {
                    Field = rule,
                    ValueContexts = valueContexts,
                    NameContexts = nameContexts,
                    VaultVarsList = vaultVariables,
                    VaultSerGensList = numberGenerators,
                    ValidateFieldNameFunc = ValidateFieldNameFunc(rule, selected.GetFields()),
                    ValidateFieldValueFunc = (fieldName, fieldValue) => IsFieldValueValid(fieldName, fieldValue, nameContexts)
                });
                dialog.Owner = this;
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    FieldsConfiguration rulesList = isToSwPdm ? selected.ToSwPdm : selected.FromSwPdm;
                    UpdateFieldCollection(originalName, MappingView, rulesList, dialog.Result, false);
                    RefreshMappingView();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                MessageBox.Show(this, ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A new rule with ToPDM direction goes into the ToSwPdm list, and FromPDM goes into
        /// FromSwPdm. The same pairing is used when existing rules are edited or deleted.
        /// </summary>
        private void AddNewRule(bool isToPdm)
        {
            EpdmObjectConfigurationBase selected = GetSelectedFileOrFolder();
            FieldConfiguration rule = new FieldConfiguration
            {
                MappingDirection = isToPdm ? FieldMappingDirection.ToPDM : FieldMappingDirection.FromPDM,
                ParentObjectConfig = selected
            };
            EditMappingRule(isToPdm, rule, false);
        }

        private void AddPDMRuleBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Add Rule btn pressed");
            AddNewRule(false);
        }

        private void AddSWERuleBtn_Click(object sender, RoutedEventArgs e)
        {
            AddNewRule(true);
        }

        private void EditRuleBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Edit Rule btn pressed");
            // The row's renderer is the button's data context. Without one the click does nothing.
            Helpers.FieldMappingRenderer renderer = (sender as Button).DataContext as Helpers.FieldMappingRenderer;
            if (renderer == null)
            {
                return;
            }
            FieldConfiguration rule = renderer.FieldMapping;
            // The direction decides which list the edited rule is written back to.
            EditMappingRule(rule.MappingDirection == FieldMappingDirection.ToPDM, rule, true);
        }

        private void DeleteRuleBtn_Click(object sender, RoutedEventArgs e)
        {
            Helpers.FieldMappingRenderer renderer = (sender as Button).DataContext as Helpers.FieldMappingRenderer;
            if (renderer == null)
            {
                return;
            }
            FieldConfiguration rule = renderer.FieldMapping;
            // The caption ends with the rule name. Only OK deletes the rule.
            if (MessageBox.Show(ResourceHelper.GetResourceString("edfDeleteMsg"), ResourceHelper.GetResourceString("edfDeleteCaption").ToString() + " " + rule.Name, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                FieldsConfiguration rulesList = rule.MappingDirection == FieldMappingDirection.FromPDM ? rule.ParentObjectConfig.FromSwPdm : rule.ParentObjectConfig.ToSwPdm;
                // removeOnly is set, so the null new field is never used.
                UpdateFieldCollection(rule.Name, MappingView, rulesList, null, true);
                RefreshMappingView();
            }
        }

        private void ChangeDirectionBtn_Click(object sender, RoutedEventArgs e)
        {
            Helpers.FieldMappingRenderer renderer = (sender as Button).DataContext as Helpers.FieldMappingRenderer;
            if (renderer == null)
            {
                return;
            }
            FieldConfiguration rule = renderer.FieldMapping;
            // Flips the direction between FromPDM and ToPDM. Moving the rule between lists is left
            // to its parent configuration, and the grid is updated by removing the row by name and
            // adding the same rule object again.
            FieldMappingDirection newDirection = rule.MappingDirection == FieldMappingDirection.FromPDM ? FieldMappingDirection.ToPDM : FieldMappingDirection.FromPDM;
            string ruleName = rule.Name;
            rule.ParentObjectConfig.ChangeRuleMappingDirection(rule, newDirection, _dorvodor);
            Helpers.FieldsMappingRenderer mappings = MappingView.ItemsSource as Helpers.FieldsMappingRenderer;
            mappings.Remove(new FieldConfiguration { Name = ruleName });
            mappings.Add(rule);
            RefreshMappingView();
        }

        private void RefreshMappingView()
        {
            // The rule objects may change in place, so the default view is refreshed to redraw the
            // rows.
            CollectionViewSource.GetDefaultView(MappingView.ItemsSource).Refresh();
        }

        private void btnBrowseForLibFolder_Click(object sender, RoutedEventArgs e)
        {
            // BrowseForFolder stores the choice relative to the vault root.
            BrowseForFolder(txtLibraryFolder, ResourceHelper.GetResourceString("SelectLibraryFolderPrompt"));
        }

        private void btnBrowseForLibraries_Click(object sender, RoutedEventArgs e)
        {
            // The libraries are the subfolders of the library folder in the vault. An empty
            // selection, shown as all libraries, selects them all.
            epdmconnector.IEpdmConnectionManager connection = GetCurrentVaultConnection();
            // The library folder is resolved under the vault root. If the vault instance or the
            // folder is unavailable, the list of libraries is empty.
            IEdmFolder5 libraryFolder = connection.GetPDMVaultInstance()?.GetFolderFromPath(Path.Combine(connection.RootFolderPath, txtLibraryFolder.Text));
            List<string> libraries = libraryFolder?.GetSubFolders().Select(folder => folder.Name).ToList() ?? new List<string>();
            string allLibraries = ResourceHelper.GetResourceString("allSweLibraries");
            // The all-libraries caption is matched ignoring case. Any other text is split on
            // commas and trimmed: " A, B,," becomes ["A", "B"].
            List<string> selected = txtSWELibs.Text.Equals(allLibraries, StringComparison.OrdinalIgnoreCase) ? new List<string>()
                : txtSWELibs.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(lib => lib.Trim()).ToList();
            SelectSWELibsForm dialog = new SelectSWELibsForm();
            dialog.Owner = this;
            dialog.SetLibraryList(libraries, selected);
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // An empty selection is stored as the all-libraries caption.
                txtSWELibs.Text = string.IsNullOrEmpty(dialog.SelectedLibs) ? allLibraries : dialog.SelectedLibs;
            }
        }

        private void VaultChanged()
        {
            // Variables are read before generators. Both reads are cached per vault, so switching
            // back to a vault already seen costs no vault calls.
            ReadCurrentVaultVariables();
            ReadCurrentVaultSerGens();
        }

        private void cmbVault_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing another vault binds the config manager to that vault and shows its settings.
            string vaultName = cmbVault.SelectedItem as string;
            // Skipping the current name keeps InitDorvodor's own SelectedItem assignment from
            // causing a second load.
            if (string.IsNullOrEmpty(vaultName) || vaultName == currentVaultName)
            {
                return;
            }
            // The vault name is set first so that the connection and caches exist for the new
            // vault before the config manager is bound to it.
            SetVaultName(vaultName);
            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(GetCurrentVaultConnection()), true);
            string message;
            if (TryLoadConfig(out message))
            {
                SetValuesToForm();
            }
            else
            {
                // A failed load only shows the message here. Unlike Window_Loaded, the window
                // stays open.
                MessageBox.Show(message, ResourceHelper.GetResourceString("LoadExceptionCaption"));
            }
        }

        private void btnRootFolderBrowse_Click(object sender, RoutedEventArgs e)
        {
            BrowseForFolder(txtFleDefaultRootFolder, ResourceHelper.GetResourceString("SelectRootFolderPrompt"));
            // Setting Text from code does not move focus, so the LostFocus handler is called
            // directly to store the chosen root in the selected folder.
            txtFle_LostFocus(txtFleDefaultRootFolder, e);
        }

        /// <summary>
        /// Opens the vault's folder picker starting from the box's text. Cancelling returns null
        /// and leaves the text unchanged. A path under the vault root is stored relative to it:
        /// root C:\Vault and local path C:\Vault\Lib\Parts give Lib\Parts. A path outside the root
        /// is kept whole.
        /// </summary>
        private void BrowseForFolder(TextBox textBox, string caption)
        {
            IEdmFolder5 folder = GetCurrentVaultConnection().SelectFolder(textBox.Text, caption);
            if (folder != null)
            {
                string rootPath = GetCurrentVaultConnection().RootFolderPath + "\\";
                string path = folder.LocalPath;
                if (path.StartsWith(rootPath))
                {
                    path = path.Replace(rootPath, "");
                }
                textBox.Text = path;
            }
        }

        private void MappingView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.Debug("Dbl click for edit rule pressed");
            // Double-clicking with no row selected does nothing.
            FieldConfiguration rule = (MappingView.SelectedItem as Helpers.FieldMappingRenderer)?.FieldMapping;
            if (rule == null)
            {
                return;
            }
            EditMappingRule(rule.MappingDirection == FieldMappingDirection.ToPDM, rule, true);
        }

        private void btnExportConfigs_Click(object sender, RoutedEventArgs e)
        {
            // The Apply handler runs before exporting, with its validation and dialogs.
            btnApply_Click(sender, e);
            Logger.Info("Exporting configuration from the vault");
            GetCurrentVaultConnection().GetOrCreateDictionary("SWE_SWEPDM_Connector_Settings", true);
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.Description = ResourceHelper.GetResourceString("ChooseExportFolderDescription");
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                Logger.Debug("User cancelled folder selection");
                return;
            }
            // The file provider points at the chosen folder. The SW and EPDM sections are written
            // there through it, while the log section is not exported.
            BasicConfigProvider provider = ConfigProviderFactory.GetFileConfigProvider(dialog.SelectedPath);
            try
            {
                Logger.Debug("Saving swe-swpdm.config");
                SWPDMConfigManager.SaveSWPDMConfiguration(_swe, _epdm, provider);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ResourceHelper.GetResourceString("Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Debug(ex.ToString());
                return;
            }
            MessageBox.Show(ResourceHelper.GetResourceString("SuccesfullExport"), ResourceHelper.GetResourceString("Title"), MessageBoxButton.OK, MessageBoxImage.Information);
            Logger.Info("Settings succsessfully exported");
        }

        /// <summary>
        /// Loads settings from a folder. A combined file is used when present; otherwise both
        /// separate files are required. Only the in-memory sections and the form are replaced. They
        /// reach the vault's provider when TrySaveConfig runs on Apply or OK.
        /// </summary>
        private void btnImportConfigs_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Importing configuration to the vault");
            GetCurrentVaultConnection().GetOrCreateDictionary("SWE_SWEPDM_Connector_Settings", false);
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = ResourceHelper.GetResourceString("ChooseImportFolderDescription");
            dialog.ShowNewFolderButton = false;
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                Logger.Debug("User cancelled folder selection");
                return;
            }
            string folderPath = dialog.SelectedPath;
            string sweConfigName = SWPDMConfigManager.GetConfigName("swe");
            string sweConfigPath = Path.Combine(folderPath, sweConfigName);
            string epdmConfigName = SWPDMConfigManager.GetConfigName("epdm");
            string epdmConfigPath = Path.Combine(folderPath, epdmConfigName);
            string combinedConfigName = SWPDMConfigManager.GetConfigName("swe-swpdm");
            string combinedConfigPath = Path.Combine(folderPath, combinedConfigName);
            bool configsFound = true;
            List<string> missingConfigs = new List<string>();
            bool useSeparateConfigs = false;
            if (!File.Exists(combinedConfigPath))
            {
                useSeparateConfigs = true;
                if (!File.Exists(sweConfigPath))
                {
                    configsFound = false;
                    missingConfigs.Add(sweConfigName);
                }
                if (!File.Exists(epdmConfigPath))
                {
                    configsFound = false;
                    missingConfigs.Add(epdmConfigName);
                }
            }
            if (!configsFound)
            {
                // Two missing entries means that the combined file and both separate files are all
                // absent, so all three names are listed. With only one separate file missing, only
                // that name is reported.
                if (missingConfigs.Count == 2)
                {
                    missingConfigs.Add(combinedConfigName);
                }
                string error = ResourceHelper.GetResourceString("NoConfigsError", new object[] { StringUtil.ListToString<string>(missingConfigs, ",") });
                Logger.Debug(error);
                MessageBox.Show(error, ResourceHelper.GetResourceString("Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            BasicConfigProvider provider = ConfigProviderFactory.GetFileConfigProvider(folderPath);
            if (!useSeparateConfigs)
            {
                // With the combined file, both sections are read from the same file, under the
                // section names "swe" and "epdm".
                sweConfigName = combinedConfigName;
                epdmConfigName = combinedConfigName;
            }
            try
            {
                Logger.Debug("Loading swe.config");
                try
                {
                    // Each section has its own parse error message. If the EPDM section fails,
                    // _swe has already been replaced in memory.
                    _swe = provider.LoadConfigSection(sweConfigName, "swe") as SweConfigurationSection;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ResourceHelper.GetResourceString("ConfigParsingError", new object[] { sweConfigName, ex.Message }), ResourceHelper.GetResourceString("Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Debug(ex.ToString());
                    return;
                }
                Logger.Debug("Loading epdm.config");
                try
                {
                    _epdm = provider.LoadConfigSection(epdmConfigName, "epdm") as EpdmConfigurationSection;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ResourceHelper.GetResourceString("ConfigParsingError", new object[] { epdmConfigName, ex.Message }), ResourceHelper.GetResourceString("Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Debug(ex.ToString());
                    return;
                }
                // The form is rebuilt from the imported sections. _dorvodor is not reloaded, so model
                // definitions stay the vault's.
                SetValuesToForm();
                missingVariables.Clear();
                FillMissingVariablesToList();
                if (missingVariables.Count > 0)
                {
                    ExpandableMessageBox.Show(string.Format(ResourceHelper.GetResourceString("MissingVariablesError"), currentVaultName), missingVariables);
                    _logger.Info("Missing Variables: {MissingVars}" + string.Join(", ", missingVariables));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ResourceHelper.GetResourceString("Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Debug(ex.ToString());
                return;
            }
            MessageBox.Show(ResourceHelper.GetResourceString("SuccesfullImport"), ResourceHelper.GetResourceString("Title"), MessageBoxButton.OK, MessageBoxImage.Information);
            Logger.Info("Settings succsessfully imported to the vault");
        }

        private void ProcessDoExportOption()
        {
            // Stores the check box state only for a selected file. A folder or an empty selection
            // is ignored, and a null IsChecked counts as unchecked.
            Control selected = treeFolderFile.SelectedItem as Control;
            if (selected != null)
            {
                EpdmFolderConfiguration folder = selected.Tag as EpdmFolderConfiguration;
                EpdmFileConfiguration file = selected.Tag as EpdmFileConfiguration;
                if (folder != null)
                {
                    return;
                }
                if (file != null)
                {
                    file.DoExport = chkFle_DoExport.IsChecked.GetValueOrDefault();
                }
            }
        }

        private void chkFle_DoExport_Checked(object sender, RoutedEventArgs e)
        {
            ProcessDoExportOption();
        }

        private void chkFle_DoExport_Unchecked(object sender, RoutedEventArgs e)
        {
            ProcessDoExportOption();
        }

        /// <summary>
        /// Offers every DORVODOR file model that is not currently exported. The two sets cannot
        /// overlap, because one requires a matching EPDM file and the other requires none.
        /// </summary>
        private void AddFileModel_Click(object sender, RoutedEventArgs e)
        {
            IEnumerable<DorvodorFileConfiguration> dorvodorFiles = _dorvodor.Files.Cast<DorvodorFileConfiguration>();
            IEnumerable<EpdmFileConfiguration> epdmFiles = _epdm.Files.Cast<EpdmFileConfiguration>();
            List<DorvodorFileConfiguration> availableModels = new List<DorvodorFileConfiguration>();
            // Offered models are DORVODOR models that either have a file config with export off, or no
            // file config yet.
            IEnumerable<DorvodorFileConfiguration> notExportedModels = dorvodorFiles.Where(dorvodorModel =>
                epdmFiles.Any(epdmModel => dorvodorModel.ModelId == epdmModel.ModelId && !epdmModel.DoExport));
            IEnumerable<DorvodorFileConfiguration> unconfiguredModels = dorvodorFiles.Where(dorvodorModel =>
                !epdmFiles.Any(epdmModel => dorvodorModel.ModelId == epdmModel.ModelId));
            availableModels.AddRange(notExportedModels);
            availableModels.AddRange(unconfiguredModels);
            ModelSelectionForm selectionForm = new ModelSelectionForm(availableModels.Select(dorvodorModel => dorvodorModel.ModelId), _dorvodor, "");
            string modelNameToAdd = null;
            // A blank result from the selection form means it was closed without a choice.
            selectionForm.ShowDialog();
            modelNameToAdd = selectionForm.DlgResult;
            if (string.IsNullOrWhiteSpace(modelNameToAdd))
            {
                return;
            }
            EpdmFileConfiguration fileConfig = epdmFiles.FirstOrDefault(epdmFile => epdmFile.ModelId.Equals(modelNameToAdd));
            // An existing configuration for the model is reused with export turned on. Otherwise a
            // new one is added to _epdm.Files, keyed by its ModelId. Either way the model then
            // passes the tree filter in SetValuesToForm.
            if (fileConfig != null)
            {
                fileConfig.DoExport = true;
            }
            else
            {
                fileConfig = new EpdmFileConfiguration();
                fileConfig.ModelId = modelNameToAdd;
                fileConfig.DoExport = true;
                _epdm.Files.AddElement(fileConfig.ModelId, fileConfig);
            }
            Helpers.WindowHelper.AddFileConfiguationToTree(this, _dorvodor, fileConfig);
        }

        /// <summary>
        /// Removing does not delete the file configuration. Turning DoExport off drops it from the
        /// tree filter and makes AddFileModel_Click offer it again.
        /// </summary>
        private void RemoveFileModel_Click(object sender, RoutedEventArgs e)
        {
            EpdmFileConfiguration selectedFile = (treeFolderFile.SelectedItem as Control)?.Tag as EpdmFileConfiguration;
            if (selectedFile != null)
            {
                // The configuration is looked up again in _epdm.Files by ModelId, and its tree
                // label is found by comparing the label's Tag with it.
                EpdmFileConfiguration fileConfig = _epdm.Files[selectedFile.ModelId];
                fileConfig.DoExport = false;
                object itemToRemove = null;
                foreach (object item in treeItemFiles.Items)
                {
                    if (item is Label && ((Label)item).Tag.Equals(fileConfig))
                    {
                        itemToRemove = item;
                        break;
                    }
                }
                // If no matching label is found, DoExport is still turned off and the tree keeps
                // its node until it is rebuilt.
                if (itemToRemove != null)
                {
                    treeItemFiles.Items.Remove(itemToRemove);
                }
            }
        }
    }
}
