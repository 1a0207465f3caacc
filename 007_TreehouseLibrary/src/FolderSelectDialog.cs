/*
 * Wraps the Windows Forms FolderBrowserDialog so a window can own it through its raw handle.
 * InitialDirectory becomes the starting selection, and SelectedPath changes only when the user
 * confirms with OK, which is also the only case that returns true.
 */
using System;
using System.Windows.Forms;

namespace TreehouseLibrary
{
    /// <summary>
    /// Picks a folder, owned by the given window handle.
    /// </summary>
    public class FolderSelectDialog
    {
        public string Description { get; set; } = "";
        public string InitialDirectory { get; set; } = "";
        public string SelectedPath { get; private set; } = "";

        public bool ShowDialog(IntPtr owner)
        {
            using (var dialog = new FolderBrowserDialog { Description = Description, SelectedPath = InitialDirectory, ShowNewFolderButton = true })
            {
                if (dialog.ShowDialog(new WindowWrapper(owner)) != DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
