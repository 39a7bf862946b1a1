// Stand-in for IIS's Microsoft.Web.Administration: sections of applicationHost.config, global
// or under <location path="site">.
namespace Microsoft.Web.Administration
{
    using System.Linq;
    using System.Xml.Linq;

    public class Configuration
    {
        private readonly XElement root;

        internal Configuration(XElement root)
        {
            this.root = root;
        }

        /// <summary>
        /// The section at a path such as "system.webServer/fastCgi", created when the file lacks it.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            return new ConfigurationSection(ConfigurationElement.Child(root, sectionPath), null);
        }

        /// <summary>
        /// The section as it stands for one site, in that site's location element.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            var location = root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == locationPath);
            if (location == null)
            {
                location = new XElement("location", new XAttribute("path", locationPath));
                root.Add(location);
            }
            return new ConfigurationSection(ConfigurationElement.Child(location, sectionPath), location);
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        private readonly XElement location;

        internal ConfigurationSection(XElement element, XElement location) : base(element)
        {
            this.location = location;
        }

        /// <summary>
        /// Whether a site's own web.config may override the section, stored on its location.
        /// </summary>
        public OverrideMode OverrideMode
        {
            set { location.SetAttributeValue("overrideMode", value.ToString()); }
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }
    }

    public enum OverrideMode
    {
        Allow
    }
}
