/*
 * Fills placeholder tokens in a script string with conversion options read from a PDM task
 * instance, with one static helper each for PowerPoint, Word and Excel. Each helper starts from
 * local defaults and reads named variables through GetValEx. A variable that is null or prints as
 * an empty string keeps its default. Otherwise it is cast to bool or converted to int. The helper
 * then maps each bracketed token to the text form of its value, replaces the tokens throughout the
 * script and returns the result. The helpers share no state, so they can be called in any order.
 */
using EPDM.Interop.epdm;
using System;
using System.Collections.Generic;
using SWPDFTaskAddIn.Task.Office2PDF.Model;

namespace SWPDFTaskAddIn.Task.Office2PDF
{
    internal partial class PdfTaskExecutor
    {
        /// <summary>
        /// PowerPoint defaults are no full export, no specific range, no document properties, no
        /// framing, no hidden slides, and a page range of 1 to 1.
        /// </summary>
        private static string ParsePPT(EdmTaskFileInfo.FileType type, IEdmTaskInstance instance, string script)
        {
            bool frameSlides = false;
            bool incHiddenSlide = false;
            bool exportAll = false;
            bool specPage = false;
            bool docProp = false;
            int startPage = 1;
            int endPage = 1;

            // GetValEx returns an object, and the empty branch below leaves the default when it is
            // null.
            var all = instance.GetValEx("Office2PDF_MSPPTAllPage");
            if ((all) == null)
            {
            }
            else if (!string.IsNullOrEmpty(all.ToString()))
            {
                // The (bool) cast unboxes, so the stored value must be a boxed bool; any other
                // non-empty type throws InvalidCastException.
                exportAll = (bool)all;
            }

            var spec = instance.GetValEx("Office2PDF_MSPPTSpecPage");
            if ((spec) == null)
            {
            }
            else if (!string.IsNullOrEmpty(spec.ToString()))
            {
                specPage = (bool)spec;
            }

            var prop = instance.GetValEx("Office2PDF_MSPPTDocProp");
            if ((prop) == null)
            {
            }
            else if (!string.IsNullOrEmpty(prop.ToString()))
            {
                docProp = (bool)prop;
            }

            var start = instance.GetValEx("Office2PDF_MSPPTSpecPageStart");
            if ((start) == null)
            { }
            else if (!string.IsNullOrEmpty(start.ToString()))
            {
                // Convert.ToInt32 accepts a boxed number or a numeric string, so "3" gives 3; a
                // non-numeric string throws FormatException.
                startPage = Convert.ToInt32(start);
            }

            var end = instance.GetValEx("Office2PDF_MSPPTSpecPageEnd");
            if ((end) == null)
            { }
            else if (!string.IsNullOrEmpty(end.ToString()))
            {
                endPage = Convert.ToInt32(end);
            }

            var slides = instance.GetValEx("Office2PDF_MSPPTFrameSlides");
            if ((slides) == null)
            { }
            else if (!string.IsNullOrEmpty(slides.ToString()))
            {
                frameSlides = (bool)slides;
            }

            var hidden = instance.GetValEx("Office2PDF_MSPPTIncHiddenSlides");
            if ((hidden) == null) 
            { }
            else if(!string.IsNullOrEmpty(hidden.ToString()))
            {
                incHiddenSlide = (bool)hidden;
            }

            // Plain flags are written with bool.ToString as "True" or "False", and numbers as
            // digits, so startPage 2 becomes "2". The frame-slides flag is written as "1" or "0"
            // instead, and the hidden-slides flag as "-1" or "0".
            var InstanceToken = new Dictionary<string, string>
            {
                { "[__MS_PPT_DOC_PROP]", docProp.ToString() },
                { "[__MS_PPT_EXPORTALL_PAGE]", exportAll.ToString() },
                { "[__MS_PPT_START_RANGE]", startPage.ToString() },
                { "[__MS_PPT_END_RANGE]", endPage.ToString() },
                { "[__MS_PPT_FRAMESLIDES]", frameSlides? "1" : "0" },
                { "[__MS_PPT_INC_HIDDEN_SLIDES]", incHiddenSlide? "-1" : "0" },
            };

            foreach (KeyValuePair<string, string> pair in InstanceToken)
            {
                // Replace swaps every occurrence of a token, and a token absent from the script
                // leaves it unchanged. The values are only True, False, digits or a minus sign, so
                // no substitution can create a new token, and the dictionary's order does not
                // affect the result.
                script = script.Replace(pair.Key, pair.Value);
            }

            return script;
        }

