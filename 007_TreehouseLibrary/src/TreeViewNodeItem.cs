/*
 * Holds one row of the tree view: its document node, quantity, destination folder, custom property
 * values, the brushes that color its cells, and child rows in SubItems. It implements
 * INotifyPropertyChanged, but of its setters only Quantity raises the event. EditableTextBlock
 * cells store themselves in EditableQuantity and EditableDestinationFolderPath when their template
 * is applied, which gives the row a handle to its editors.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TreehouseLibrary
{
    using System; //using directive brings in namespaces 
    using System.ComponentModel; //namespace for INotifyPropertyChanged
    using System.Windows.Media;
    using System.Collections.ObjectModel;
    using TreehouseModel;

    // Represents a node in the TreeView and implements INotifyPropertyChanged to notify the
    // treeview of changes. It also has all the properties of an item in the row in TreeView.  
    public class TreeViewNodeItem : INotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Zero means no quantity and is shown as an empty string through Quantity.
        /// </summary>
        public long quantity;
        /// <summary>
        /// Destination path text starts gray and turns black once CanEditFolderPath is set to true.
        /// </summary>
        SolidColorBrush destinationPathForegroundColor = Brushes.Gray;
        SolidColorBrush quantityForegroundColor = Brushes.Black;
        SolidColorBrush documentNameForegroundColor = Brushes.Black;
        bool canEditQuantity = true;
        string destinationFolderPath;
        DocumentNode node;
        bool canEditFolderPath;

        public EditableTextBlock EditableQuantity;
        public EditableTextBlock EditableDestinationFolderPath;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        #region INotifyPropertyChanged Member
        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when there are no
        /// subscribers. Because it is public, other code can announce changes to properties that
        /// don't raise it themselves.
        /// </summary>
        public void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// These lists start empty. The copy constructor shares them with the source row instead of
        /// creating new ones.
        /// </summary>
        public List<CustomProperty> NewAddedCustomProperties = new List<CustomProperty>();
        public List<CustomProperty> NewAddedConfigProperties = new List<CustomProperty>();

        public ChildComponent CorrespondingChildComponent { get; set; }
        public TreeViewNodeItem()
        {
            this.SubItems = new ObservableCollection<TreeViewNodeItem>();
        }

        /// <summary>
        /// Copies a row shallowly: arrays, lists, SubItems and the node are shared with the source.
        /// ParentNode comes from ExportToMultipleFolders.currentSelectedNode, not from the source.
        /// </summary>
        public TreeViewNodeItem(TreeViewNodeItem item)
        {
            this.ActiveConfiguration = item.ActiveConfiguration;
            this.CanEditQuantity = item.CanEditQuantity;
            this.CustomProperties = item.CustomProperties;
            this.DestinationFolderPath = item.DestinationFolderPath;
            this.DocumentType = item.DocumentType;
            this.DocumentNameForegroundColor = item.DocumentNameForegroundColor;
            this.FoundIn = item.FoundIn;
            // Node is assigned after DocumentNameForegroundColor, so a save-as-new node turns the
            // name green whatever color the source had.
            this.Node = item.Node;
            this.NodeName = item.NodeName;
            this.ParentNode = ExportToMultipleFolders.currentSelectedNode;
            this.quantity = item.quantity;
            this.SubItems = item.SubItems;
            this.CanEditFolderPath = item.CanEditFolderPath;
            this.CorrespondingChildComponent = item.CorrespondingChildComponent;
            // Copied after CanEditFolderPath so that the source's path color overrides the black
            // that setter applies.
            this.DestinationPathForegroundColor = item.DestinationPathForegroundColor;
            this.QuantityForegroundColor = item.QuantityForegroundColor;
            this.GrayedOutCells = item.GrayedOutCells;
            this.IsShowActiveConfig = item.IsShowActiveConfig;
            this.NewAddedCustomProperties = item.NewAddedCustomProperties;
            this.NewAddedConfigProperties = item.NewAddedConfigProperties;
        }




        public bool CanEditFolderPath
        {
            get
            {
                return canEditFolderPath;
            }
            set
            {
                canEditFolderPath = value;
                // Setting false leaves the color as it is, so a path that turned black stays
                // black.
                if (canEditFolderPath == true)
                    DestinationPathForegroundColor = Brushes.Black;

            }
        }
        public bool CanEditQuantity
        {
            get
            {
                return canEditQuantity;
            }
            set
            {
                canEditQuantity = value;
            }
        }

        public Visibility IsShowActiveConfig
        {
            get;
            set;
        }
        public string Quantity
        {
            get
            {
                // For example, 0 gives "" and 12 gives "12".
                return quantity == 0 ? string.Empty : quantity.ToString();
            }
            set
            {
                // Text that doesn't parse as a 32-bit integer, such as "abc" or "3000000000",
                // leaves quantity unchanged and raises no notification. "0" does parse, and it
                // clears the displayed value.
                int quantityValue = 0;
                if (Int32.TryParse(value, out quantityValue))
                {
                    quantity = quantityValue;
                    this.Notify("Quantity");
                }
            }
        }
        public DocumentNode Node
        {
            get
            {
                return node;
            }
            set
            {
                // The setter reads IsSaveAsNewDoc, so it needs a non-null node. It can turn the
                // name green but never sets it back to black.
                node = value;

                if (node.IsSaveAsNewDoc)
                {
                    DocumentNameForegroundColor = Brushes.Green;
                }

            }
        }
        public DocumentNode ParentNode { get; set; }
        public string[] CustomProperties { get; set; }
        public SolidColorBrush[] GrayedOutCells { get; set; }
        public string FoundIn { get; set; }
        public string DestinationFolderPath
        {
            get
            {
                return destinationFolderPath;
            }
            set
            {
                destinationFolderPath = value;
            }
        }
        public string DocumentType { get; set; }
        public string NodeName { get; set; }
        public SolidColorBrush DocumentNameForegroundColor
        {
            get
            {
                return documentNameForegroundColor;
            }
            set
            {
                documentNameForegroundColor = value;
            }
        }

        public SolidColorBrush DestinationPathForegroundColor
        {
            get
            {
                return destinationPathForegroundColor;
            }
            set
            {
                destinationPathForegroundColor = value;
            }
        }
        public SolidColorBrush QuantityForegroundColor
        {
            get
            {
                return quantityForegroundColor;
            }
            set
            {
                quantityForegroundColor = value;
            }
        }
        public string ActiveConfiguration { get; set; }
        public ObservableCollection<TreeViewNodeItem> SubItems { get; set; }
        #endregion
    }
}
