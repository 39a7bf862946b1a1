// Stand-in for IIS's Microsoft.Web.Administration: the configuration store is the file
// applicationHost.config beside the running program. No web server runs here.
namespace Microsoft.Web.Administration
{
    using System;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Loads applicationHost.config (an empty configuration when the file is absent) when it is
    /// first used. CommitChanges writes it back, so a ServerManager used later sees what was
    /// committed.
    /// </summary>
    public class ServerManager : IDisposable
    {
        private readonly string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config");
        private XDocument document;

        private XDocument Document
        {
            get { return document ?? (document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("configuration"))); }
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(ConfigurationElement.Child(Document.Root, "system.applicationHost/sites")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(Document.Root);
        }

        public void CommitChanges()
        {
            Document.Save(path);
        }

        public void Dispose()
        {
        }
    }
}
