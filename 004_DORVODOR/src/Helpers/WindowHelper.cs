/*
 * Copies settings between the main window's controls and the configuration sections in both
 * directions, and prepares what the property panel and field-mapping list display. SetValuesToForm
 * fills checkboxes, text boxes and combo selections from the epdm, swe and log sections, and
 * GetValuesFromForm writes them back, creating any missing library or BOM entries first.
 * SetValuesToTree builds folder and file nodes whose Tag holds their configuration, and
 * ShowTreeProperties fills the property panel and sizes its rows from ShowPropertiesFlags. Field
 * mappings reach the list through FieldsMappingRenderer, whose enumerator wraps each field in a
 * FieldMappingRenderer exposing direction-dependent PDM and SWE names. FillMissingVariablesToList
 * gathers PDM variable names the vault does not define.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using ListBox = System.Windows.Controls.ListBox;
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using WinForms = System.Windows.Forms;

namespace DORVODOR.Helpers
{
    /// <summary>
    /// Helper class to work with MainWindow
    /// </summary>
    public class FieldsMappingRenderer : IEnumerable
    {
        /// <summary>
        /// The collection is shared: Add and Remove change it directly, and each new enumeration
        /// reads whatever it holds at that moment.
        /// </summary>
        public FieldsConfiguration Mapping { get; set; }

        public FieldsMappingRenderer(FieldsConfiguration mapping)
        {
            Mapping = mapping;
        }

        public void Add(FieldConfiguration ruleToAdd)
        {
            // Entries are keyed by the rule's Name, so Remove finds a rule by its Name rather than
            // by reference, and two rules with the same Name address the same key.
            Mapping.AddElement(ruleToAdd.Name, ruleToAdd);
        }

        public void Remove(FieldConfiguration ruleToRemove)
        {
            Mapping.RemoveElement(ruleToRemove.Name);
        }

        public IEnumerator GetEnumerator()
        {
            // Each call builds a fresh enumerator that copies the current fields at once, so an
            // enumeration already under way does not see later Add or Remove calls.
            return new FieldsMappingEnum(this.Mapping);
        }
    }

    /// <summary>
    /// Helper class to work with MainWindow
    /// </summary>
    public class FieldsMappingEnum : IEnumerator<FieldMappingRenderer>
    {
        /// <summary>
        /// Filled once in the constructor, with one renderer per field in the order the
        /// configuration yields them.
        /// </summary>
        private List<FieldMappingRenderer> fieldsMapping = new List<FieldMappingRenderer>();

        /// <summary>
        /// A value of -1 means before the first item, so MoveNext must be called before Current;
        /// reading Current before that, or after MoveNext returns false, indexes outside the list
        /// and throws.
        /// </summary>
        private int currentPos = -1;

        public FieldsMappingEnum(FieldsConfiguration mapping)
        {
            foreach (FieldConfiguration f in mapping)
            {
                fieldsMapping.Add(new FieldMappingRenderer(f));
            }
        }

        public bool MoveNext()
        {
            // With two fields, successive calls return true (position 0), true (1), then false
            // (2); further calls keep increasing the position and keep returning false.
            currentPos++;
            return currentPos < fieldsMapping.Count; 
        }

        public void Reset()
        {
            // Only the position is rewound; the list is not rebuilt, so fields added to the
            // configuration since construction stay absent.
            currentPos = -1;
        }

        public FieldMappingRenderer Current
        {
            get
            {
                return fieldsMapping[currentPos];
            }
        }

        /// <summary>
        /// The non-generic path is the one used when code enumerates FieldsMappingRenderer as a
        /// plain IEnumerable, as AddVariablesToList does.
        /// </summary>
        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        /// <summary>
        /// The enumerator owns only a managed list, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {}
    }

    /// <summary>
    /// Helper class to work with MainWindow
    /// </summary>
    public class FieldMappingRenderer
    {
        /// <summary>
        /// Read once per renderer in the constructor; it supplies both the formatting context and
        /// the direction-change check.
        /// </summary>
        private DorvodorConfigurationSection _dorvodor;

        public FieldConfiguration FieldMapping { get; set; }

        public FieldMappingRenderer(FieldConfiguration fieldMapping)
        {
            FieldMapping = fieldMapping;
            _dorvodor = SWPDMConfigManager.DorvodorConfig(false);
        }

        /// <summary>
        /// Resolves a context from the parent object's model id, object type and this mapping's
        /// direction, then formats the rule text with it; only the Name side of a mapping goes
        /// through here.
        /// </summary>
        private string FormatWithContext(string value)
        {
            string context = ConfigurationHelper.GetTargetContext(
                FieldMapping.ParentObjectConfig.ModelId,
                FieldMapping.ParentObjectConfig.ObjectType,
                FieldMapping.MappingDirection,
                _dorvodor);

            return SW.Common.RuleEvaluator.FormatRule(value, context);
        }

        public bool CanChangeDirection
        {
            get
            {
                // Takes the opposite direction: ToPDM becomes FromPDM, and any other value becomes
                // ToPDM. The restriction list comes back through the out parameter and is
                // discarded, so only the yes or no answer is returned.
                var direction = FieldMapping.MappingDirection == FieldMappingDirection.ToPDM ? FieldMappingDirection.FromPDM : FieldMappingDirection.ToPDM;
                List<MappingRestriction> restrictions;
                return FieldMapping.ParentObjectConfig.CanChangeRuleMappingDirection(
                    FieldMapping,
                    direction,
                    _dorvodor,
                    out restrictions);
            }
        }

        public string PDMName
        {
            get
            {
                // For a ToPDM mapping the rule's Name is the PDM side and is formatted with
                // context; for any other direction the raw Value is shown. SWEName mirrors this,
                // so one side is always formatted Name and the other raw Value.
                return FieldMapping.MappingDirection == FieldMappingDirection.ToPDM
                    ? FormatWithContext(FieldMapping.Name)
                    : FieldMapping.Value;
            }
        }

        public string MappingDirectionImage
        {
            get
            {
                // Pack URIs into the resource assembly: a left arrow for ToPDM, a right arrow for
                // every other direction.
                return FieldMapping.MappingDirection == FieldMappingDirection.ToPDM
                    ? @"/swe_pdm_configUI;component/Resources/left_arrow.png"
                    : @"/swe_pdm_configUI;component/Resources/right_arrow.png";
            }
        }

        /// <summary>
        /// Used as the collection view's Filter: items that are not renderers are dropped as well
        /// as fields marked Hidden.
        /// </summary>
        public static bool FieldMappingFilter(object mapping)
        {
            FieldMappingRenderer render = mapping as FieldMappingRenderer;
            if (render == null)
            {
                return false;
            }
            return !render.FieldMapping.Hidden;
        }

        public string Name
        {
            get
            {
                return FieldMapping.Name;
            }
        }

        public string SWEName
        {
            get
            {
                // Formats Name only for FromPDM; for ToPDM this side shows the raw Value, the
                // reverse of PDMName.
                return FieldMapping.MappingDirection == FieldMappingDirection.FromPDM
                         ? FormatWithContext(FieldMapping.Name)
                         : FieldMapping.Value;
            }
        }

        public string Value
        {
            // Raw and unformatted, unlike the direction-dependent PDMName and SWEName.
            get { return FieldMapping.Value; }
        }

        public FieldMappingDirection MappingDirection
        {
            get { return FieldMapping.MappingDirection; }
        }
    }

    /// <summary>
    /// The Show flags decide whether a property row gets height, and the Enable flags decide
    /// whether name-rule controls are enabled and whether the add-rule buttons are visible.
    /// </summary>
    internal class ShowPropertiesFlags
    {
        public bool ShowNameRule;
        public bool EnableNameRule;
        public bool ShowDefaultRootPath;
        public bool ShowFolderPath;
        public bool ShowSubFolder;
        public bool ShowExtension;
        public bool EnableToSwPdm;
        public bool EnableFromSwPdm;
        public bool ShowDoExport;
        public bool ShowFileMask;

        public ShowPropertiesFlags()
        {
            // A new instance shows no optional row and hides both add buttons, but leaves the name
            // rule editable.
            ShowNameRule = ShowDefaultRootPath = ShowFolderPath = ShowSubFolder =
                EnableToSwPdm = EnableFromSwPdm = ShowDoExport = ShowExtension = ShowFileMask = false;
            EnableNameRule = true;
        }
    }

    /// <summary>
    /// Helper class to work with MainWindow
    /// </summary>
    internal static class WindowHelper
    {
        /// <summary>
        /// Height of a visible property row in device-independent pixels; hidden rows get zero.
        /// </summary>
        private const double GRID_HEIGHT = 30;
        /// <summary>
        /// The two BOM keys and the library folder key are used for lookups in the swe Boms and
        /// epdm Folders collections.
        /// </summary>
        private const string BOM_PARTS = "Parts";
        private const string BOM_CABLES = "Cables";
        private const string LIBRARY_FOLDER = "LibraryFolder";
        private static RegistryView _registryView = RegistryView.Default;

        public static void SetValueToRegistry(string path, string key, string value)
        {
            // The path must begin with a registry root name; the key is created if it does not
            // exist, and the value is stored as a string.
            Registry.SetValue(path, key, value);
        }

        /// <summary>
        /// Uses the object's UIName and falls back to the ModelId when no object matches or the
        /// name is blank. The result is then tried as a resource key, and if no resource string
        /// comes back the name itself is shown: an unknown model "M1" with no resource shows "M1".
        /// </summary>
        public static string GetModelUIName(string ModelId, DorvodorConfigurationSection dorvodorConfig)
        {
            string name = dorvodorConfig.FindObjectByModelId(ModelId)?.UIName;
            if (String.IsNullOrWhiteSpace(name))
            {
                name = ModelId;
            }
            return SW.Common.Helpers.ResourceHelper.GetResourceString(name) ?? name;
        }

        public static string GetValueFromRegistry(string path, string key, bool removeSlash = false)
        {
            // Null when the key or the value is missing; a value that is not a string makes the
            // cast throw.
            var result = (string)Registry.GetValue(path, key, null);
            if (result != null)
            {
                if (removeSlash)
                {
                    // Only one trailing backslash is removed: C:\Temp\ becomes C:\Temp, but with
                    // two trailing backslashes one remains.
                    if (result.EndsWith("\\"))
                    {
                        result = result.Substring(0, result.Length - 1);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only window, epdm and swe are checked here. The log section is read by the form loaders
        /// too; the external data argument is not.
        /// </summary>
        private static void CheckParametersAndThrow(MainWindow window, EpdmConfigurationSection epdm, SweConfigurationSection swe)
        {
            if (window == null)
            {
                throw new ArgumentException("window");
            }
            if (epdm == null)
            {
                throw new ArgumentException("epdm");
            }
            if (swe == null)
            {
                throw new ArgumentException("swe");
            }
        }

        internal static void SetValuesToForm(MainWindow window, EpdmConfigurationSection epdm, SweConfigurationSection swe, LogConfigurationSection log, ExternalConfigData externalConfigData)
        {
            CheckParametersAndThrow(window, epdm, swe);
            window.chkUseDefaultRoot.IsChecked = swe.General.UseDefaultRootFolder;
            window.chkRemoveProject.IsChecked = swe.General.RemoveProjectAfterCheckin;
            window.chkAllowBlankNames.IsChecked = swe.General.AllowBlankNames;
            window.cbkPdfPerBook.IsChecked = swe.Project.PDFExportPerBook;

            window.cbkPDFuseSWE.IsChecked = swe.Project.PDFUseSWESettings;

            // The two radio buttons are always set as a pair: DXF is checked exactly when DWG is
            // not.
            window.rbDWGFormat.IsChecked = swe.Project.DWGFormat;
            window.rbDXFFormat.IsChecked = !swe.Project.DWGFormat;

            // Each item is expected to be a ComboBoxItem whose Tag holds a version string; the
            // match is case-sensitive, and with no match the previous selection stays.
            foreach (var item in window.cmbDrawingVersion.Items)
            {
                if (((ComboBoxItem)item).Tag.ToString().Equals(swe.Project.DWGDXFVersion))
                {
                    // GetValuesFromForm reads SelectedValue back as a ComboBoxItem, so the two
                    // methods must keep using the item itself as the value.
                    window.cmbDrawingVersion.SelectedValue = item;
                    break;
                }
            }
            
            // The LibraryFolder entry is expected to exist in the epdm folders.
            window.txtLibraryFolder.Text = epdm.Folders[LIBRARY_FOLDER].FolderPath;
            var libs = swe.Library?.Libraries;
            // A blank library list is shown as the localized all-libraries text; GetValuesFromForm
            // turns that exact text, ignoring case, back into an empty string.
            window.txtSWELibs.Text = String.IsNullOrWhiteSpace(libs) ? SW.Common.Helpers.ResourceHelper.GetResourceString("allSweLibraries") : libs;

            // BOM text boxes are filled only for entries that exist; otherwise they keep their
            // current text. The cables entry has no quantity field.
            if (swe.Boms[BOM_PARTS] != null)
            {
                window.txtBomPartsBOMReport.Text = swe.Boms[BOM_PARTS].BomReport;
                window.txtBomPartsLocation.Text = swe.Boms[BOM_PARTS].Location;
                window.txtBomPartsQuantity.Text = swe.Boms[BOM_PARTS].Quantity;
                window.txtBomPartsTag.Text = swe.Boms[BOM_PARTS].Tag;
                window.txtBomPartsPartID.Text = swe.Boms[BOM_PARTS].PartID;
            }
            if (swe.Boms[BOM_CABLES] != null)
            {
                window.txtBomCablesBOMReport.Text = swe.Boms[BOM_CABLES].BomReport;
                window.txtBomCablesLocation.Text = swe.Boms[BOM_CABLES].Location;
                window.txtBomCablesTag.Text = swe.Boms[BOM_CABLES].Tag;
                window.txtBomCablesPartID.Text = swe.Boms[BOM_CABLES].PartID;
            }
            window.bomIncludeParts.IsChecked = swe.BomExport.IncludeParts;
            window.bomIncludeCables.IsChecked = swe.BomExport.IncludeCables;
            window.bomIncludeHarness.IsChecked = swe.BomExport.IncludeHarnesses;
            // Only these three kinds are recognised, with case-sensitive matching; any other value
            // checks no radio button here.
            if (swe.BomExport.BomKind.Equals("ByLocation"))
            {
                window.bomTypeByLocation.IsChecked = true;
            }
            else if (swe.BomExport.BomKind.Equals("Global"))
            {
                window.bomTypeGlobal.IsChecked = true;
            }
            else if (swe.BomExport.BomKind.Equals("ByComponentType"))
            {
                window.bomTypeByObjectType.IsChecked = true;
            }

            window.txtLogDestinationDirectory.Text = log.DestinationDirectory;
            // Shown as text; GetValuesFromForm parses it back and ignores text that is not an
            // integer.
            window.txtLogStoryDepth.Text = log.StoryDepth.ToString();
            // The logger reads the severity ignoring case. An unknown one leaves the selection unchanged.
            foreach (ComboBoxItem item in window.cmbLogSeverity.Items)
            {
                if (item.Content.ToString().Equals(log.Severity, StringComparison.OrdinalIgnoreCase))
                {
                    window.cmbLogSeverity.SelectedItem = item;
                    break;
                }
            }
        }

        internal static void SetFileValuesToForm(MainWindow window, DorvodorConfigurationSection dorvodorConfig, EpdmFileConfiguration file)
        {
            window.lblFleCaption.Content = GetModelUIName(file.ModelId, dorvodorConfig) + " " + SW.Common.Helpers.ResourceHelper.GetResourceString("fleFileProperties");
            window.txtFleNameRule.Text = file.NameRule;
            window.txtFleSubFolder.Text = file.SubFolder;
            // Folder-only fields are cleared so values from a previously shown folder do not
            // linger beside a file's properties.
            window.txtFleFolderPath.Text = String.Empty;
            window.txtFleDefaultRootFolder.Text = string.Empty;
            window.txtFileExtension.Text = file.Extension;
            window.chkFle_DoExport.IsChecked = file.DoExport;
            window.txtFileMask.Text = file.FileMask;
            // A fresh renderer is created on every call, and the default view belongs to that
            // source object, so the filter has to be attached again after each ItemsSource change.
            window.MappingView.ItemsSource = new FieldsMappingRenderer(file.GetFields());
            ICollectionView view = CollectionViewSource.GetDefaultView(window.MappingView.ItemsSource);
            view.Filter = new Predicate<object>(FieldMappingRenderer.FieldMappingFilter);
        }

        internal static void SetFolderValuesToForm(MainWindow window, DorvodorConfigurationSection dorvodorConfig, EpdmFolderConfiguration folder)
        {
            window.lblFleCaption.Content = GetModelUIName(folder.ModelId, dorvodorConfig) + " " + SW.Common.Helpers.ResourceHelper.GetResourceString("fleFolderProperties");
            window.txtFleNameRule.Text = folder.NameRule;
            // File-only fields such as subfolder, extension, export flag and file mask are not
            // touched here and keep their earlier text.
            window.txtFleFolderPath.Text = folder.FolderPath;
            window.txtFleDefaultRootFolder.Text = folder.DefaultRootFolder;
            window.MappingView.ItemsSource = new FieldsMappingRenderer(folder.GetFields());
            ICollectionView view = CollectionViewSource.GetDefaultView(window.MappingView.ItemsSource);
            view.Filter = new Predicate<object>(FieldMappingRenderer.FieldMappingFilter);
        }

        internal static void SetValuesToTree(MainWindow window, DorvodorConfigurationSection dorvodorConfig, IEnumerable<EpdmFolderConfiguration> folders, IEnumerable<EpdmFileConfiguration> files)
        {
            // Both branches are emptied before refilling, so repeated calls do not duplicate
            // nodes. Each node's Tag holds its configuration object.
            window.treeItemFolders.Items.Clear();
            foreach (EpdmFolderConfiguration folder in folders)
            {
                window.treeItemFolders.Items.Add(new Label
                {
                    Content = GetModelUIName(folder.ModelId, dorvodorConfig),
                    Tag = folder
                });
            }
            window.treeItemFiles.Items.Clear();
            foreach (EpdmFileConfiguration file in files)
            {
                AddFileConfiguationToTree(window, dorvodorConfig, file);
            }
        }

        public static void AddFileConfiguationToTree(MainWindow window, DorvodorConfigurationSection dorvodorConfig, EpdmFileConfiguration file)
        {
            // Appends without clearing, so it can add a single file node to an existing tree as
            // well as serve SetValuesToTree.
            window.treeItemFiles.Items.Add(new System.Windows.Controls.Label
            {
                Content = GetModelUIName(file.ModelId, dorvodorConfig),
                Tag = file
            });
        }

        internal static void ShowTreeProperties(MainWindow window,
            DorvodorConfigurationSection dorvodorConfig,
            EpdmFolderConfiguration folder = null,
            EpdmFileConfiguration file = null,
            ShowPropertiesFlags showPropertiesFlags = null)
        {
            // A folder takes precedence when both a folder and a file are passed. Flags may be
            // null only when neither is given, because otherwise SetVisibleRows reads them.
            if (folder != null)
            {
                SetFolderValuesToForm(window, dorvodorConfig, folder);
                SetVisibleRows(window, true, GRID_HEIGHT, showPropertiesFlags);
            }
            else if (file != null)
            {
                SetFileValuesToForm(window, dorvodorConfig, file);
                SetVisibleRows(window, true, GRID_HEIGHT, showPropertiesFlags);
            }
            else
            {
                window.lblFleCaption.Content = SW.Common.Helpers.ResourceHelper.GetResourceString("flePleaseSelect");
                SetVisibleRows(window, false, GRID_HEIGHT, showPropertiesFlags);
            }
            // With no flags, the tab and add-button updates are skipped and the buttons keep their
            // current visibility.
            if (showPropertiesFlags == null)
            {
                return;
            }
            SetEnableTabs(window, showPropertiesFlags);
            SetEnableAddButton(window, showPropertiesFlags);
        }

        public static void FillMissingVariablesToList(MainWindow window, IEnumerable<EpdmFolderConfiguration> folders, IEnumerable<EpdmFileConfiguration> files)
        {
            // Results collect in the window's missing-variable list, which is not cleared here, so
            // repeated calls only add names.
            foreach (EpdmFolderConfiguration dir in folders)
            {
                AddVariablesToList(window, new FieldsMappingRenderer(dir.GetFields()));
            }
            foreach (EpdmFileConfiguration file in files)
            {
                AddVariablesToList(window, new FieldsMappingRenderer(file.GetFields()));
            }
        }

        private static void AddVariablesToList(MainWindow window, FieldsMappingRenderer fieldMappingRenderer)
        {
            if (window == null || fieldMappingRenderer == null)
            {
                return;
            }
            // The vault's defined names are fetched once per call and checked for every mapping.
            IList<string> definedVarNames = window.GetVaultVariables();
            foreach (object fieldMapping in fieldMappingRenderer)
            {
                FieldMappingRenderer render = fieldMapping as FieldMappingRenderer;
                // PDMName is the formatted Name for ToPDM mappings and the raw Value otherwise;
                // blank results are skipped.
                if (render == null || string.IsNullOrWhiteSpace(render.PDMName))
                {
                    continue;
                }

                string pdmName = SW.Common.RuleEvaluator.GetVarFromRule(render.PDMName, ':');

                // Braces left by the rule extraction are stripped, so "{Title}" becomes "Title".
                pdmName = pdmName.Replace("{", "").Replace("}", "");

                // The vault check ignores case, while the duplicate check uses the missing list's
                // own Contains.
                if (!definedVarNames.Any(name => name.Equals(pdmName, StringComparison.OrdinalIgnoreCase)) && !window.missingVariables.Contains(pdmName))
                {
                    window.missingVariables.Add(pdmName);
                }
            }
        }

        private static void SetEnableAddButton(MainWindow window, ShowPropertiesFlags showPropertiesFlags)
        {
            // Hidden rather than Collapsed, so the buttons keep their layout space while
            // invisible.
            window.AddPDMRuleBtn.Visibility = (showPropertiesFlags.EnableFromSwPdm ? Visibility.Visible : Visibility.Hidden);
            window.AddSWERuleBtn.Visibility = (showPropertiesFlags.EnableToSwPdm ? Visibility.Visible : Visibility.Hidden);
        }

        private static void SetEnableTabs(MainWindow window, ShowPropertiesFlags showPropertiesFlags)
        {
        }

        private static void SetVisibleRows(MainWindow window, bool visible, double height, ShowPropertiesFlags showPropertiesFlags)
        {
            // Rows are hidden by setting their height to zero; when visible is false every
            // optional row collapses and the name rule is disabled whatever the flags say. With
            // visible true and ShowSubFolder false, the subfolder row gets 0 and the name-rule row
            // gets 30.
            window.rowFleNameRule.Height = new GridLength(((visible && showPropertiesFlags.ShowNameRule) ? height : 0));
            window.txtFleNameRule.IsEnabled = visible && showPropertiesFlags.EnableNameRule;
            window.btnFleNameRuleEdit.IsEnabled = visible && showPropertiesFlags.EnableNameRule;
            window.rowFleSubFolder.Height = new GridLength((visible && showPropertiesFlags.ShowSubFolder) ? height : 0);
            window.rowFleDefaultRootFolder.Height = new GridLength((visible && showPropertiesFlags.ShowDefaultRootPath) ? height : 0);
            window.rowExtension.Height = new GridLength((visible && showPropertiesFlags.ShowExtension) ? height : 0);
            window.rowFleFolderPath.Height = new GridLength((visible && showPropertiesFlags.ShowFolderPath) ? height : 0);
            window.rowFileMask.Height = new GridLength((visible && showPropertiesFlags.ShowFileMask) ? height : 0);
            // The tab control takes all remaining space with a 1* height, or none with 0*.
            window.rowFleTabControl.Height = new GridLength((visible ? 1 : 0), GridUnitType.Star);
        }

        internal static void GetValuesFromForm(MainWindow window, EpdmConfigurationSection epdm, SweConfigurationSection swe, LogConfigurationSection log, ExternalConfigData externalConfigData)
        {
            CheckParametersAndThrow(window, epdm, swe);
            // An unchecked or indeterminate checkbox (IsChecked null) is stored as false.
            swe.General.UseDefaultRootFolder = window.chkUseDefaultRoot.IsChecked.GetValueOrDefault();
            swe.General.RemoveProjectAfterCheckin = window.chkRemoveProject.IsChecked.GetValueOrDefault();
            swe.General.AllowBlankNames = window.chkAllowBlankNames.IsChecked.GetValueOrDefault();
            
            epdm.Folders[LIBRARY_FOLDER].FolderPath = window.txtLibraryFolder.Text;

            // The library section is created when absent, so the library string always has a place
            // to be stored.
            if (swe.Library == null)
            {
                swe.Library = new SweLibraryConfiguration();
            }
            var libs = window.txtSWELibs.Text;
            // Entering the all-libraries text in any letter case stores an empty string; any other
            // text is stored as typed.
            swe.Library.Libraries = libs.Equals(SW.Common.Helpers.ResourceHelper.GetResourceString("allSweLibraries"), StringComparison.OrdinalIgnoreCase) ? "" : libs;
            swe.Project.PDFExportPerBook = window.cbkPdfPerBook.IsChecked.GetValueOrDefault();

            swe.Project.PDFUseSWESettings = window.cbkPDFuseSWE.IsChecked.GetValueOrDefault();
            
            // DXF has no setting of its own: DWGFormat false means DXF.
            swe.Project.DWGFormat = window.rbDWGFormat.IsChecked.GetValueOrDefault();
            swe.Project.DWGDXFVersion = (window.cmbDrawingVersion.SelectedValue as ComboBoxItem).Tag.ToString();

            swe.BomExport.IncludeParts = window.bomIncludeParts.IsChecked.GetValueOrDefault();
            swe.BomExport.IncludeCables = window.bomIncludeCables.IsChecked.GetValueOrDefault();
            swe.BomExport.IncludeHarnesses = window.bomIncludeHarness.IsChecked.GetValueOrDefault();
            // With no BOM-kind radio button checked, BomKind keeps its previous value.
            if (window.bomTypeByLocation.IsChecked.GetValueOrDefault())
            {
                swe.BomExport.BomKind = "ByLocation";
            }
            else if (window.bomTypeGlobal.IsChecked.GetValueOrDefault())
            {
                swe.BomExport.BomKind = "Global";
            }
            else if (window.bomTypeByObjectType.IsChecked.GetValueOrDefault())
            {
                swe.BomExport.BomKind = "ByComponentType";
            }

            // Missing BOM entries are added before writing, unlike SetValuesToForm, which skips
            // them.
            if (swe.Boms[BOM_PARTS] == null)
            {
                swe.Boms.AddElement(BOM_PARTS, new SweBomConfiguration());
            }
            swe.Boms[BOM_PARTS].BomReport = window.txtBomPartsBOMReport.Text;
            swe.Boms[BOM_PARTS].Location = window.txtBomPartsLocation.Text;
            swe.Boms[BOM_PARTS].Quantity = window.txtBomPartsQuantity.Text;
            swe.Boms[BOM_PARTS].Tag = window.txtBomPartsTag.Text;
            swe.Boms[BOM_PARTS].PartID = window.txtBomPartsPartID.Text;
            if (swe.Boms[BOM_CABLES] == null)
            {
                swe.Boms.AddElement(BOM_CABLES, new SweBomConfiguration());
            }
            swe.Boms[BOM_CABLES].BomReport = window.txtBomCablesBOMReport.Text;
            swe.Boms[BOM_CABLES].Location = window.txtBomCablesLocation.Text;
            swe.Boms[BOM_CABLES].Tag = window.txtBomCablesTag.Text;
            swe.Boms[BOM_CABLES].PartID = window.txtBomCablesPartID.Text;

            log.DestinationDirectory = window.txtLogDestinationDirectory.Text;
            // An empty history depth, or no severity selected, keeps the previous value.
            if (int.TryParse(window.txtLogStoryDepth.Text, out int storyDepth))
            {
                log.StoryDepth = storyDepth;
            }
            if (window.cmbLogSeverity.SelectedItem is ComboBoxItem severity)
            {
                log.Severity = severity.Content.ToString();
            }
        }

        internal static void ShowFolderDialog(string text, Func<string, string> destinationFunction, string currentPath = null)
        {
            if (destinationFunction == null)
            {
                throw new ArgumentException("destinationFunction");
            }
            // The dialog opens at currentPath when that folder exists, and otherwise at the
            // process's current directory; a null path counts as not existing.
            var folderBrowserDlg = new WinForms.FolderBrowserDialog
            {
                Description = text,
                SelectedPath = Directory.Exists(currentPath) ? currentPath : Directory.GetCurrentDirectory()
            };
            // The callback runs only on OK, and its return value is ignored.
            if (folderBrowserDlg.ShowDialog() == WinForms.DialogResult.OK)
            {
                destinationFunction.Invoke(folderBrowserDlg.SelectedPath);
            }
        }

        internal static void SetControlsEnabledByCheckbox(IEnumerator controls, CheckBox checkbox, params Control[] except)
        {
            if (controls == null)
            {
                throw new ArgumentException("controls");
            }
            if (checkbox == null)
            {
                throw new ArgumentException("checkbox");
            }
            // The enumerator is consumed from its current position and is not reset, so passing
            // the same enumerator twice affects nothing the second time.
            while (controls.MoveNext())
            {
                Control current = controls.Current as Control;
                if (current == null || current == checkbox)
                {
                    continue;
                }
                // Every control other than the checkbox and the excepted controls is enabled only
                // while the box is unchecked: checking it disables them, and unchecking it enables
                // them again.
                if (except == null || !except.Contains(current))
                {
                    current.IsEnabled = !checkbox.IsChecked.GetValueOrDefault();
                }
            }
        }
    }
}
