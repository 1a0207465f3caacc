/*
 * Stores string values grouped into named sets, read as metaset, then property, then value, and
 * saves them to XML and loads them back. SetValue creates a set the first time it is used.
 * GetValue returns null when either the set or the property is missing. Save writes a root element
 * with one child per set and one grandchild per property. Load rebuilds the whole container from a
 * file with that shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SW.Common
{
    public class Metadata
    {
        public Dictionary<string, Dictionary<string, string>> container;

        public Metadata()
        {
            container = new Dictionary<string, Dictionary<string, string>>();
        }

        public void Clear()
        {
            container.Clear();
        }

        public string GetValue(string metaset, string property)
        {
            try
            {
                if (!container.ContainsKey(metaset))
                    return null;
                Dictionary<string, string> m = container[metaset];
                if (m.ContainsKey(property))
                    return m[property];
                return null;
            }
            catch (KeyNotFoundException e)
            {
                throw new InvalidOperationException("Metadata: requested metaset/property does not exist " + metaset + "/" + property,e );
            }
        }

        public void SetValue(string metaset, string property, string value)
        {
            if( !container.ContainsKey(metaset))
                container.Add(metaset, new Dictionary<string, string>());
            // Assigning through the indexer overwrites an existing value instead of throwing on a
            // duplicate.
            container[metaset][property] = value;
        }

        public void Save(string fullName)
        {
            // Set and property names become XML element names, so each one must be a valid XML
            // name or XElement throws.
            XElement xRoot =
                new XElement("root",
                    from kv in container
                    select new XElement(kv.Key,
                        from kv1 in kv.Value
                        select new XElement(kv1.Key, kv1.Value)));
            xRoot.Save(fullName);
        }

        public void Load(string fullName)
        {
            XElement xRoot = XElement.Load(fullName);
            // The old container is replaced only after the file has been parsed, so a failed load
            // keeps the earlier data.
            container = new Dictionary<string, Dictionary<string, string>>();
            foreach (XElement x in xRoot.Elements())
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                foreach (XElement x1 in x.Elements())
                {
                    // Add throws when one set has two children with the same name, unlike
                    // SetValue, which overwrites.
                    dict.Add(x1.Name.LocalName, x1.Value);
                }
                container.Add(x.Name.LocalName, dict);
            }
        }




    }

}
