/*
 * Abstract WPF base for a drawn sub-tree of nodes: it declares the layout, connector, collapse,
 * copy and representation operations that concrete trees implement, and supplies shared drawing
 * resources. Connector pens and the configuration brush are built lazily on first access and held
 * in static fields, so every sub-tree shares one instance of each. Cached single-instance width
 * and height are kept per display mode, chosen by whether the top tree's view settings show
 * configuration names, so switching that setting selects a separate cached value instead of
 * overwriting the other. A set of side controls is also held, from which RemoveSideControl takes
 * entries.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using TreehouseModel;
using TreehouseObjectLib;

namespace TreehouseLibrary
{
    public abstract class VisualSubTree : FrameworkElement
    {
        /// <summary>
        /// This is TreehouseModel's HashSet type, not the System.Collections.Generic one.
        /// </summary>
        protected TreehouseModel.HashSet<UIElement> sideControls = new TreehouseModel.HashSet<UIElement>();

        public const double LevelSpacing = 40;
        /// <summary>
        /// Stays null until ConnectorPen is first read, then the same solid black pen is returned
        /// for all sub-trees.
        /// </summary>
        static Pen connectorPen = null;
        protected static Pen ConnectorPen
        {
            get
            {
                if (connectorPen == null)
                {
                    connectorPen = new Pen(Brushes.Black, 1.0);
                }
                return connectorPen;
            }
        }

        protected static Color ConfigConnectorColor
        {
            get
            {
                // Opaque green (R 85, G 180, B 0, alpha 255); being a struct, a new value is
                // returned on each read, and it needs no caching.
                return new Color() { R = 85, G = 180, B = 0, A = 255 };
            }
        }

        static SolidColorBrush configConnectorBrush = null;
        protected static SolidColorBrush ConfigConnectorBrush
        {
            get
            {
                if (configConnectorBrush == null)
                {
                    configConnectorBrush = new SolidColorBrush(ConfigConnectorColor);
                }
                return configConnectorBrush;
            }
        }

        static Pen configConnectorPen = null;
        protected static Pen ConfigConnectorPen
        {
            get
            {
                if (configConnectorPen == null)
                {
                    configConnectorPen = new Pen(ConfigConnectorBrush, 1.0);
                    // The dash pattern sets configuration connectors apart from the solid black
                    // lines drawn with ConnectorPen.
                    configConnectorPen.DashStyle = DashStyles.Dash;
                }
                return configConnectorPen;
            }
        }

        /// <summary>
        /// The values index the two-slot size arrays: WithConfigName is slot 0 and
        /// WithoutConfigName is slot 1.
        /// </summary>
        protected enum InstanceHeight { WithConfigName, WithoutConfigName }

        /// <summary>
        /// Both accessors go through TopTree.ParentView.Settings, so TopTree must resolve before
        /// this is used. For example, with ShowConfigNames true, setting 30 stores it in slot 0 and
        /// leaves slot 1 unchanged.
        /// </summary>
        protected double SingleInstanceHeight
        {
            get
            {
                if (this.TopTree.ParentView.Settings.ShowConfigNames)
                {
                    return singleInstanceHeight[(int)InstanceHeight.WithConfigName];
                }
                else
                {
                    return singleInstanceHeight[(int)InstanceHeight.WithoutConfigName];
                }
            }
            set
            {
                if (this.TopTree.ParentView.Settings.ShowConfigNames)
                {
                    singleInstanceHeight[(int)InstanceHeight.WithConfigName] = value;
                }
                else
                {
                    singleInstanceHeight[(int)InstanceHeight.WithoutConfigName] = value;
                }
            }
        }
        /// <summary>
        /// Both slots start at -1.0 until a value is assigned for that display mode.
        /// </summary>
        protected double[] singleInstanceHeight = new double[] { -1.0, -1.0 };

        /// <summary>
        /// The slot is chosen the same way as for SingleInstanceHeight, reusing the InstanceHeight
        /// indices for widths.
        /// </summary>
        protected double SingleInstanceWidth
        {
            get
            {
                if (this.TopTree.ParentView.Settings.ShowConfigNames)
                {
                    return singleInstanceWidth[(int)InstanceHeight.WithConfigName];
                }
                else
                {
                    return singleInstanceWidth[(int)InstanceHeight.WithoutConfigName];
                }
            }
            set
            {
                if (this.TopTree.ParentView.Settings.ShowConfigNames)
                {
                    singleInstanceWidth[(int)InstanceHeight.WithConfigName] = value;
                }
                else
                {
                    singleInstanceWidth[(int)InstanceHeight.WithoutConfigName] = value;
                }
            }
        }
        protected double[] singleInstanceWidth = new double[] { -1.0, -1.0 };

    #region - Abstracts -

        public abstract List<OffsetWidth> LevelOffsetWidths { get; }

        /// <summary>
        /// Causes the sub-tree to recalculate it's size and re-position child elements
        /// </summary>
        public abstract void InvalidateSubTree();

        public enum LayoutLocation { CENTER, TOP_CENTER, TOP_LEFT, BOTTOM_CENTER, BOTTOM_LEFT }

        /// <summary>
        /// Returns a location for the VisualSubTree based on arguments
        /// </summary>
        /// <param name="location">CENTER, TOP_CENTER, TOP_LEFT, BOTTOM_CENTER, BOTTOM_LEFT</param>
        public abstract Point GetLayoutPoint(LayoutLocation location);

        public abstract OffsetWidth HorizontalBounds { get; }

        /// <summary>
        /// Returns the tree positionally above this VisualSubTree
        /// </summary>
        public abstract VisualTree TopTree { get; }

        public abstract ParentSubTree ParentTree { get; }

        public abstract bool NodeIsAlreadyAChild(VisualTreeNode vtn);

        public abstract bool ExistingFileIsAlreadyAChild(string filename);

        public abstract void UpdateToolTips();

        public abstract Point TopConnectorPoint { get; }

        public abstract void AddSideControl(UIElement ue);

        /// <summary>
        /// Recursive method - Checks if each child component has a representation. If a 
        /// ChildComponent does not have a representation, it is added as an 
        /// ExpandedChildTree.
        /// </summary>
        /// <returns>True if a representation was added, false if already there</returns>
        public abstract bool AddRepresentationOfComponent(Configuration componentConfig, ChildComponent component, ref VisualSubTree subTreeOut, bool addCollapsed);

        public abstract void SetDisconnected();

        public abstract void SetCollapsedAtParent();

        public abstract void SetExpandedAtParent();

        /// <summary>
        /// Causes each VisualTreeNode in this tree to recalculate its own OffsetWidths for 
        /// its own Children collection - including the current node
        /// </summary>
        public abstract void InvalidateBranch();

        public abstract void PopulateNavigatorRep(GeometryGroup gg, Point offset, double zoom);

    #endregion

        /// <summary>
        /// Virtual
        /// Gets-Sets
        /// </summary>
        public virtual bool Collapsed { get; set; }

        /// <summary>
        /// The base does nothing; a subtype must override it for the call to have any effect.
        /// </summary>
        public virtual void ExpandAll() { }

        public virtual void CollapseAll() {}

        public Point Location { get; set; }

        /// <summary>
        /// The base returns null, so a copy is produced only by a subtype that overrides this.
        /// </summary>
        public virtual VisualSubTree CopySubTree(bool keepInstanceCount, ParentSubTree parentCopy) {
            return null;
        }

        /// <summary>
        /// This only removes the element from the sideControls set.
        /// </summary>
        public void RemoveSideControl(UIElement ue)
        {
            sideControls.Remove(ue);
        }

        /// <summary>
        /// Protected, so only derived sub-tree types can construct an instance.
        /// </summary>
        protected VisualSubTree()
        {
        }
    }

    
}
