// Stand-in for IIS's Microsoft.Web.Administration: the configuration store is the file
// applicationHost.config beside the running program. No web server runs here.
namespace Microsoft.Web.Administration
{
    using System;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Loads applicationHost.config (an empty configuration when the file is absent).
    /// CommitChanges writes it back, so a ServerManager made later sees what was committed.
    /// </summary>
    public class ServerManager : IDisposable
    {
        private readonly string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config");
        private readonly XDocument document;

        public ServerManager()
        {
            document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("configuration"));
            Sites = new SiteCollection(ConfigurationElement.Child(document.Root, "system.applicationHost/sites"));
        }

        public SiteCollection Sites { get; }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(document.Root);
        }

        public void CommitChanges()
        {
            document.Save(path);
        }

        public void Dispose()
        {
        }
    }
}
