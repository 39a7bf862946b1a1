/*
 * Reconfigures IIS from settings.ini beside the executable. The constructor parses the file,
 * checks the site folder and host name, then removes any existing site with the configured name
 * and the FastCGI application with the configured path, keeping selected environment variables of
 * that application. When the window loads, LoadProcess recreates the site with http and https
 * bindings and a web.config that routes requests to FastCGI, then registers a new FastCGI
 * application with variables from settings, kept values and defaults. KeepEnv and HasCgi are
 * written during cleanup and read during configuration, so cleanup must run first.
 */
namespace Edit_Python_IIS_Configurator
{
    using Microsoft.Web.Administration;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.IO;
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Progress display bound to this window; LoadProcess sets its step count before the first
        /// NextProgress call.
        /// </summary>
        private ProgressPage pp;
        /// <summary>
        /// Parsed settings, filled once by ReadINI, mapping section name to key/value pairs. Keys
        /// and values are the untrimmed text on either side of the first '=' on a line. Sections
        /// read here are site (name, path, host, port, portssl), cgi (fullpath, argument) and env,
        /// where each pair becomes an environment variable.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> ini;
        /// <summary>
        /// Set in the constructor before the first Log call, to epics.log in the executable's
        /// folder.
        /// </summary>
        private string LogPath;

