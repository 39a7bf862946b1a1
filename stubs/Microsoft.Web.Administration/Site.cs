// Stand-in for IIS's Microsoft.Web.Administration: the sites of applicationHost.config and
// their bindings. Stop and Start change nothing, since no web server runs here.
namespace Microsoft.Web.Administration
{
    using System.Linq;
    using System.Xml.Linq;

    public class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(XElement element) : base(element, e => new Site(e))
        {
        }

        /// <summary>
        /// The site of that name, or null when there is none.
        /// </summary>
        public new Site this[string name]
        {
            get { return this.FirstOrDefault(s => s.Name == name); }
        }

        /// <summary>
        /// A site serving physicalPath at its root, with one http binding "*:port:".
        /// </summary>
        public Site Add(string name, string physicalPath, int bindingPort)
        {
            var site = CreateElement("site");
            site["name"] = name;
            site.Element.Add(new XElement("application", new XAttribute("path", "/"),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))));
            var binding = site.Bindings.CreateElement("binding");
            binding["protocol"] = "http";
            binding["bindingInformation"] = "*:" + bindingPort + ":";
            site.Bindings.Add(binding);
            Add(site);
            return site;
        }
    }

    public class Site : ConfigurationElement
    {
        internal Site(XElement element) : base(element)
        {
        }

        public string Name
        {
            get { return (string)this["name"]; }
        }

        public ConfigurationElementCollectionBase<Binding> Bindings
        {
            get { return new ConfigurationElementCollectionBase<Binding>(Child(Element, "bindings"), e => new Binding(e)); }
        }

        public bool ServerAutoStart
        {
            set { this["serverAutoStart"] = value; }
        }

        public void Stop()
        {
        }

        public void Start()
        {
        }
    }

    public class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element)
        {
        }
    }
}
