using System.Windows.Forms;

namespace SW.Common.Helpers
{
    /// <summary>
    /// What the vault connection may ask the user. A provider that is not interactive asks nothing.
    /// </summary>
    public class UserInteractionProvider
    {
        public bool Interactive { get; }

        public UserInteractionProvider(bool interactive)
        {
            Interactive = interactive;
        }

        /// <summary>
        /// The folder the user picks, starting at startPath; null when cancelled or not interactive.
        /// </summary>
        public virtual string BrowseForFolder(string startPath, string caption)
        {
            if (!Interactive)
            {
                return null;
            }
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = caption;
                dialog.SelectedPath = startPath;
                dialog.ShowNewFolderButton = false;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