        /// <summary>
        /// Unlike PowerPoint, Word defaults to exporting all pages; the range still defaults to 1
        /// to 1.
        /// </summary>
        private static string ParseWord(EdmTaskFileInfo.FileType type, IEdmTaskInstance instance, string script)
        {
            bool exportAll = true;
            bool docProp = false;
            int startPage = 1;
            int endPage = 1;

            // As in ParsePPT, a missing or empty value keeps the default set above.
            var all = instance.GetValEx("Office2PDF_MSWordAllPage");
            // Word reads only four variables, and each key must match the stored variable name
            // exactly or GetValEx yields nothing usable.
            if (all != null && !string.IsNullOrEmpty(all.ToString()))
                exportAll = (bool)all;
            var prop = instance.GetValEx("Office2PDF_MSWordDocProp");
            if (prop != null && !string.IsNullOrEmpty(prop.ToString()))
                docProp = (bool)prop;
            var start = instance.GetValEx("Office2PDF_MSWordSpecPageStart");
            if (start != null && !string.IsNullOrEmpty(start.ToString()))
                startPage = Convert.ToInt32(start);
            var end = instance.GetValEx("Office2PDF_MSWordSpecPageEnd");
            if (end != null && !string.IsNullOrEmpty(end.ToString()))
                endPage = Convert.ToInt32(end);

            var InstanceToken = new Dictionary<string, string>
            {
                { "[__MS_WORD_DOC_PROP]", docProp.ToString() },
                { "[__MS_WORD_EXPORTALL_PAGE]", exportAll.ToString() },
                { "[__MS_WORD_START_RANGE]", startPage.ToString() },
                { "[__MS_WORD_END_RANGE]", endPage.ToString() },
            };
            foreach (KeyValuePair<string, string> pair in InstanceToken)
            {
                script = script.Replace(pair.Key, pair.Value);
            }
            return script;
        }

        /// <summary>
        /// Excel adds a flag that sets ignorePrintArea and otherwise follows the Word pattern,
        /// including exportAll defaulting to true.
        /// </summary>
        private static string ParseExcel(EdmTaskFileInfo.FileType type, IEdmTaskInstance instance, string script)
        {
            bool exportAll = true;
            bool docProp = false;
            bool ignorePrintArea = false;
            int startPage = 1;
            int endPage = 1;

            // As in ParsePPT, a missing or empty value keeps the default set above.
            var all = instance.GetValEx("Office2PDF_MSExcAllPage");
            // The page-range and all-page keys use the MSExc prefix, while the property and
            // print-area keys use MSExcel. Each must match the stored name exactly.
            if (all != null && !string.IsNullOrEmpty(all.ToString()))
                exportAll = (bool)all;
            var prop = instance.GetValEx("Office2PDF_MSExcelDocProp");
            if (prop != null && !string.IsNullOrEmpty(prop.ToString()))
                docProp = (bool)prop;
            var printArea = instance.GetValEx("Office2PDF_MSExcelPrintArea");
            if (printArea != null && !string.IsNullOrEmpty(printArea.ToString()))
                ignorePrintArea = (bool)printArea;
            var start = instance.GetValEx("Office2PDF_MSExcSpecPageStart");
            if (start != null && !string.IsNullOrEmpty(start.ToString()))
                startPage = Convert.ToInt32(start);
            var end = instance.GetValEx("Office2PDF_MSExcSpecPageEnd");
            if (end != null && !string.IsNullOrEmpty(end.ToString()))
                endPage = Convert.ToInt32(end);

            var InstanceToken = new Dictionary<string, string>
            {
                { "[__MS_EXCEL_DOC_PROP]", docProp.ToString() },
                { "[__MS_EXCEL_IGNORE_PRINT_AREA]", ignorePrintArea.ToString() },
                { "[__MS_EXCEL_EXPORTALL_PAGE]", exportAll.ToString() },
                { "[__MS_EXCEL_START_RANGE]", startPage.ToString() },
                { "[__MS_EXCEL_END_RANGE]", endPage.ToString() },
            };
            foreach (KeyValuePair<string, string> pair in InstanceToken)
            {
                // Strings are immutable, so each Replace builds a new string that is reassigned to
                // script before the next token is applied.
                script = script.Replace(pair.Key, pair.Value);
            }
            return script;
        }
    }
}
