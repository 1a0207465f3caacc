using System.Windows.Forms;
using SWPDFTaskAddIn.Task.Office2PDF.Properties;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    /// <summary>
    /// Base of the task pages: gives the texts of the pages by string id in the user's language.
    /// </summary>
    public class TranslationForm : UserControl
    {
        /// <summary>
        /// The text of that id ("IDS_&lt;id&gt;" in the resources of the current UI language), or the
        /// fallback, the English text, when no language table holds it.
        /// </summary>
        public static string GetString(int id, string fallback)
        {
            return Resources.ResourceManager.GetString("IDS_" + id, Resources.Culture) ?? fallback;
        }
    }
}
