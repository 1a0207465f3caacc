/*
 * Two static, application-wide lookup tables keyed by string: one maps keys to DocumentNode
 * objects, the other to CustomExpanderItem entries. In both, the first value added for a key wins,
 * later adds with the same key are ignored, and lookups of unknown keys return null instead of
 * throwing.
 */
using System.Collections.Generic;
using TreehouseModel;

namespace TreehouseLibrary
{
    public static class ExpanderItemsNodeLookup
    {
        public static Dictionary<string, DocumentNode> ExpanderItemsNodes = new Dictionary<string, DocumentNode>();

        public static void AddNode(string key, DocumentNode node)
        {
            // Entries are never replaced or removed here, so a key keeps pointing at the first
            // node registered for it.
            if (!(ExpanderItemsNodes.ContainsKey(key)))
                ExpanderItemsNodes.Add(key, node);
        }

        public static DocumentNode GetNode(string key)
        {
            if (ExpanderItemsNodes.ContainsKey(key)) return ExpanderItemsNodes[key];

            return null;
        }
    }

    public static class ExpanderItemsLookup
    {
        public static Dictionary<string, CustomExpanderItem> ExpanderItemsCallbacks = new Dictionary<string, CustomExpanderItem>();

        /// <summary>
        /// Adds a key to the Callbacks lookup table with CustomExpanderItem type
        /// </summary>
        public static void AddExpanderItemsCallback(string key, CustomExpanderItem item)
        {
            if (!(ExpanderItemsCallbacks.ContainsKey(key)))
                ExpanderItemsCallbacks.Add(key, item);
        }

        /// <summary>
        /// Gets item from the Callbacks lookup table with key
        /// </summary>
        public static CustomExpanderItem GetExpanderItemsCallback(string key)
        {
            if (ExpanderItemsCallbacks.ContainsKey(key)) return ExpanderItemsCallbacks[key];

            return null;
        }
    }
}
