/*
 * Loads the saved DWG/DXF conversion options into this setup page's controls and, when there are
 * no task properties, also lays the page out. If the command carries task properties, each option
 * is read by key, and any missing or empty value keeps its default. Otherwise the allow-user
 * buttons are hidden, override is forced on, and only the group boxes allowed by the Allow_ flags
 * are stacked from the top. Both paths then set the controls and fill the unit and paper lists.
 * They also translate captions and log any exception.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF.Util;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
  public partial class DWGDXFOptions : TaskSetupPage
  {
    /// <summary>
    /// The vault and extra data come from poCmd; height is written only in the branch without task
    /// properties, and the caller's value is left untouched when task properties exist.
    /// </summary>
    internal void LoadData(ref EdmCmd poCmd, ref int height)
    {
      try
      {
        // The vault is taken from the first command only; later calls keep that same vault even if
        // poCmd points elsewhere.
        if (m_vault == null)
        {
          m_vault = (IEdmVault11) poCmd.mpoVault;
        }

        // These defaults apply to any key that is absent or empty, and to every key when there are
        // no task properties: all sheets, as-built references, no user overrides.
        bool foOverrideDispositionsInDraftSight = false;
        bool foAllPages = true;
        bool foSpecificPages = false;
        bool foAllowUserSheet = false;
        bool foAllowUserPaper = false;
        bool foAllowUserRef = false;
        bool bUserDocProperty = false;
        bool bUseCustmSize = false;
        bool bUseRefVersion = true;
        bool bUseLatestVersion = false;
        string namedSheetsText = "";
        int i;

        // A failed cast gives null rather than throwing, which selects the layout branch below
        // instead of reading stored values.
        IEdmTaskProperties edmTaskProperties = poCmd.mpoExtra as IEdmTaskProperties;
        if (edmTaskProperties != null)
        {
          dynamic abOverride = edmTaskProperties.GetValEx("Office2PDF_DWGOverrideSettings");
          // Each key follows this pattern: a null value or one whose text is empty is skipped, so
          // only an explicitly stored value replaces the default.
          if (abOverride != null && !string.IsNullOrEmpty(abOverride.ToString()))
          {
            foOverrideDispositionsInDraftSight = (bool) abOverride;
          }

          dynamic abAllPages = edmTaskProperties.GetValEx("Office2PDF_DWGAllPage");
          if (abAllPages != null && !string.IsNullOrEmpty(abAllPages.ToString()))
          {
            // The dynamic value is tested directly as a condition, so a stored boolean picks true
            // or false; the else arm is what turns the default true into false.
            if (abAllPages)
            {
              foAllPages = true;
            }
            else
            {
              foAllPages = false;
            }
          }

          dynamic abSpecPages = edmTaskProperties.GetValEx("Office2PDF_DWGSpecPage");
          if (abSpecPages != null && !string.IsNullOrEmpty(abSpecPages.ToString()))
          {
            if (abSpecPages)
            {
              foSpecificPages = true;
            }
            else
            {
              foSpecificPages = false;
            }
          }

          dynamic abAllowUserSheet = edmTaskProperties.GetValEx("Office2PDF_DWGAllowUserSheet");
          if (abAllowUserSheet != null && !string.IsNullOrEmpty(abAllowUserSheet.ToString()))
          {
            if (abAllowUserSheet)
            {
              foAllowUserSheet = true;
            }
            else
            {
              foAllowUserSheet = false;
            }
          }

          dynamic abAllowUserPaper = edmTaskProperties.GetValEx("Office2PDF_DWGAllowUserPaper");
          if (abAllowUserPaper != null && !string.IsNullOrEmpty(abAllowUserPaper.ToString()))
          {
            if (abAllowUserPaper)
            {
              foAllowUserPaper = true;
            }
            else
            {
              foAllowUserPaper = false;
            }
          }

          dynamic abAllowUserRef = edmTaskProperties.GetValEx("Office2PDF_DWGAllowUserRef");
          if (abAllowUserRef != null && !string.IsNullOrEmpty(abAllowUserRef.ToString()))
          {
            if (abAllowUserRef)
            {
              foAllowUserRef = true;
            }
            else
            {
              foAllowUserRef = false;
            }
          }

          dynamic foUsrDocPrp = edmTaskProperties.GetValEx("Office2PDF_DWGDocProp");
          if (foUsrDocPrp != null && !string.IsNullOrEmpty(foUsrDocPrp.ToString()))
          {
            if (foUsrDocPrp)
            {
              bUserDocProperty = true;
            }
            else
            {
              bUserDocProperty = false;
            }
          }

          dynamic foStandartSize = edmTaskProperties.GetValEx("Office2PDF_DWGStandartSize");
          if (foStandartSize != null && !string.IsNullOrEmpty(foStandartSize.ToString()))
          {
            // Unlike the other flags, this one is written straight into the standart_size field
            // rather than a local, so a missing key leaves whatever the field already held.
            standart_size = (bool) foStandartSize;
          }

          dynamic foCustmSize = edmTaskProperties.GetValEx("Office2PDF_DWGCustmSize");
          if (foCustmSize != null && !string.IsNullOrEmpty(foCustmSize.ToString()))
          {
            if (foCustmSize)
            {
              bUseCustmSize = true;
            }
            else
            {
              bUseCustmSize = false;
            }
          }

          dynamic bsCustmSizeWidth = edmTaskProperties.GetValEx("Office2PDF_DWGCustmSizeWidth");
          if (bsCustmSizeWidth != null && !string.IsNullOrEmpty(bsCustmSizeWidth.ToString()))
          {
            // Text that will not parse resets the width to 0.0, so for example "abc" shows as "0"
            // in the width box; an absent key keeps the field's earlier value.
            if (!double.TryParse(bsCustmSizeWidth.ToString(), out custom_size_width))
            {
              custom_size_width = 0.0;
            }
          }

          dynamic bsCustmSizeHeight = edmTaskProperties.GetValEx("Office2PDF_DWGCustmSizeHeight");
          if (bsCustmSizeHeight != null && !string.IsNullOrEmpty(bsCustmSizeHeight.ToString()))
          {
            // Same rule as the width: unparseable text becomes 0.0.
            if (!double.TryParse(bsCustmSizeHeight.ToString(), out custom_size_height))
            {
              custom_size_height = 0.0;
            }
          }

          dynamic foCustmSizeUnit = edmTaskProperties.GetValEx("Office2PDF_DWGCustmSizeUnit");
          if (foCustmSizeUnit != null && !string.IsNullOrEmpty(foCustmSizeUnit.ToString()))
          {
            // The stored unit is converted to an int so it can be matched against the unit codes
            // added to the combo box below, e.g. a stored "11" becomes 11.
            custom_size_unit = Convert.ToInt32(foCustmSizeUnit);
          }

          dynamic foNamedSheet = edmTaskProperties.GetValEx("Office2PDF_DWGNamedSheet");
          if (foNamedSheet != null && !string.IsNullOrEmpty(foNamedSheet.ToString()))
          {
            // Named sheets are kept as a single raw string and shown unchanged in the text box.
            namedSheetsText = (string) foNamedSheet;
          }

          dynamic foVerAsBuilt = edmTaskProperties.GetValEx("Office2PDF_Ver_AsBuilt");
          if (foVerAsBuilt != null && !string.IsNullOrEmpty(foVerAsBuilt.ToString()))
          {
            if (foVerAsBuilt)
            {
              bUseRefVersion = true;
            }
            else
            {
              bUseRefVersion = false;
            }
          }

          dynamic foLatestVersion = edmTaskProperties.GetValEx("Office2PDF_Latest_Ver");
          if (foLatestVersion != null && !string.IsNullOrEmpty(foLatestVersion.ToString()))
          {
            if (foLatestVersion)
            {
              bUseLatestVersion = true;
            }
            else
            {
              bUseLatestVersion = false;
            }
          }

          dynamic foIndexStandartPaperSize = edmTaskProperties.GetValEx("Office2PDF_StandardPaperSizeIndex");
          if (foIndexStandartPaperSize != null && !string.IsNullOrEmpty(foIndexStandartPaperSize.ToString()))
          {
            string indexStandartPaperSize = (string) foIndexStandartPaperSize;
          }
        }
        else
        {
          // With no task properties, the allow-user choices are hidden and override is forced on.
          // Every option control is enabled so the user can edit the settings themselves.
          override_checkBox.Visible = false;
          foOverrideDispositionsInDraftSight = true;
          AllowUserSheetRadioButton.Visible = false;
          AllowUserPaperRadioButton.Visible = false;
          AllowUserRefRadioButton.Visible = false;
          PaperSize_groupBox.Enabled = true;
          Sheet_groupBox.Enabled = true;
          StandartButton.Enabled = true;
          CustomButton.Enabled = true;
          AllowUserSheetRadioButton.Enabled = true;
          AllowUserPaperRadioButton.Enabled = true;
          AllowUserRefRadioButton.Enabled = true;
          Named_Sheet_text.Enabled = true;
          radioAllPages.Enabled = true;
          SpecificRadioButton.Enabled = true;
          Doc_checkBox.Enabled = true;
          radioButton_Ref_Version.Enabled = true;
          // Both change handlers are called by hand with null sender and arguments, before the
          // Checked values further down are assigned.
          CustomButton_CheckedChanged(null, null);
          StandartButton_CheckedChanged(null, null);
          // A group box is shown only when its matching Allow_ flag is set, so this page exposes
          // just the settings the user was allowed to change.
          Sheet_groupBox.Visible = Allow_UserSheet;
          PaperSize_groupBox.Visible = Allow_UserPaper;
          SrcFileRef_groupBox.Visible = Allow_UserRef;
          // Visible boxes are stacked downward from y = 10, each adding its height plus
          // OFFSET_BETWEEN_GROUP. For example, with a 100-pixel sheet box and an offset of 6, the
          // sheet box sits at 10 and the next visible box at 116.
          height = 10;

          if (Sheet_groupBox.Visible == true)
          {
            Sheet_groupBox.Location = new Point(Sheet_groupBox.Location.X, height);
            height = height + Sheet_groupBox.Height + OFFSET_BETWEEN_GROUP;
          }

          if (PaperSize_groupBox.Visible == true)
          {
            PaperSize_groupBox.Location = new Point(PaperSize_groupBox.Location.X, height);
            height = height + PaperSize_groupBox.Height + OFFSET_BETWEEN_GROUP;
          }

          if (SrcFileRef_groupBox.Visible == true)
          {
            SrcFileRef_groupBox.Location = new Point(SrcFileRef_groupBox.Location.X, height);
            height = height + SrcFileRef_groupBox.Height + OFFSET_BETWEEN_GROUP;
          }

          // The final running total becomes both the page height and the value returned through
          // ref height. If no box is visible, both are 10.
          this.Height = height;
        }

        // Control values are applied in both branches, so the layout branch shows the defaults
        // declared at the top of the method.
        override_checkBox.Checked = foOverrideDispositionsInDraftSight;
        radioAllPages.Checked = foAllPages;
        SpecificRadioButton.Checked = foSpecificPages;
        AllowUserSheetRadioButton.Checked = foAllowUserSheet;
        AllowUserPaperRadioButton.Checked = foAllowUserPaper;
        AllowUserRefRadioButton.Checked = foAllowUserRef;
        Doc_checkBox.Checked = bUserDocProperty;
        width_text.Text = custom_size_width.ToString();
        Height_text.Text = custom_size_height.ToString();
        Named_Sheet_text.Text = namedSheetsText;
        StandartButton.Checked = standart_size;
        CustomButton.Checked = bUseCustmSize;
        radioButton_Ref_Version.Checked = bUseRefVersion;
        radioButton_Lat_Ver.Checked = bUseLatestVersion;

        // Only two unit codes are offered, 8 then 11, and the item matching the stored unit is
        // selected as it is added.
        i = Unit_comboBox.Items.Add(new UnitItem(8));
        if (custom_size_unit == 8)
        {
          Unit_comboBox.SelectedIndex = i;
        }

        i = Unit_comboBox.Items.Add(new UnitItem(11));
        if (custom_size_unit == 11)
        {
          Unit_comboBox.SelectedIndex = i;
        }


        // An unmatched unit, such as a stored 5 or none at all, falls back to index 1, the item
        // built from code 11.
        if (Unit_comboBox.SelectedIndex == -1)
        {
          Unit_comboBox.SelectedIndex = 1; //Запасной вариант
        }

        //Запись в массив данных и имён стандартных бумаг
        AddPrintStandart("ANSI A", 11, 11.0, 8.5, true);
        AddPrintStandart("ANSI B", 11, 11.0, 17.0, true);
        AddPrintStandart("ANSI C", 11, 17.0, 22.0, true);
        AddPrintStandart("ANSI D", 11, 22.0, 34.0, true);
        AddPrintStandart("ANSI E", 11, 34.0, 44.0, true);

        AddPrintStandart("ANSI expand A", 11, 11.0, 8.5, true);
        AddPrintStandart("ANSI expand B", 11, 11.0, 17.0, true);
        AddPrintStandart("ANSI expand C", 11, 17.0, 22.0, true);
        AddPrintStandart("ANSI expand D", 11, 22.0, 34.0, true);
        AddPrintStandart("ANSI expand E", 11, 34.0, 44.0, true);

        AddPrintStandart("ANSI full bleed A", 11, 11.0, 8.5, true);
        AddPrintStandart("ANSI full bleed B", 11, 11.0, 17.0, true);
        AddPrintStandart("ANSI full bleed C", 11, 17.0, 22.0, true);
        AddPrintStandart("ANSI full bleed D", 11, 22.0, 34.0, true);
        AddPrintStandart("ANSI full bleed E", 11, 34.0, 44.0, false);
        AddPrintStandart("ANSI full bleed F", 11, 28.0, 40.0, false);

        AddPrintStandart("ARCH C", 11, 18.0, 24.0, true);
        AddPrintStandart("ARCH D", 11, 24.0, 36.0, true);
        AddPrintStandart("ARCH E", 11, 36.0, 48.0, true);
        AddPrintStandart("ARCH E1", 11, 30.0, 42.0, true);

        AddPrintStandart("ARCH expand C", 11, 18.0, 24.0, true);
        AddPrintStandart("ARCH expand D", 11, 24.0, 36.0, true);
        AddPrintStandart("ARCH expand E", 11, 36.0, 48.0, true);
        AddPrintStandart("ARCH expand E1", 11, 30.0, 42.0, true);

        AddPrintStandart("ARCH full bleed A", 11, 12.0, 9.0, true);
        AddPrintStandart("ARCH full bleed B", 11, 12.0, 18.0, true);
        AddPrintStandart("ARCH full bleed C", 11, 18.0, 24.0, true);
        AddPrintStandart("ARCH full bleed D", 11, 24.0, 36.0, true);
        AddPrintStandart("ANSI full bleed E", 11, 36.0, 48.0, false);
        AddPrintStandart("ANSI full bleed E1", 11, 30.0, 42.0, false);

        // ISO entries use unit code 8, while the ANSI and ARCH entries above use 11, the same two
        // codes offered in the unit combo box.
        AddPrintStandart("ISO A0", 8, 1189.0, 841.0, true);
        AddPrintStandart("ISO A1", 8, 594.0, 841.0, true);
        AddPrintStandart("ISO A2", 8, 420.0, 594.0, true);
        AddPrintStandart("ISO A3", 8, 297.0, 420.0, true);
        AddPrintStandart("ISO A4", 8, 210.0, 297.0, true);

        AddPrintStandart("ISO expand A0", 8, 1189.0, 841.0, true);
        AddPrintStandart("ISO expand A1", 8, 594.0, 841.0, true);
        AddPrintStandart("ISO expand A2", 8, 420.0, 594.0, true);
        AddPrintStandart("ISO expand A3", 8, 297.0, 420.0, true);
        AddPrintStandart("ISO expand A4", 8, 210.0, 297.0, true);

        AddPrintStandart("ISO full bleed 2A0", 8, 1189.0, 1682.0, false);
        AddPrintStandart("ISO full bleed 4A0", 8, 1682.0, 2378.0, false);
        AddPrintStandart("ISO full bleed A0", 8, 841.0, 1189.0, false);
        AddPrintStandart("ISO full bleed A1", 8, 594.0, 841.0, true);
        AddPrintStandart("ISO full bleed A2", 8, 420.0, 594.0, true);
        AddPrintStandart("ISO full bleed A3", 8, 297.0, 420.0, true);
        AddPrintStandart("ISO full bleed A4", 8, 210.0, 297.0, true);
        AddPrintStandart("ISO full bleed A5", 8, 148.0, 210.0, true);
        AddPrintStandart("ISO full bleed B0", 8, 1000.0, 1414.0, true);
        AddPrintStandart("ISO full bleed B1", 8, 1000.0, 707.0, true);
        AddPrintStandart("ISO full bleed B2", 8, 500.0, 707.0, true);
        AddPrintStandart("ISO full bleed B3", 8, 353.0, 500.0, true);
        AddPrintStandart("ISO full bleed B4", 8, 250.0, 353.0, true);
        AddPrintStandart("ISO full bleed B5", 8, 176.0, 250.0, true);

        // If the standard size list still has no selection after filling, its second entry is
        // chosen. Setting an index past the item count throws, which the outer catch would log,
        // skipping the captions.
        if (standart_size_comboBox.SelectedIndex == -1)
        {
          standart_size_comboBox.SelectedIndex = 1; //Запасной вариант
        }

        // A failed translation lookup is swallowed here, so the controls keep their designer
        // captions and loading still completes.
        try
        {
          // Each caption is looked up by numeric id, with the English text as the value passed
          // alongside it.
          override_checkBox.Text = TranslationForm.GetString(125, "Override current &DraftSight settings");
          Sheet_groupBox.Text = TranslationForm.GetString(126, "Sheets");
          radioAllPages.Text = TranslationForm.GetString(127, "&All Sheets");
          SpecificRadioButton.Text = TranslationForm.GetString(128, "&Named Sheet(s)");
          AllowUserSheetRadioButton.Text = TranslationForm.GetString(129, "Allo&w user to change settings");
          PaperSize_groupBox.Text = TranslationForm.GetString(130, "Paper size");
          StandartButton.Text = TranslationForm.GetString(131, "&Standard");
          CustomButton.Text = TranslationForm.GetString(132, "&Custom");
          width_label.Text = TranslationForm.GetString(133, "Width:");
          height_label.Text = TranslationForm.GetString(134, "Height:");
          unit_label.Text = TranslationForm.GetString(135, "Units:");
          Doc_checkBox.Text = TranslationForm.GetString(136, "&Document Properties");
          SrcFileRef_groupBox.Text = TranslationForm.GetString(137, "Source File references");
          radioButton_Ref_Version.Text = TranslationForm.GetString(138, "&Use the referenced version of the referenced files (\"as built\")");
          radioButton_Lat_Ver.Text = TranslationForm.GetString(139, "U&se the latest version of the referenced files");
          // The paper and reference allow-user buttons reuse id 129, so all three allow-user
          // buttons show the same caption.
          this.AllowUserPaperRadioButton.Text = TranslationForm.GetString(129, "Allo&w user to change settings");
          this.AllowUserRefRadioButton.Text = TranslationForm.GetString(129, "Allo&w user to change settings");
        }
        catch
        {
        }
      }
      catch (Exception ex)
      {
        // Any earlier failure is logged as an error and not rethrown, so the page may be left
        // partly filled.
        Logger.LogMsg(ex.ToString(), Logger.LogLevel.Error);
      }

      // This runs after the try block whether or not it failed. The named-sheet box is editable
      // only while Named Sheet(s) is selected, which overrides the Enabled = true set in the
      // layout branch.
      Named_Sheet_text.Enabled = SpecificRadioButton.Checked;
    }
  }
}