        /// <summary>
        /// Appends one timestamped line per call. Any write failure is swallowed, so logging never
        /// interrupts configuration or the error paths that log before showing a message.
        /// </summary>
        private void Log(string message)
        {
            try
            {
                File.AppendAllText(
                    LogPath,
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}"
                );
            }
            catch { /* silent */ }
        }

        /// <summary>
        /// Cleared by CleanCGI when the fastCgi section cannot be read. LoadProcess then still
        /// creates the site but skips FastCGI configuration.
        /// </summary>
        private bool HasCgi = true;
        /// <summary>
        /// Set false by any failed settings check or cleanup. Window_Loaded then shuts down without
        /// changing IIS.
        /// </summary>
        private bool Start = true;
        /// <summary>
        /// Name prefixes that CleanCGI uses to choose which variables of the old FastCGI
        /// application go into KeepEnv; these tests are case-sensitive.
        /// </summary>
        private string BeginEnv = "MEDIAN_";
        private string BeginEnvFetcher = "DATAFETCHER_";
        private string BeginEnvWs = "WS_";
        /// <summary>
        /// Variables taken from the FastCGI application that CleanCGI removes, read later by
        /// ConfigCGI. When it is not empty, its values replace settings values of the same name and
        /// the fixed defaults are not written.
        /// </summary>
        private Dictionary<string, string> KeepEnv = new Dictionary<string, string>();

        public MainWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;


            pp = new ProgressPage(this);
            // The CodeBase URI of the entry assembly is turned into a local file path; its parent
            // folder holds both settings.ini and epics.log.
            var currentExePath = Directory.GetParent(new Uri(Assembly.GetEntryAssembly().GetName().CodeBase).LocalPath).FullName;
            LogPath = Path.Combine(currentExePath, "epics.log");
            Log("--- Epics started ---");
            ini = ReadINI();
            // Empty means the file is missing or has no key=value line; an "unknown" section means
            // keys appeared before the first header.
            if (ini.Count == 0 || ini.ContainsKey("unknown"))
            {
                MessageBox.Show("Le fichier de paramètre est inexistant ou corrompus.\nMerci de mettre en place le fichier de paramètre : settings.ini", "Erreur Paramètre");
                Start = false;
            }
            // These checks run only when a site section exists. Each failure shows its own
            // message, so several messages can appear in turn.
            if (ini.ContainsKey("site") && !Directory.Exists(ini["site"]["path"]))
            {
                MessageBox.Show("Le dossier Median Web n'existe pas", "Erreur dossier");
                Start = false;
            }

            if (ini.ContainsKey("site") && (ini["site"]["host"] == null | ini["site"]["host"] == ""))
            {
                MessageBox.Show("Vous n'avez pas fournis de nom d'hote.\nLa configuration est impossible", "Erreur Paramètre");
                Start = false;
            }

            // Cleanup runs here, before the window loads, so KeepEnv and HasCgi are set before
            // LoadProcess reads them.
            if (Start)
            {
                try
                {
                    Log("Cleaning existing IIS config");
                    CleanConfig();
                    Log("Cleanup done");
                }
                catch (Exception ex)
                {
                    // Every exception from cleanup ends here with the administrator message,
                    // including a missing settings key and the access error that CleanSite
                    // rethrows.
                    Log($"Cleanup failed: {ex}");
                    MessageBox.Show("Epics must be launched as Administrator !", "Error");
                    Start = false;
                }
            }
        }

        /// <summary>
        /// Exceptions from LoadProcess have to be caught here, because an async void handler has no
        /// caller to receive them.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Start)
            {
                try
                {
                    await LoadProcess();
                }
                catch (Exception ex)
                {
                    Log($"LoadProcess failed: {ex}");
                    MessageBox.Show("Une erreur est survenue :\n" + ex.Message + "\n\nConsultez epics.log pour les détails.", "Erreur");
                    System.Windows.Application.Current.Shutdown();
                }
            }
            else
            {
                // With Start false, the application closes as soon as the window has loaded, after
                // any messages from the constructor.
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Removes the site called Name and the web.config in its folder, then commits. When no
        /// such site exists nothing is touched, and CreateWebConfig later overwrites any web.config
        /// left there.
        /// </summary>
        private void CleanSite(string Name, string Path)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    if (serverManager.Sites[Name] != null)
                    {
                        Site site = serverManager.Sites[Name];
                        serverManager.Sites.Remove(site);
                        // The file is deleted before CommitChanges, so it stays deleted even if
                        // the commit fails.
                        if (File.Exists(Path + "\\web.config"))
                        {
                            File.Delete(Path + "\\web.config");
                        }
                        serverManager.CommitChanges();
                    }
                }
            }
            catch (System.UnauthorizedAccessException)
            {
                // Access denial is rethrown as a plain Exception; the constructor catches every
                // exception type either way.
                throw new Exception("Please launch in admin mode");
            }
        }
        /// <summary>
        /// Finds the first fastCgi application whose fullpath equals FullPath exactly, copies
        /// selected environment variables into KeepEnv, then removes that application and commits.
        /// With no match nothing changes and KeepEnv stays empty, so ConfigCGI later writes the
        /// fixed defaults.
        /// </summary>
        private void CleanCGI(string FullPath)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                int ConfigIndex = 0;
                Microsoft.Web.Administration.Configuration config = serverManager.GetApplicationHostConfiguration();
                // Replaced by the fastCgi section below. If that lookup throws, HasCgi becomes
                // false and this value is never used.
                ConfigurationSection fastCgiElement = config.GetSection("appSettings");
                try
                {
                    fastCgiElement = config.GetSection("system.webServer/fastCgi");
                }
                catch (COMException)
                {
                    // A COMException from the fastCgi lookup is treated as the CGI module being
                    // absent.
                    HasCgi = false;
                    MessageBox.Show("Le module CGI n'est pas installée !", "Erreur CGI");
                }
            

                if (HasCgi)
                {
                    ConfigurationElementCollection applicationCollection = fastCgiElement.GetCollection();

                    // After a match the method removes that application and returns, so the
                    // collection is never changed while this loop still walks it.
                    while (ConfigIndex < applicationCollection.Count)
                    {
                        if ((string)applicationCollection[ConfigIndex]["fullpath"] == FullPath)
                        {
                            ConfigurationElement application = applicationCollection[ConfigIndex];
                            ConfigurationElementCollection transferVariablesCollection = application.GetCollection("environmentVariables");

                            foreach (ConfigurationElement environment in transferVariablesCollection)
                            {
                                var name = environment["name"].ToString();
                                // MEDIAN_MQTT_ names are never kept, in any case, and ConfigCGI
                                // also drops them from settings, so they do not appear in the new
                                // application.
                                if (!name.StartsWith("MEDIAN_MQTT_", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The names kept are the three SERVER_MODE names in any case,
                                    // names starting with MEDIAN_, DATAFETCHER_, WS_, SENTRY_ or
                                    // WSGI_, and exactly REPORTING_FOLDER. For example,
                                    // MEDIAN_DB_PASS is kept and PATH is not. No name passes two
                                    // of these tests, so each variable is added at most once.
                                    if (name.Equals("SERVER_MODE", StringComparison.OrdinalIgnoreCase) ||
                                        name.Equals("SERVER_MODE_TEXT", StringComparison.OrdinalIgnoreCase) ||
                                        name.Equals("SERVER_MODE_COLOR", StringComparison.OrdinalIgnoreCase))
                                    {
                                        KeepEnv.Add(name, environment["value"].ToString());
                                    }
                                    if (name.StartsWith(BeginEnv))
                                    {
                                        KeepEnv.Add(name, environment["value"].ToString());
                                    }
                                    if (name.StartsWith(BeginEnvFetcher))
                                    {
                                        KeepEnv.Add(name, environment["value"].ToString());
                                    }
                                    if (name.StartsWith(BeginEnvWs))
                                    {
                                        KeepEnv.Add(name, environment["value"].ToString());
                                    }
                                    if (name.StartsWith("SENTRY_"))
                                    {
                                        KeepEnv.Add(name, environment["value"].ToString());
                                    }
                                    if (name.StartsWith("WSGI_"))
                                    {
                                        KeepEnv.Add(name, environment["value"].ToString());
                                    }
                                    if (name == "REPORTING_FOLDER")
                                    {
                                        KeepEnv.Add(name, environment["value"].ToString());
                                    }
                                }
                            }

                            // Only this first match is removed; the return skips any later entry
                            // with the same fullpath.
                            applicationCollection.Remove(application);
                            serverManager.CommitChanges();
                            return;
                        }
                        ConfigIndex++;
                    }
                }
            
            }
        }
        /// <summary>
        /// Needs site name, site path and cgi fullpath. A missing section or key throws, and the
        /// constructor then stops the run. The site is removed before the FastCGI application.
        /// </summary>
        private void CleanConfig()
        {
            CleanSite(ini["site"]["name"], ini["site"]["path"]);
            CleanCGI(ini["cgi"]["fullpath"]);
        }

        /// <summary>
        /// Each step runs through Dispatcher.Invoke inside Task.Run, so the work itself runs on the
        /// UI thread, where ProgressPage may touch controls, while this method awaits it. Each step
        /// finishes before the next one starts.
        /// </summary>
        private async Task<string> LoadProcess()
        {
            // Ten steps of 10 percent each. With the site, cgi and env sections present and CGI
            // installed there are exactly ten NextProgress calls: four for the site (two inside
            // CreateSite), five for FastCGI (three inside ConfigCGI) and one at the end, reaching
            // 100.
            pp.LoadProgressBar(10);
            // Waits 1.5 seconds before the first IIS change.
            await Task.Delay(1500);
            if (ini.ContainsKey("site"))
            {
                Log("Creating site: " + ini["site"]["name"]);
                await Task.Run(() =>
                {
                    Dispatcher.Invoke(() => { return pp.NextProgress("Debut de la création du site : " + ini["site"]["name"]); });
                });
                await Task.Run(() =>
                {
                    // port and portssl must be integer text. int.Parse throws otherwise, and
                    // Window_Loaded reports that.
                    Dispatcher.Invoke(() => { return CreateSite(ini["site"]["host"], ini["site"]["name"], ini["site"]["path"], int.Parse(ini["site"]["port"]), int.Parse(ini["site"]["portssl"])); });
                });
                await Task.Run(() =>
                {
                    Dispatcher.Invoke(() => { return pp.NextProgress("Fin de la création du site : " + ini["site"]["name"]); });
                });
                Log("Site created: " + ini["site"]["name"]);
            }

            // FastCGI needs the CGI module and the site, cgi and env sections. Without them the
            // site is still created but gets no FastCGI application.
            if (HasCgi && ini.ContainsKey("site") && ini.ContainsKey("cgi") && ini.ContainsKey("env"))
            {
                Log("Configuring FastCGI");
                await Task.Run(() =>
                {
                    Dispatcher.Invoke(() => { return pp.NextProgress("Debut de la configuration de la fastCgi"); });
                });
                await Task.Run(() =>
                {
                    Dispatcher.Invoke(() => { return ConfigCGI(ini["site"]["name"], ini["cgi"]["fullpath"], ini["cgi"]["argument"], ini["env"]); });
                });
                await Task.Run(() =>
                {
                    Dispatcher.Invoke(() => { return pp.NextProgress("Fin de la configuration de la fastCgi"); });
                });
                Log("FastCGI configured");
            }

            await Task.Run(() =>
            {
                Dispatcher.Invoke(() => { return pp.NextProgress("Fin de de la configuration de IIS"); });
            });
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    // Sets the bar to 100 and enables the finish button, whichever steps ran
                    // before.
                    pp.Finish();
                });
            });

            Log("--- Epics completed successfully ---");
            return "Success";
        }

        // Chargementfichier ini
        private Dictionary<string, Dictionary<string, string>> ReadINI()
        {
            // Reads the file line by line. A line starting with "[name]", where name has only word
            // characters, opens a section. Any other line is split at its first '=', and lines
            // without '=' are skipped. For example, "port=8080" under "[site]" gives
            // ini["site"]["port"] = "8080", and "a=b=c" gives key "a" with value "b=c".
            var currentExePath = Directory.GetParent(new Uri(Assembly.GetEntryAssembly().GetName().CodeBase).LocalPath).FullName;
            var iniFile = currentExePath + "\\settings.ini";
            string LastSection = "";
            Dictionary<string, Dictionary<string, string>> local = new Dictionary<string, Dictionary<string, string>>();
            // A missing file gives an empty map, which the constructor reports.
            if (!File.Exists(iniFile))
            {
                return local;
            }
            foreach (var line in File.ReadAllLines(iniFile))
            {
                // Section names are stored as written and looked up case-sensitively, so "[Site]"
                // does not match "site". A header such as "[my-site]" does not match this pattern
                // and has no '=', so it is skipped and the keys after it stay in the previous
                // section.
                Match header = Regex.Match(line, @"^\[(\w+)\]", RegexOptions.IgnoreCase);

                if (header.Success)
                {
                    LastSection = header.Groups[1].Value;
                }
                else
                {
                    string[] contenu = line.Split(new[] { '=' }, 2);
                    // Si la ligne est vide ou ne contient pas de clef, on passe
                    if (contenu.Length < 2)
                    {
                        continue;
                    }
                    // Keys before any header go into "unknown", and later keys stay there until a
                    // header appears.
                    if (LastSection == "")
                    {
                        LastSection = "unknown";
                    }
                    if (!local.ContainsKey(LastSection))
                    {
                        local.Add(LastSection, new Dictionary<string, string>() { { contenu[0], contenu[1] } });
                    }
                    else
                    {
                        // A key repeated within one section makes Dictionary.Add throw, and that
                        // exception leaves the constructor uncaught.
                        local[LastSection].Add(contenu[0], contenu[1]);
                    }
                }

            }
            return local;
        }

        // Création de site
        private bool CreateSite(string Host, string Name, string Path, int Port = 80, int PortS = 443)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                // Sites.Add creates the site with one http binding on Port, and the next line
                // rewrites that binding to carry the host name. For example, Host "intranet" with
                // Port 80 gives "*:80:intranet", and PortS 443 gives "*:443:intranet" for the
                // https binding.
                Site site = serverManager.Sites.Add(Name, Path, Port);
                site.Bindings[0]["bindingInformation"] = string.Format("*:{1}:{0}", Host, Port);

                Binding binding = site.Bindings.CreateElement("binding");
                binding["Protocol"] = "https";
                binding["bindingInformation"] = string.Format("*:{1}:{0}", Host, PortS);
                site.Bindings.Add(binding);

                site.ServerAutoStart = true;

                // Two of LoadProcess's ten progress steps come from here.
                pp.NextProgress("Creation de fichier de configuration du site");

                // web.config is written before the commit, so it exists even if the commit below
                // fails.
                CreateWebConfig(Path + "\\web.config");

                pp.NextProgress("Activation du site " + Name);
                serverManager.CommitChanges();
            }
            return true;
        }

        // Création / Remplacement du fichier WEB.CONFIG
        private void CreateWebConfig(string Path)
        {
            // scriptProcessor is fullpath and argument joined by '|', the same pair that ConfigCGI
            // stores as the FastCGI application's fullPath and arguments. IIS matches the handler
            // to that application by this pair, so the two must stay identical.
            string fullpath = ini["cgi"]["fullpath"];
            string argument = ini["cgi"]["argument"];
            string webConfigText = string.Join("\r\n",
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>",
            "<configuration>",
            "    <system.webServer>",
            "        <handlers>",
            "            <clear />",
            "            <add name=\"StaticFile\" path=\"/assets/*\" verb=\"*\" modules=\"StaticFileModule,DefaultDocumentModule,DirectoryListingModule\" resourceType=\"Either\" requireAccess=\"Read\" />",
            "            <add name=\"FlaskHandler\" path=\"*\" verb=\"*\" modules=\"FastCgiModule\" scriptProcessor=\"" + fullpath + "|" + argument + "\" resourceType=\"Unspecified\" />",
            "        </handlers>",
            "        <staticContent>",
            "            <mimeMap fileExtension=\"webp\" mimeType=\"image/webp\" />",
            "        </staticContent>",
            "    </system.webServer>",
            "</configuration>");
            File.WriteAllText(Path, webConfigText, Encoding.UTF8);
        }


        /// <summary>
        /// Sets overrideMode to Allow on the section at siteName's location in
        /// applicationHost.config, so the site's web.config may declare its own handlers. The
        /// change takes effect only when serverManager commits.
        /// </summary>
        private static void UnlockSectionForSite(string sectionPath, string siteName, ServerManager serverManager)
        {
            var appHostConfig = serverManager.GetApplicationHostConfiguration();
            var section = appHostConfig.GetSection(sectionPath, siteName);
            section.OverrideMode = OverrideMode.Allow;
        }

        // Configuration du fastcgi pour le site donné
        private bool ConfigCGI(string Name, string Fullpath, string Argument, Dictionary<string, string> Env)
        {
            // Normaliser le dictionnaire en OrdinalIgnoreCase pour éviter les doublons
            // de noms de variables d'environnement qui ne diffèrent que par la casse
            // (ex : "MEDIAN_DB_PASS" du settings.ini et "MEDIAN_DB_Pass" du .env).
            // Sans ça, KeyValuePair<string,string> itère en Ordinal et serialise les
            // deux clés dans JSON, ce qu'IIS rejette (ignoreCase="False" hard-codé).
            Env = new Dictionary<string, string>(Env, StringComparer.OrdinalIgnoreCase);

            // ToList copies the matching keys first, because removing from Env while enumerating
            // its Keys would throw.
            foreach (var stale in Env.Keys.Where(name => name.StartsWith("MEDIAN_MQTT_", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Env.Remove(stale);
            }

            // Defaults are added only when settings lack the name in every case, so
            // "server_mode=1" in settings keeps the value 1.
            if (!Env.ContainsKey("MEDIAN_LOG_SQL")) { Env.Add("MEDIAN_LOG_SQL", "0"); }
            if (!Env.ContainsKey("SERVER_MODE")) { Env.Add("SERVER_MODE", "0"); }
            if (!Env.ContainsKey("SERVER_MODE_TEXT")) { Env.Add("SERVER_MODE_TEXT", ""); }
            if (!Env.ContainsKey("SERVER_MODE_COLOR")) { Env.Add("SERVER_MODE_COLOR", ""); }

            using (ServerManager serverManager = new ServerManager())
            {
                // Site folder from settings, used as the base of the default folder paths below.
                var path = ini["site"]["path"];
                // Committed separately, so the unlock stays in effect even if a later step throws.
                // A committed manager is read-only, so the unlock has its own.
                using (ServerManager unlockManager = new ServerManager())
                {
                    UnlockSectionForSite("system.webServer/handlers", Name, unlockManager);
                    unlockManager.CommitChanges();
                }

                // Taken from serverManager rather than unlockManager, so this edit is committed
                // separately from the unlock.
                ConfigurationElementCollection applicationCollection = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/fastCgi").GetCollection();
                // The new element joins the collection only at the Add below, after its variables
                // are filled.
                ConfigurationElement addElement = applicationCollection.CreateElement("application");

                addElement["fullPath"] = Fullpath;
                addElement["arguments"] = Argument;
                addElement["maxInstances"] = 0;
                addElement["idleTimeout"] = 300;
                addElement["activityTimeout"] = 70;
                addElement["requestTimeout"] = 90;
                addElement["instanceMaxRequests"] = 1000;
                addElement["protocol"] = "NamedPipe";
                addElement["flushNamedPipe"] = false;
                addElement["stderrMode"] = "IgnoreAndReturn200";


                // Three of LoadProcess's ten progress steps come from this method.
                pp.NextProgress("Ajout de l'appication CGI :'" + Fullpath + "' avec l'argument :'" + Argument + "'.");

                ConfigurationElementCollection environmentVariablesCollection = addElement.GetCollection("environmentVariables");
                pp.NextProgress("Ajout des variables d'environements dans l'application CGI '" + Fullpath + "'.");

                // Kept values override settings values of the same name in any case, and no fixed
                // defaults are added in this branch. For example, settings SERVER_MODE=0 with a
                // kept SERVER_MODE=2 writes 2.
                if (KeepEnv.Count() > 0)
                {
                    // Normaliser KeepEnv AVANT le merge pour éviter des doublons de casse
                    // entre le score (KeepEnv) et le score (Env+Add).
                    var envItems = new Dictionary<string, string>(Env, StringComparer.OrdinalIgnoreCase);

                    foreach (var k in KeepEnv)
                    {
                        // Si la variable existe déjà dans les env settings, on la remplace par celle de l'installation
                        envItems[k.Key] = k.Value;
                    }

                    // Each name goes through AddEnviron, which upper-cases it.
                    foreach (var item in envItems)
                    {
                        AddEnviron(ref environmentVariablesCollection, item.Key, item.Value);
                    }
                } else
                {
                    // Runs when nothing was kept from an earlier entry. Settings are written
                    // first, then the fixed set below for the names settings left out.
                    foreach (var item in Env)
                    {
                        AddEnviron(ref environmentVariablesCollection, item.Key, item.Value);
                    }

                    // Add the EPICS environment variables
                    string jwt_secret = Convert.ToBase64String(new HMACSHA256().Key);
                    // HMACSHA256's parameterless constructor makes a random 64-byte key, whose
                    // Base64 text is 88 characters; 32 and 30 of those characters are used. New
                    // secrets are made only when nothing was kept. On later runs they carry over,
                    // because CleanCGI keeps MEDIAN_ names.
                    string jwt_secret_auth = Convert.ToBase64String(new HMACSHA256().Key);
                    // AddEnviron skips each default whose name settings already wrote above.
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_DB_HOST", "127.0.0.1");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_DB_PORT", "3306");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_DB_NAME", "median");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_DB_USER", "medianweb");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_DB_PASS", "CHANGE_ME");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_DB_NAME_SUIVI_PROD", "suivi_production");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_SECRET_KEY", jwt_secret.Substring(0, 32));
                    // These folder defaults hang off the site path; for example, path C:\Site
                    // gives C:\Site\www\html as the HTML folder.
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_LOG_FILE", path + "\\log\\median-web.log");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_HTML_DIR", path + "\\www\\html");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_STATIC_DIR", path + "\\www\\assets");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_IMAGE_FOLDER", path + "\\www");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_RESOURCE_DIRECTORY", path + "\\www");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_FRONT_DIRECTORY", path + "\\www");
                    AddEnviron(ref environmentVariablesCollection, "REPORTING_FOLDER", @"C:\Median\Partage\CompteRendu");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_ORGANILOG_TOKEN", "");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_ORGANILOG_ACCOUNT", "SOLDETRA");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_ORGANILOG_CLIENT", "");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_JWT_SECRET_KEY", jwt_secret_auth.Substring(0, 30));
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_TOOLBOX_DIR", path + "\\toolbox");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_DRUG_COUNTRY", "fr");
                    AddEnviron(ref environmentVariablesCollection, "DATAFETCHER_MAX_CONCURRENT_IMPORTS", "10");
                    AddEnviron(ref environmentVariablesCollection, "SENTRY_DSN", "");
                    AddEnviron(ref environmentVariablesCollection, "SENTRY_ACTIVATED", "0");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_AUTH_ENABLE", "0");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_DOMAIN", "DC=domain,DC=local");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_SERVER", "127.0.0.1");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_PORT", "389");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_USE_SSL", "0");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_USER_DOMAIN", "DOMAIN");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_SERVICE_USER", "DOMAIN\\medianweb");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_SERVICE_PASSWORD", "");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_MEMBEROF_OID", "1.2.840.113556.1.4.1941");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_GROUPS", "");
                    AddEnviron(ref environmentVariablesCollection, "MEDIAN_AD_PROFILES", "");
                }

                applicationCollection.Add(addElement);

                // On valide les changements du server
                pp.NextProgress("Application des changements");
                // This commit writes the application and its variables; the site is then stopped
                // and started again.
                serverManager.CommitChanges();

                // First throws if no site has this name, so the site must already exist when
                // ConfigCGI runs.
                var site = serverManager.Sites.First(s => s.Name == Name);
                if (site != null)
                {
                    site.Stop(); // Arrêt du site
                    site.Start(); // Rédemarrer à nouveau le site
                }
            }
            return true;
        }

        // Ajout de variable d'environements
        private void AddEnviron(ref ConfigurationElementCollection environmentVariablesCollection, string Name, string Value)
        {
            // Names are written upper-cased. Env is case-insensitive, so this cannot turn two of
            // its names into one. A name already in the collection keeps its value.
            if (environmentVariablesCollection.Any(v => (string)v["name"] == Name.ToUpper()))
            {
                return;
            }
            ConfigurationElement environmentVariable = environmentVariablesCollection.CreateElement("environmentVariable");
            environmentVariable["name"] = Name.ToUpper();
            environmentVariable["value"] = Value;
            environmentVariablesCollection.Add(environmentVariable);
        }

        /*-----------------------------------------
         *              Boutons 
         *-----------------------------------------
         */

        private void DetailHandle(object sender, RoutedEventArgs e)
        {
            // Toggles the detail log and the window height.
            pp.ShowDetail();
        }

        private void Quit(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes keeps the program running.
            MessageBoxResult result = MessageBox.Show("Voulez-vous quitter le programme EpIC ?", "Terminer", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes) return;
            System.Windows.Application.Current.Shutdown();
        }
    }
}
