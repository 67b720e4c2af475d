using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Veldetor.Core.Security;

namespace Veldetor.Core
{
    /// <summary>
    /// The application's shared parts: configuration, events, culture, security, the object cache
    /// and the named thread pools, and the loading of configured classes by name.
    /// </summary>
    public static class TelraraApp
    {
        #region Member Variables

        private static readonly TelraraEvents _events = new TelraraEvents();
        private static readonly ObjectCache _cache = new ObjectCache();
        private static readonly Dictionary<string, TelraraThreadPool> _threadPools = new Dictionary<string, TelraraThreadPool>();
        private static CultureInfo _culture;
        private static TelraraSecurity _secure;

        #endregion

        #region Properties

        public static Config Config
        {
            get { return Config.Instance; }
        }

        public static TelraraEvents Events
        {
            get { return _events; }
        }

        /// <summary>
        /// The culture of the application, the culture of the starting thread until it is set.
        /// Setting it switches the calling thread and writes the culture to the log; other threads
        /// take it with SyncCulture.
        /// </summary>
        public static CultureInfo TelraraCulture
        {
            get
            {
                if (_culture == null)
                    _culture = Thread.CurrentThread.CurrentCulture;
                return _culture;
            }
            set
            {
                _culture = value;
                SyncCulture();
                Trace.WriteLine("Culture: " + _culture.Name + " (" + _culture.DisplayName + ")");
            }
        }

        public static TelraraSecurity Secure
        {
            get
            {
                if (_secure == null)
                    _secure = new TelraraSecurity();
                return _secure;
            }
        }

        /// <summary>
        /// The one object cache of the application.
        /// </summary>
        public static ObjectCache Cache
        {
            get { return _cache; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gives the calling thread the application culture, as formatting and as UI culture.
        /// </summary>
        public static void SyncCulture()
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = TelraraCulture;
        }

        public static bool InitSecurity(string[] args)
        {
            return Secure.InitSecurity(args);
        }

        /// <summary>
        /// The thread pool of that name, made on the first request.
        /// </summary>
        public static TelraraThreadPool GetThreadPool(string poolName)
        {
            lock (_threadPools)
            {
                TelraraThreadPool pool;
                if (!_threadPools.TryGetValue(poolName, out pool))
                {
                    pool = new TelraraThreadPool(poolName);
                    _threadPools.Add(poolName, pool);
                }
                return pool;
            }
        }

        /// <summary>
        /// The application settings in the registry, per user or for the machine.
        /// </summary>
        public static Registry GetRegistry(Registry.Root root)
        {
            return new Registry(root);
        }

        /// <summary>
        /// Creates the form named "Type,Assembly". A name that cannot be loaded throws, so the
        /// caller can report it.
        /// </summary>
        public static Form LoadForm(string typeName)
        {
            return LoadObject<Form>(Type.GetType(typeName, true));
        }

        /// <summary>
        /// Creates an object of the class named "Type,Assembly" with its parameterless
        /// constructor; null and a trace line when it cannot be loaded.
        /// </summary>
        public static object LoadObject(string className)
        {
            Type type = Type.GetType(className);
            if (type == null)
            {
                Trace.WriteLine("Cannot find type: " + className);
                return null;
            }
            return LoadObject(type, new object[0]);
        }

        public static T LoadObject<T>(Type type)
        {
            return (T)LoadObject(type, new object[0]);
        }

        /// <summary>
        /// Creates an object of the type with the constructor that takes args; null and a trace
        /// line when that fails.
        /// </summary>
        public static object LoadObject(Type type, object[] args)
        {
            try
            {
                return Activator.CreateInstance(type, args);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Cannot create an object of type " + type.FullName + ": " + ex.GetBaseException().Message);
                return null;
            }
        }

        #endregion
    }
}
