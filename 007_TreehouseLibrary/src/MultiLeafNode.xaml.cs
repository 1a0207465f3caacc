/*
 * Displays one node that summarizes many documents: a total line plus one row per category (parts,
 * weldment cut-list items, attachments), each with an icon and a count. AttachmentCount and
 * CutListItemCount only store values, and the display reads them when DocumentCount is set, so
 * they must be assigned before DocumentCount. Layout depends on clientInterface's
 * NodeConfiguration and its ShowFileImages setting, which also drive MultiNodeWidth and
 * MultiNodeHeight. Clicking the part-count label forwards to ExpandLinkClick.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using TreehouseModel;

namespace TreehouseLibrary
{
	/// <summary>
	/// Multileaf Node.
	/// </summary>
	public partial class MultiLeafNode : UserControl
	{
		#region Member Variables

		private DocumentTypeEnum documentType;
		private CppInterface clientInterface;
		/// <summary>
		/// Total of all documents. The part count is not stored; it is derived from this minus
		/// attachments and cut-list items.
		/// </summary>
		private int documentCount;
        private int attachmentCount;
        private int cutListItemCount;
		
		#endregion

		#region Constructors

		/// <summary>
		/// Event for when the expansion link is clicked.
		/// </summary>
		public event RoutedEventHandler ExpandLinkClick;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="docType">Document type for node.</param>
		/// <param name="clientInterface">Interface for receiving events.</param>
		public MultiLeafNode(DocumentTypeEnum docType, CppInterface clientInterface)
		{
			this.InitializeComponent();

			// Set data context for bindings to "this".
			this.DataContext = this;

			// clientInterface is dereferenced by DocumentCount, MultiNodeWidth and
			// MultiNodeHeight, so those members fail if it was passed as null.
			documentType = docType;
			this.clientInterface = clientInterface;
		}

        #endregion

        #region Public Properties

        public int DocumentCount
        {
            get
            {
                return documentCount;
            }
            set
            {
                documentCount = value;
                // The resource key doubles as the format string; FindResource throws if no
                // resource with that key exists.
                TotalPartsCount.Text = String.Format(Application.Current.FindResource("Total: {0}").ToString(), documentCount);

                if (clientInterface.NodeConfiguration == NodeConfiguration.Portrait)
                {

                    if (clientInterface.VisualTreeViewer.Settings.ShowFileImages)
                    {
                        // Portrait with file images offsets the two labels to 9 and 18 from the
                        // top so they stack; the other branches reset or use a single offset.
                        ReferencesCount.Margin = new Thickness { Left= 0, Top= 9, Right= 0, Bottom= 0};
                        TotalPartsCount.Margin = new Thickness { Left= 0, Top= 18, Right= 0, Bottom= 0};
                    }
                    else
                    {
                        ReferencesCount.Margin = new Thickness { Left= 0, Top= 0, Right= 0, Bottom= 0};
                        TotalPartsCount.Margin = new Thickness { Left=0, Top=0, Right=0, Bottom=0};
                    }
                    
                }
                else
                {
                    ReferencesCount.Margin = new Thickness { Left = 0, Top = 0, Right = 0, Bottom = 0 };
                    TotalPartsCount.Margin = new Thickness { Left = 0, Top = 9, Right = 0, Bottom = 0 };
                }

                // For example, documentCount 10, attachmentCount 3 and cutListItemCount 2 give
                // numParts 5.
                int numParts = documentCount - (attachmentCount + cutListItemCount);
                GroupstackPanel.Children.RemoveRange(1, GroupstackPanel.Children.Count);

                // The parts and cut-list rows appear only for positive counts, while the
                // attachment row below is always added, even when its count is zero.
                if (numParts > 0)
                {
                    AddDocumentCountStackPanel(new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/assemblypart20.png")), numParts, ref GroupstackPanel);
                }
                if (cutListItemCount > 0)
                {
                    AddDocumentCountStackPanel(new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/I_StdWeldmentCutlistItem_20.png")), cutListItemCount, ref GroupstackPanel);    
                }
                AddDocumentCountStackPanel(new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/I_Attachment_20.png")), attachmentCount, ref GroupstackPanel);
            }
        }


        /// <summary>
        /// Setting this does not refresh the display; the new value appears the next time
        /// DocumentCount is set.
        /// </summary>
        public int AttachmentCount
        {
            get
            {
                return attachmentCount;
            }
            set
            {
                attachmentCount = value;
            }
        }

        public int CutListItemCount
        {
            get
            {
                return cutListItemCount;
            }
            set
            {
                cutListItemCount = value;
            }
        }

        /// <summary>
        /// Landscape gives 367 with file images and 217 without; Portrait and every other
        /// configuration give 177.
        /// </summary>
        public Double MultiNodeWidth
        {
            get
            {
                if (clientInterface.NodeConfiguration == NodeConfiguration.Landscape)
                {

                    return clientInterface.VisualTreeViewer.Settings.ShowFileImages ? 367 :  217;
                }
                else
                {
                    return 177.0;
                }
            }
        }

        /// <summary>
        /// Reading this also writes ReferencesCount.Content. In the branch that is neither Portrait
        /// nor Landscape and has no file images, that content becomes the total line and the height
        /// is 36.
        /// </summary>
        public Double MultiNodeHeight
        {
            get
            {
                ReferencesCount.Content = Application.Current.FindResource("References").ToString();

                if (clientInterface.NodeConfiguration == NodeConfiguration.Portrait)
                {
                    return clientInterface.VisualTreeViewer.Settings.ShowFileImages ? 212 : 97;
                }
                else if (clientInterface.NodeConfiguration == NodeConfiguration.Landscape)
                {
                    return 152;
                }
                else
                {
                    if (clientInterface.VisualTreeViewer.Settings.ShowFileImages)
                    {
                        return 150;
                    }
                    ReferencesCount.Content = String.Format(Application.Current.FindResource("Total: {0}").ToString(), documentCount);
                    return 36;
                }
            }
        }

        /// <summary>
        /// Appends a horizontal row holding a 20x20 icon and the count in semibold text to the
        /// given panel. A height of 97 means Portrait without file images, and there the top margin
        /// is dropped. Each MultiNodeHeight read here also resets ReferencesCount.Content.
        /// </summary>
        private void AddDocumentCountStackPanel(ImageSource image, int docCount, ref StackPanel GroupstackPanel)
        {
            StackPanel docCountStackPanel = new StackPanel();
            docCountStackPanel.Orientation = Orientation.Horizontal;
            docCountStackPanel.HorizontalAlignment = HorizontalAlignment.Center;

            Image docImage = new Image()
            {
                Source = image,
                Width = 20,
                Height = 20,
                Stretch = Stretch.UniformToFill,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = MultiNodeHeight == 97 ? new Thickness(9, 0, 0, 0) : new Thickness(9, 9, 0, 0)
            };
            docCountStackPanel.Children.Add(docImage);

            TextBlock docCntTextBlock = new TextBlock()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Foreground = new SolidColorBrush(Colors.Black),
                FontWeight = FontWeights.SemiBold,
                Margin = MultiNodeHeight == 97 ? new Thickness(9, 0, 0, 0) : new Thickness(9, 9, 0, 0),
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 13,
                Text = docCount.ToString()
            };
            docCountStackPanel.Children.Add(docCntTextBlock);

            GroupstackPanel.Children.Add(docCountStackPanel);
        }

		#endregion

		#region Public Methods

		public string DocumentType
		{
			get
			{
				// Converts the stored enum to its string form through
				// DocumentTypes.GetTypeForEnum.
				return DocumentTypes.GetTypeForEnum(documentType);
			}
		}

		#endregion

		#region Private Methods

		private void PartCountLabel_Click(object sender, RoutedEventArgs e)
		{
			// With no subscribers the click is ignored.
			if (ExpandLinkClick != null)
			{
				ExpandLinkClick(this, e);
			}
		}

		#endregion
	}


}
