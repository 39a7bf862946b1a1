// Stand-in for IIS's Microsoft.Web.Administration: elements and collections of
// applicationHost.config, each over one XML element.
namespace Microsoft.Web.Administration
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    public class ConfigurationElement
    {
        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; }

        /// <summary>
        /// Attribute values are stored as text; a missing one reads null. Names match ignoring case.
        /// </summary>
        public object this[string attributeName]
        {
            get { return FindAttribute(attributeName)?.Value; }
            set
            {
                var text = Convert.ToString(value, CultureInfo.InvariantCulture);
                var attribute = FindAttribute(attributeName);
                if (attribute == null)
                {
                    Element.Add(new XAttribute(attributeName, text));
                }
                else
                {
                    attribute.Value = text;
                }
            }
        }

        public ConfigurationElementCollection GetCollection(string collectionName)
        {
            return new ConfigurationElementCollection(Child(Element, collectionName));
        }

        private XAttribute FindAttribute(string name)
        {
            return Element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Follows a path such as "system.webServer/fastCgi" down from parent, adding what is missing.
        /// </summary>
        internal static XElement Child(XElement parent, string path)
        {
            foreach (var name in path.Split('/'))
            {
                var child = parent.Element(name);
                if (child == null)
                {
                    child = new XElement(name);
                    parent.Add(child);
                }
                parent = child;
            }
            return parent;
        }
    }

    /// <summary>
    /// The child elements of one XML element, each seen as a T.
    /// </summary>
    public class ConfigurationElementCollectionBase<T> : ConfigurationElement, IEnumerable<T> where T : ConfigurationElement
    {
        private readonly Func<XElement, T> wrap;

        internal ConfigurationElementCollectionBase(XElement element, Func<XElement, T> wrap) : base(element)
        {
            this.wrap = wrap;
        }

        public int Count
        {
            get { return Element.Elements().Count(); }
        }

        public T this[int index]
        {
            get { return wrap(Element.Elements().ElementAt(index)); }
        }

        /// <summary>
        /// A new element outside the collection until Add.
        /// </summary>
        public T CreateElement(string elementTagName)
        {
            return wrap(new XElement(elementTagName));
        }

        public void Add(T element)
        {
            Element.Add(element.Element);
        }

        public void Remove(T element)
        {
            element.Element.Remove();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Element.Elements().Select(wrap).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationElementCollection : ConfigurationElementCollectionBase<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement element) : base(element, e => new ConfigurationElement(e))
        {
        }
    }
}
