using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Security;
using Veldetor.Core.Security;

namespace Veldetor.Core {
    public class Config {

        /// <summary>
        /// Returns the static flag set by a /readonly switch, so every Config instance reports the
        /// same value, including those made by UseConfigFile.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
        }



        #region Static


        /// <summary>
        /// Created on the first Instance read and replaced by UseConfigFile. The config path is
        /// fixed when the instance is built, so Initialize must run before the first Instance read
        /// for /config: to take effect.
        /// </summary>
        private static Config _instance;

        public static Config Instance {
            get
            {
                if(_instance == null)
                {
                    _instance = new Config();
                }

                return _instance;
            }
        }

        private static bool _readOnly = false;

        /// <summary>
        /// Stays null unless a /config: argument named an existing file; null makes the constructor
        /// open the executable's own configuration.
        /// </summary>
        private static string _configFilepathFromArgs = null;
        private static List<string> _msgsFromInit = new List<string>(); //Used to store the messages from initialization until the logging is defined

        /// <summary>
        /// Parses the commandline arguments and sets Config class properties.
        /// </summary>
        /// <param name="commandlineArgs">CommandLine arguments.</param>
        public static void Initialize(IEnumerable<string> commandlineArgs)
        {
            // Can be called more than once: /readonly is only ever switched on, and a later valid
            // /config: replaces an earlier path.
            ParseCommandline(commandlineArgs);
        }

        private static void ParseCommandline(IEnumerable<string> args)
        {
            foreach(string arg in args)
            {
                // Lower-casing makes the switches case-insensitive, so /READONLY and /Config: both
                // match. The path below is cut from the original arg, so its case is kept.
                string lowerArg = arg.ToLowerInvariant();

                if(lowerArg == "/readonly")
                {
                    _readOnly = true;
                }
                else if(lowerArg.StartsWith("/config:"))
                {
                    // Eight characters is the length of the /config: prefix. Surrounding spaces
                    // and single or double quotes are stripped, so /config:"a b.config" yields a
                    // b.config.
                    string configFile = arg.Substring(8).Trim(new[] { ' ', '\'', '"' });
                    if(File.Exists(configFile))
                    {
                        _configFilepathFromArgs = configFile;
                    }
                    else
                    {
                        // A missing file is not treated as fatal: the path stays unset, so the
                        // executable's own config is used. The message and every argument are
                        // queued for WriteStartupInfoToLog.
                        _msgsFromInit.Add("ERROR: /config specified, config file not foud.");
                        _msgsFromInit.Add(string.Format("****** /config:{0}", configFile));

                        string[] argsCloned = args.ToArray();
                        for(int i = 0; i < argsCloned.Length; i++)
                        {
                            _msgsFromInit.Add(string.Format("***** arg[{0}] = {1}", i, argsCloned[i]));
                        }
                    }
                }
            }
        }

