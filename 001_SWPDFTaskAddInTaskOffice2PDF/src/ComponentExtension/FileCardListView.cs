/*
 * Draws a list view in which every sub-item shows an icon sized for the screen DPI, followed by
 * its text. The icon is AllCard when the text is in Variables and Edited when it is not.
 * InitializeListView must supply that list before the control paints, because OnDrawSubItem reads
 * it for each sub-item. getImagePerDPI measures the control's horizontal DPI on each call and
 * picks the bitmap band. Selection state recolors an item's first two sub-items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SWPDFTaskAddIn.Task.Office2PDF.ComponentExtension
{
	public class FileCardListView : ListView
	{
		/// <summary>
		/// Text found here gets the AllCard icon and any other text gets Edited. List.Contains
		/// matches exactly, so case must agree.
		/// </summary>
		public List<string> Variables;

		private IContainer components = null;

		public FileCardListView()
		{
			// With owner drawing on, painting goes through OnDrawSubItem and OnDrawColumnHeader
			// below.
			base.OwnerDraw = true;
		}

		public void InitializeListView(List<string> _variables)
		{
			this.Variables = _variables;
		}

		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			Image image;
			if (!this.Variables.Contains(e.SubItem.Text))
			{
				image = this.getImagePerDPI("Edited");
			}
			else
			{
				image = this.getImagePerDPI("AllCard");
			}
			e.DrawBackground();
			e.DrawDefault = false;
			// The icon sits 2 pixels in from the sub-item's top-left corner. The text starts at
			// the left edge plus the icon's width plus 2, so a wider high-DPI icon pushes the text
			// further right.
			e.Graphics.DrawImage(image, e.SubItem.Bounds.Location.X + 2, e.SubItem.Bounds.Location.Y + 2);
			e.Graphics.DrawString(e.SubItem.Text, e.SubItem.Font, new SolidBrush(e.SubItem.ForeColor), (float)(e.SubItem.Bounds.Location.X + image.Width + 2), (float)e.SubItem.Bounds.Location.Y);
			// The text above used ForeColor as it stood before this block, so the colors set below
			// show on the sub-item's next paint. Indexes 0 and 1 require each item to have at
			// least two sub-items.
			e.Item.UseItemStyleForSubItems = false;
			if (!e.Item.Selected)
			{
				e.Item.SubItems[0].BackColor = Color.FromArgb(255, 255, 255);
				e.Item.SubItems[0].ForeColor = Color.FromArgb(0, 0, 0);
				e.Item.SubItems[1].BackColor = Color.FromArgb(255, 255, 255);
				e.Item.SubItems[1].ForeColor = Color.FromArgb(0, 0, 0);
				base.OnDrawSubItem(e);
			}
			else
			{
				e.Item.SubItems[0].BackColor = Color.FromArgb(51, 153, 255);
				e.Item.SubItems[0].ForeColor = Color.FromArgb(255, 255, 255);
				e.Item.SubItems[1].BackColor = Color.FromArgb(51, 153, 255);
				e.Item.SubItems[1].ForeColor = Color.FromArgb(255, 255, 255);
				base.OnDrawSubItem(e);
			}
		}

		/// <summary>
		/// Picks a bitmap band from DpiX: up to 96 gives the _16 resource, up to 120 gives _20, up
		/// to 144 gives _24, up to 192 gives _32, and above that _40. For example, 120 DPI picks
		/// _20 and 125 picks _24. Names compare case-insensitively, and any name other than AllCard
		/// or Edited returns null.
		/// </summary>
		protected Image getImagePerDPI(string IconName)
		{
			Image image = null;
			Graphics graphics = base.CreateGraphics();
			float dpiX = graphics.DpiX;
			if (string.Compare(IconName, "AllCard", true) == 0)
			{
				if (dpiX <= 96f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_AllCard_16;
				}
				else if (dpiX > 96f && dpiX <= 120f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_AllCard_20;
				}
				else if (dpiX > 120f && dpiX <= 144f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_AllCard_24;
				}
				else if (dpiX > 144f && dpiX <= 192f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_AllCard_32;
				}
				else if (dpiX > 192f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_AllCard_40;
				}
			}
			else if (string.Compare(IconName, "Edited", true) == 0)
			{
				if (dpiX <= 96f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_Edited_16;
				}
				else if (dpiX > 96f && dpiX <= 120f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_Edited_20;
				}
				else if (dpiX > 120f && dpiX <= 144f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_Edited_24;
				}
				else if (dpiX > 144f && dpiX <= 192f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_Edited_32;
				}
				else if (dpiX > 192f)
				{
					image = global::SWPDFTaskAddIn.Task.Office2PDF.Properties.Resources.I_Edited_40;
				}
			}
			// The Graphics is needed only to read DpiX and is released before returning.
			graphics.Dispose();
			return image;
		}

		protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
		{
			// Column headers keep the system's own rendering.
			e.DrawDefault = true;
			base.OnDrawColumnHeader(e);
		}

		protected override void Dispose(bool disposing)
		{
			// components is set only by InitializeComponent, so it may still be null here.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
		}
	}
}
