/*
 * An owner-drawn, non-editable drop-down list that draws each item as a small icon followed by its
 * text. An item whose text equals "free text", ignoring case, gets the "Edited" icon, and every
 * other item gets "AllCard". OnDrawItem asks getImagePerDPI for the icon, and that method reads
 * the control's horizontal DPI to pick one of five bitmap sizes. The icon's width also sets where
 * the text starts.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SWPDFTaskAddIn.Task.Office2PDF.Properties;

namespace SWPDFTaskAddIn.Task.Office2PDF.ComponentExtension
{
    public class FileCardComboBox : ComboBox
    {
        private IContainer components;

        public FileCardComboBox()
        {
            // DropDownList stops the user from typing, so only listed items can be chosen.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            // OwnerDrawFixed makes WinForms call OnDrawItem for each item, with all items the same
            // height.
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // An index of -1 means there is no item to paint, so only the base handler runs.
            if (e.Index != -1)
            {
                Image icon = null;
                // The comparison ignores case, so "Free Text" also gets the Edited icon.
                if (string.Compare(Items[e.Index].ToString(), "free text", true) != 0)
                {
                    icon = getImagePerDPI("AllCard");
                }
                else
                {
                    icon = getImagePerDPI("Edited");
                }

                Font objectFont = this.Font;

                Brush backgroundColor, textColor;

                // State is a set of flags, so Selected is tested by masking rather than by
                // equality.
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    backgroundColor = SystemBrushes.Highlight;
                    textColor = SystemBrushes.HighlightText;
                }
                else
                {
                    backgroundColor = SystemBrushes.Window;
                    textColor = SystemBrushes.WindowText;
                }

                // The background is filled first so that the icon and text are painted over it.
                e.Graphics.FillRectangle(backgroundColor, e.Bounds);
                e.Graphics.DrawImage(icon, e.Bounds.Location.X + 2, e.Bounds.Location.Y + 2);
                // The text's left edge is icon.Width + 2 from the item's edge. At 120 DPI the icon
                // is 20 px wide, so the text starts at X + 22, which is where the icon's right
                // edge ends.
                e.Graphics.DrawString(Items[e.Index].ToString(), objectFont, textColor, e.Bounds.Location.X + icon.Width + 2, e.Bounds.Location.Y);
            }
            // The base call raises the DrawItem event, so external handlers still run after the
            // custom painting.
            base.OnDrawItem(e);
        }

        /// <summary>
        /// Maps DpiX onto size bands: up to 96 gives 16 px, up to 120 gives 20, up to 144 gives 24,
        /// up to 192 gives 32, and anything above gives 40. For example, 144 DPI returns the 24 px
        /// image. A name other than AllCard or Edited returns null.
        /// </summary>
        protected Image getImagePerDPI(string IconName)
        {
            // A temporary Graphics is created only to read the DPI, and it is disposed before
            // returning.
            Graphics g = this.CreateGraphics();
            float dpix = g.DpiX;
            Image img = null;
            if (string.Compare(IconName, "AllCard", true) == 0)
            {
                if (dpix <= 96.0)
                {

                    img = Resources.I_AllCard_16;
                }
                else if (dpix > 96 && dpix <= 120)
                {
                    img = Resources.I_AllCard_20;
                }
                else if (dpix > 120 && dpix <= 144)
                {
                    img = Resources.I_AllCard_24;
                }
                else if (dpix > 144 && dpix <= 192)
                {
                    img = Resources.I_AllCard_32;
                }
                else if (dpix > 192)
                {
                    img = Resources.I_AllCard_40;
                }
            }
            else if (string.Compare(IconName, "Edited", true) == 0)
            {
                if (dpix <= 96.0)
                {

                    img = Resources.I_Edited_16;
                }
                else if (dpix > 96 && dpix <= 120)
                {
                    img = Resources.I_Edited_20;
                }
                else if (dpix > 120 && dpix <= 144)
                {
                    img = Resources.I_Edited_24;
                }
                else if (dpix > 144 && dpix <= 192)
                {
                    img = Resources.I_Edited_32;
                }
                else if (dpix > 192)
                {
                    img = Resources.I_Edited_40;
                }
            }
            g.Dispose();
            return img;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion

    }
}
