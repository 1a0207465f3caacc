/*
 * Fills a DWG conversion script template by replacing bracketed tokens with sheet and paper-size
 * settings. Built-in defaults are used unless the task instance's override variable is true; in
 * that case each setting is read from its own task variable, and the default is kept when that
 * variable is null or empty. Before substitution, the comma-separated sheet names are rewritten
 * into a quoted list clause.
 */
using EPDM.Interop.epdm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using SWPDFTaskAddIn.Task.Office2PDF.Model;

namespace SWPDFTaskAddIn.Task.Office2PDF
{
    partial class PdfTaskExecutor
    {
           
        /// <summary>
        /// Returns the script with every occurrence of each token replaced, and never changes any
        /// other text.
        /// </summary>
        private string ParseDWGScript(IEdmTaskInstance instance, string script, EdmTaskFileInfo info)
        {
            bool bShouldAppSetOverrideOption = false;
            bool bExportAllPage = true;
            bool bExportSpecPage = false;
            // This default is not empty, so when overrides are on but no named-sheet variable is
            // set, the reformatting below still runs and turns it into ` From { "()"}`.
            string strSpecPage = "()";
            // Width, height and unit stay strings and are inserted into the script exactly as
            // stored.
            string strWidth = "297";
            string strHeight = "210";
            string strUnit = "8";
            string strStadPapaerSizeIndex = "";
            bool bStadPapaerSize = true;

            // The casts below need the runtime value to already be a bool or string, because the
            // dynamic conversion does not parse text.
            dynamic overrideValue = instance.GetValEx("Office2PDF_DWGOverrideSettings");
            if (overrideValue != null && !string.IsNullOrEmpty(overrideValue.ToString()))
            {
                bShouldAppSetOverrideOption = (bool)overrideValue;
            }
            // With overrides off, no other task variable is read and every token gets its default.
            if (bShouldAppSetOverrideOption)
            {
                dynamic allPageValue = instance.GetValEx("Office2PDF_DWGAllPage");
                if (allPageValue != null && !string.IsNullOrEmpty(allPageValue.ToString()))
                {
                    bExportAllPage = (bool)allPageValue;
                }
                dynamic specPageValue = instance.GetValEx("Office2PDF_DWGSpecPage");
                if (specPageValue != null && !string.IsNullOrEmpty(specPageValue.ToString()))
                {
                    bExportSpecPage = (bool)specPageValue;
                }
                dynamic namedSheetValue = instance.GetValEx("Office2PDF_DWGNamedSheet");
                if (namedSheetValue != null && !string.IsNullOrEmpty(namedSheetValue.ToString()))
                {
                    strSpecPage = (string)namedSheetValue;
                }
                dynamic standardSizeValue = instance.GetValEx("Office2PDF_DWGStandartSize");
                if (standardSizeValue != null && !string.IsNullOrEmpty(standardSizeValue.ToString()))
                {
                    bStadPapaerSize = (bool)standardSizeValue;
                }
                dynamic widthValue = instance.GetValEx("Office2PDF_DWGCustmSizeWidth");
                if (widthValue != null && !string.IsNullOrEmpty(widthValue.ToString()))
                {
                    strWidth = (string)widthValue;
                }
                dynamic heightValue = instance.GetValEx("Office2PDF_DWGCustmSizeHeight");
                if (heightValue != null && !string.IsNullOrEmpty(heightValue.ToString()))
                {
                    strHeight = (string)heightValue;
                }
                dynamic unitValue = instance.GetValEx("Office2PDF_DWGCustmSizeUnit");
                if (unitValue != null && !string.IsNullOrEmpty(unitValue.ToString()))
                {
                    strUnit = (string)unitValue;
                }
                dynamic paperSizeIndexValue = instance.GetValEx("Office2PDF_StandardPaperSizeIndex");
                if (paperSizeIndexValue != null && !string.IsNullOrEmpty(paperSizeIndexValue.ToString()))
                {
                    strStadPapaerSizeIndex = (string)paperSizeIndexValue;
                }

                // For example, "A,B" gives ` From { "A", "B"}`: i=0 writes the opening and A, then
                // the separator; i=1 appends B and the closing `"}`.
                if (string.IsNullOrEmpty(strSpecPage) == false)
                {
                    List<string> sepa = strSpecPage.Split(',').ToList();
                    for (int i = 0; i < sepa.Count(); i++)
                    {
                        // Overwriting strSpecPage here is safe because sepa was already split from
                        // the old value.
                        if (i == 0)
                        {
                            strSpecPage = " From { \"";
                        }
                        strSpecPage += sepa[i];
                        if (i != sepa.Count() - 1)
                        {
                            strSpecPage += "\", \"";
                        }
                        else
                        {
                            strSpecPage += "\"}";
                        }
                    }
                }
            }
            // Boolean tokens become "True" or "False" through bool.ToString. The keys are
            // distinct, so Add does not throw.
            Dictionary<string, string> sciptToken = new Dictionary<string, string>();
            sciptToken.Add("[__DWG_EXPORTALL_SHEET]", bExportAllPage.ToString());
            sciptToken.Add("[__DWG_EXPORTSPEC_SHEET]", bExportSpecPage.ToString());
            sciptToken.Add("[__DWG_EXPORTSPEC_NAMEDSHEET]", strSpecPage);
            sciptToken.Add("[__DWG_EXPORT_STANDPAPERSIZE]", bStadPapaerSize.ToString());
            sciptToken.Add("[__DWG_EXPORT_WIDTH]", strWidth);
            sciptToken.Add("[__DWG_EXPORT_HEIGHT]", strHeight);
            sciptToken.Add("[__DWG_EXPORT_UNIT]", strUnit);
            sciptToken.Add("[__DWG_EXPORT_STANDARD_PAPER_SIZE_ITEM]", strStadPapaerSizeIndex);
            // Replacements run in sequence on the growing result, so a later key also matches text
            // that an earlier value inserted. A token that is missing from the script leaves it
            // unchanged.
            foreach (var item in sciptToken)
            {
                script = script.Replace(item.Key, item.Value);
            }

            return script;
        }      
    }
}