        public static void WriteStartupInfoToLog()
        {
            foreach(string msg in _msgsFromInit)
            {
                System.Diagnostics.Trace.WriteLine(msg);
            }
            // Replacing the list means a second call does not repeat the buffered messages, while
            // the /readonly and /config lines below are written again on every call.
            _msgsFromInit = new List<string>();

            if(_readOnly)
            {
                System.Diagnostics.Trace.WriteLine("INFO: /READONLY");
            }

            if(!string.IsNullOrEmpty(_configFilepathFromArgs))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("INFO: /CONFIG:{0}", _configFilepathFromArgs));
            }

            System.Diagnostics.Trace.Flush();
        }

        /// <summary>
        /// Used when an alternate config file should be used (eg. testing)
        /// </summary>
        public static Config UseConfigFile(string path) {
            // Later Instance reads return this config, but references already taken to the old
            // instance keep its values.
            _instance = new Config(path);
            return _instance;
        }


        #endregion



        #region Constructors

        public Config() : this(_configFilepathFromArgs) {
        }

        public Config(string configFilePath) {
            // Null selects the running executable's configuration file; any other path is opened
            // through a file map as if it were that executable's file.
            if(configFilePath == null) {
                _configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            } else {
                ExeConfigurationFileMap concreteConfig = new ExeConfigurationFileMap();
                concreteConfig.ExeConfigFilename = configFilePath;
                _configuration = ConfigurationManager.OpenMappedExeConfiguration(concreteConfig, ConfigurationUserLevel.None);
            }

            // These built-in values are in type-name,assembly-name form and remain in effect for
            // any setting the sections below do not override.
            _dbStartup = "Veldetor.Data.DataStarter,Veldetor.Data";
            _dbManager = "Veldetor.Data.SqlServer.DataManager,Veldetor.Data";

            _mainForm = "Veldetor.UI.TELRARAMainForm,Veldetor.UI";
            _startupClasses = new[] {
                "Veldetor.BL.SystemStarter,Veldetor.BL",
                "Veldetor.Insurers.InsurersStarter,Veldetor.Insurers",
                "Veldetor.Interop.Startup,Veldetor.Interop"
            };

            _useScripting = false;
            _useDiagnostics = true;
            _maxLogFileSize = 296;
            _logFile = "Veldetor.Log";
            _showConsole = false;

            // Defaults to whether the process runs in an interactive user session; the mainform
            // section can override it.
            _interactive = Environment.UserInteractive;

            // get the database settings
            _dbSettings = GetSectionNV("veldetor/database");
            // Only the startup and manager keys change fields here; the whole dictionary, other
            // keys included, stays available through DatabaseSettings.
            if(_dbSettings != null) {
                foreach(string attributeName in _dbSettings.Keys) {
                    if(attributeName == "startup") {
                        _dbStartup = _dbSettings[attributeName];
                    } // if

                    if(attributeName == "manager") {
                        _dbManager = _dbSettings[attributeName];
                    } // if
                }
            } // if

            // get main form
            IDictionary<string, string> mainform = GetSectionDict("veldetor/mainform");
            if(null != mainform) {
                if(mainform.ContainsKey("type"))
                    _mainForm = mainform["type"];

                if(mainform.ContainsKey("interactive"))
                    _interactive = string.Equals(mainform["interactive"], "true", StringComparison.InvariantCultureIgnoreCase);
            }

            // get the startup classes
            IDictionary<string, string> startup = GetSectionNV("veldetor/startup");
            // An absent or empty startup section keeps the three built-in classes. Otherwise the
            // list is rebuilt entirely from the section, in the dictionary's enumeration order.
            if(startup != null && startup.Count > 0) {
                List<string> list = new List<string>(startup.Count);
                _startupClasses = new string[startup.Count];

                foreach(KeyValuePair<string, string> kvp in startup) {
                    string key = kvp.Key.ToLowerInvariant();
                    string value = kvp.Value;
                    // Only the first three lower-case characters of a key pick the branch. Keys
                    // such as clients, Client1 and cli all expand as client lists, and insurers or
                    // ins2 as insurer lists.
                    if(key.Length > 3)
                        key = key.Substring(0, 3);

                    switch(key) {
                        case "cli":
                            string[] parts = value.Split(new[] { ',' });
                            for(int i = 0; i < parts.Length; i++) {
                                string part = parts[i];
                                if(null == part || (part.Trim() == ""))
                                    continue;

                                // Each comma-separated name becomes a type and assembly pair. For
                                // example, "A, B" adds Veldetor.Client.A.Start,Veldetor.Client.A
                                // and the same for B, while empty parts as in "A,,B" are skipped.
                                string telraraClientClass = string.Format("Veldetor.Client.{0}.Start,Veldetor.Client.{0}", part.Trim());
                                list.Add(telraraClientClass);
                            }
                            break;

                        case "ins":
                            parts = value.Split(new[] { ',' });
                            for(int i = 0; i < parts.Length; i++) {
                                string part = parts[i];
                                if(null == part || (part.Trim() == ""))
                                    continue;

                                string telraraInsurerClass = string.Format("Veldetor.Insurers.{0}.Start,Veldetor.Insurers.{0}", part.Trim());
                                list.Add(telraraInsurerClass);
                            }
                            break;

                        default:
                            // add as full class name (ex. MyClass,MyAssembly)
                            list.Add(value);
                            break;
                    }
                }
                _startupClasses = list.ToArray();
            }

            IDictionary<string, string> scripting = GetSectionDict("veldetor/scripting");
            if(null != scripting) {
                foreach(KeyValuePair<string, string> kvp in scripting) {
                    switch(kvp.Key) {
                        case "use":
                            // This comparison is case-sensitive, so only lower-case true enables
                            // scripting, unlike the interactive setting. Keys other than use and
                            // folder are ignored.
                            _useScripting = (kvp.Value == "true");
                            break;
                        case "folder":
                            _scriptFolder = kvp.Value;
                            break;
                    } // switch
                } // foreach
            } // if

            IDictionary<string, string> diagnostics = GetSectionDict("veldetor/diagnostics");
            if(null != diagnostics) {
                foreach(KeyValuePair<string, string> kvp in diagnostics) {
                    switch(kvp.Key.ToString()) {
                        case "use":
                            _useDiagnostics = (kvp.Value.ToString() == "true");
                            break;
                        case "maxLogFileSize":
                            // A non-numeric value makes int.Parse throw, and the exception escapes
                            // the constructor and thus the first Instance read.
                            _maxLogFileSize = int.Parse(kvp.Value.ToString());
                            break;
                        case "logFile":
                            _logFile = kvp.Value.ToString();
                            break;
                        case "showConsole":
                            _showConsole = (kvp.Value.ToString() == "true");
                            break;
                    } // switch
                } // foreach
            } // if
        }

        #endregion

        #region Properties

        public string DatabaseStartup {
            get {
                return _dbStartup;
            }
        }

        public string DatabaseManager {
            get {
                return _dbManager;
            }
        }

        public IDictionary<string, string> DatabaseSettings {
            get {
                return _dbSettings;
            }
        }

        public string MainForm {
            get {
                return _mainForm;
            }
        }

        public bool Interactive {
            get {
                return _interactive;
            }
            set {
                _interactive = value;
            }
        }

        public string[] StartupClasses {
            get {
                return _startupClasses;
            }
        }

        public string ScriptFolder {
            get {
                return _scriptFolder;
            }
        }

        public bool UseDiagnostics {
            get {
                return _useDiagnostics;
            }
        }

        public int MaxLogFileSize {
            get {
                return _maxLogFileSize;
            }
        }

        public string LogFile {
            get {
                return _logFile;
            }
        }

        public bool ShowConsole {
            get {
                return _showConsole;
            }
        }

        #endregion

        #region Methods

        public string AppSettings(string key) {
            // Returns null when the key is absent from appSettings instead of throwing.
            KeyValueConfigurationElement sc = _configuration.AppSettings.Settings[key];
            if(null == sc)
                return null;

            return sc.Value;
        }

        public IDictionary<string, string> GetSectionDict(string path) {
            return GetSectionNV(path);
        } // GetSectionDict

        /// <summary>
        /// Flattens a section into a dictionary. Each add element contributes its key and value
        /// attributes, and every attribute of any other element, the section element included, is
        /// added under its own name. For example, &lt;database startup="X"&gt;&lt;add key="k"
        /// value="v"/&gt;&lt;/database&gt; gives startup=X and k=v. A missing section yields an
        /// empty dictionary, not null. A repeated name, or an add without a key attribute, makes
        /// Dictionary.Add throw.
        /// </summary>
        public IDictionary<string, string> GetSectionNV(string path) {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            ConfigurationSection section = _configuration.GetSection(path);

            if(null == section)
                return dict;

            // custom config format
            string rawXml = section.SectionInformation.GetRawXml();
            if(rawXml == null) {
                // Mono keeps no raw xml for a section: read it from the file
                XmlDocument doc = new XmlDocument();
                doc.Load(_configuration.FilePath);
                XmlNode node = doc.SelectSingleNode("/configuration/" + path);
                if(node == null)
                    return dict;
                rawXml = node.OuterXml;
            }
            XmlReader reader = XmlReader.Create(new StringReader(rawXml));
            while(reader.Read()) {
                if(reader.Name == "add") {
                    dict.Add(reader.GetAttribute("key"), reader.GetAttribute("value"));
                } else if(reader.HasAttributes) {
                    reader.MoveToFirstAttribute();
                    do {
                        dict.Add(reader.Name, reader.Value);
                    } while(reader.MoveToNextAttribute());
                } // if
            } // while

            return dict;

        } // GetSectionNV

        public SecurityConfig SecurityConfig
        {
            get
            {
                // Delegates to the static SecurityConfig.Instance rather than to anything this
                // Config read from its file.
                return SecurityConfig.Instance;
            }
        }

        #endregion

        #region Private members

        private string _dbStartup;
        private string _dbManager;
        private IDictionary<string, string> _dbSettings;
        private string _mainForm;
        private string[] _startupClasses;
        private bool _useScripting;
        private string _scriptFolder;
        private bool _useDiagnostics;
        private int _maxLogFileSize;
        private string _logFile;
        private bool _showConsole;
        private bool _interactive;

        /// <summary>
        /// Opened once in the constructor; AppSettings and GetSectionNV both read from it, so a
        /// Config always reflects the file chosen when it was built.
        /// </summary>
        private System.Configuration.Configuration _configuration;

        #endregion
    }


}
