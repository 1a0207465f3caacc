using TreehouseModel;

namespace TreehouseLibrary
{
    /// <summary>
    /// Pairs a component configuration with its drawn sub-tree and gives a sort key for ordering
    /// siblings.
    /// </summary>
    public class ComponentTree
    {
        public Configuration componentConfig;
        public VisualSubTree tree;
        public bool isGroup;
        public DocumentTypeEnum treeType;

        public ComponentTree(Configuration componentConfig, VisualSubTree tree, bool isGroup, DocumentTypeEnum treeType)
        {
            this.componentConfig = componentConfig;
            this.tree = tree;
            this.isGroup = isGroup;
            this.treeType = treeType;
        }

        /// <summary>
        /// Non-group items sort first, from 0 to 3 in the order Part, Assembly,
        /// Attachment, WeldmentCutList. Groups of the same types follow, from 4 to 7, and any other type
        /// sorts last at 8. For example, an Attachment group gets 6 and goes after a plain WeldmentCutList,
        /// which gets 3.
        /// </summary>
        public int Order
        {
            get
            {
                switch (treeType)
                {
                    default:
                        return 8;
                    case DocumentTypeEnum.Part:
                        if (isGroup)
                            return 4;
                        return 0;
                    case DocumentTypeEnum.Assembly:
                        if(isGroup) 
                            return 5;
                        return 1;
                    case DocumentTypeEnum.Attachment:
                        if(isGroup)
                            return 6;
                        return 2;
                    case DocumentTypeEnum.WeldmentCutList:
                        if(isGroup)
                            return 7;
                        return 3;
                }
            }
        }
    }
}
