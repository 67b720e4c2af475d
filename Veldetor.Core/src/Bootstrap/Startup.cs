using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Threading;
using Veldetor.Core.Bootstrap;
using Veldetor.Core.Diagnostics;

namespace Veldetor.Core.Bootstrap
{
	/// <summary>
	/// The standard main function.
	/// </summary>
	public class Startup
	{
        /// <summary>
        /// Startup result type.
        /// </summary>        
        public enum Result { Success, Failure }

		static Form _form;

		/// <summary>
		/// Reference to the bootstrapper.
		/// </summary>
		static IBootstrapper _bootstrap;

		/// <summary>
		/// The embedded resource stringtable.
		/// </summary>
		static ResourceManager _resources = new ResourceManager(typeof(Startup));

		/// <summary>
		/// Internal flag to control startup of database.
		/// </summary>
		static bool _databaseStarted = false;

		/// <summary>
		/// Internal flag to control multiple startups of bootclasses.
		/// </summary>
		static bool _initializedBootClasses = false;

		// Ctr
		Startup() { }


		//- System.Resources.ResourceManager
		internal static ResourceManager Resources
		{
			get { return _resources; }
		}

		/// <summary>
		/// Wraps any object that has matching KillSplashForm, GiveUserFeedBack and Abort methods.
		/// These are bound at runtime, not checked at compile time.
		/// </summary>
		public static void Run(dynamic o, string[] commandLineArgs)
		{ Run(new BootstrapBridge(o), commandLineArgs); }
        public static void Run(IBootstrapper bootstrap, string[] commandLineArgs)	// Main function
		{
            try
            {
            try
            {
                _bootstrap = bootstrap;
                // A config failure stops startup before logging starts.
                Result success = Result.Success;

                // Configure the application
                success = StartConfig(commandLineArgs);

                // Start Trace
                success = (success == Result.Success && Logger.Startup()) ? Result.Success : Result.Failure;

                // Fatal sart up error?
                if (success == Result.Failure)
                {
                    // Close also runs again in finally when the app is interactive. The _closed
                    // flag makes that second call do nothing.
                    Close();
                    return;
                }

                // Make sure that the culture is configure in the log (other places than here)
                TelraraApp.TelraraCulture = TelraraApp.TelraraCulture;

                // Log startup information
                Veldetor.Core.Config.WriteStartupInfoToLog();

                // Startup - Must be done in a thread
                NextStep(ref success, () => StartDatabase());
                // NextStep skips each later step once an earlier one has failed, so the order
                // gives database before security before boot classes.
                NextStep(ref success, () => StartSecurity(commandLineArgs));
                NextStep(ref success, () => StartBootClasses());

                // Fatal sart up error?
                if (success == Result.Failure)
                {
                    Close();
                    return;
                }

                // Now all work is executed. Time to load the main GUI
                try
                {
                    Trace.WriteLine("Starting main form");
                    _bootstrap.GiveUserFeedBack(Resources.GetString("MainForm"));

                    // In non-interactive mode no form is created, so Application.Run is skipped
                    // and the finally block does not call Close.
                    if (TelraraApp.Config.Interactive)
                    {
                        _form = TelraraApp.LoadForm(TelraraApp.Config.MainForm);
                        // Lets the splash screen repaint before the main form takes over.
                        Application.DoEvents();

                        // Now give away the bootstrap control by hooking into the Load event of the form
                        _form.Load += new EventHandler(_form_load);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error starting mainform.", "ERROR");
                    Trace.WriteLine(ex.ToString());
                    if (TelraraApp.Config.Interactive)
                    {
                        MessageBox.Show("Error starting Windows User Interface.\n\nDetails:\n" + ex.ToString(), Application.ProductName,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    Close();
                    return;
                }

                // We are ready for work.
                _bootstrap.GiveUserFeedBack(Resources.GetString("Ready"));
                // The splash is also killed in _form_load. Both calls happen, so the bootstrapper
                // has to accept a repeated call.
                _bootstrap.KillSplashForm();
                Trace.WriteLine("All systems up & running.");

            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error during boot sequence", "ERROR");
                Trace.WriteLine(ex.ToString(), "ERROR");
                if (TelraraApp.Config.Interactive)
                {
                    System.Windows.Forms.MessageBox.Show("Error during bootstrap sequence. More information can be found in the log file.",
                        Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // All set. Start the windforms loop
            if (_form != null)
            {
                // This blocks until the main form closes. Close in finally then stops logging.
                Application.Run(_form);
                /// After Application.Run has ended the logging is dead.
            }
            }
            finally
            {
                // Clean up
                if (TelraraApp.Config.Interactive)
                    Close();
            }
        }

        /// <summary>
        /// Lets the host start the database itself, so StartDatabase skips its own startup.
        /// </summary>
        public static void MarkDatabaseAsStarted()
        {
            _databaseStarted = true;
        }

        public static Result StartConfig(System.Collections.Generic.IEnumerable<string> commandlineArgs)
        {
            try
            {
                Config.Initialize(commandlineArgs);
            }
            catch
            {
                // Any configuration exception is swallowed and reported only as a Failure.
                return Result.Failure;
            }
            return Result.Success;

        }

        /// <summary>
        /// Must be function this we can do it in a thread
        /// </summary>
        public static Result StartDatabase()
        {
            // Initialize the database engine (OnStartup event)
            // Do it just once and only start it if the user didn't do it manually.
            if (_databaseStarted)
                return Result.Success;
            Result success = Result.Success;
            try
            {
                Trace.WriteLine("Starting database");

                if (_bootstrap != null)
                {
                    // Give feeback to user
                    _bootstrap.GiveUserFeedBack(Resources.GetString("Database"));
                }

                // Start the database
                string classname = TelraraApp.Config.DatabaseStartup;
                // The configured name has to be loadable by Type.GetType, for example
                // assembly-qualified when the type lives outside this assembly.
                Type t = Type.GetType(classname);
                if (t == null)
                    throw new Exception("Cannot find database starter type.");
                IStartup db = TelraraApp.LoadObject<IStartup>(t);
                db.Startup(_bootstrap);

                // Set only on success, so a failed start is attempted again on the next call.
                _databaseStarted = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error starting database connection.", "ERROR");
                Trace.WriteLine(ex.ToString());
                if (TelraraApp.Config.Interactive)
                {
                    MessageBox.Show("Error starting database connection.\n\nDetails:\n" + ex.ToString(), Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                success = Result.Failure;
            }
            return success;
        }

        /// <summary>
        /// Must be function this we can do it in a thread
        /// </summary>
        static Result StartSecurity(string[] commandLineArgs)
        {
            try
            {
                Trace.WriteLine("Starting security");

                // Give feeback to user
                _bootstrap.GiveUserFeedBack(Resources.GetString("Security"));

                // Initialize security
                if (TelraraApp.InitSecurity(commandLineArgs) == false)
                {
                    Trace.WriteLine("Access Denied: Security check did not pass.");

                    // Spent
                    if (TelraraApp.Config.Interactive)
                        System.Windows.Forms.MessageBox.Show(Startup.Resources.GetString("AccessDenied"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return Result.Failure;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error starting security.", "ERROR");
                Trace.WriteLine(ex.ToString());
                if (TelraraApp.Config.Interactive)
                {
                    MessageBox.Show("Error starting security.\n\nDetails:\n" + ex.ToString(), Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return Result.Failure;
            }

            return Result.Success;
        }

        /// <summary>
        /// Must be function this we can do it in a thread
        /// </summary>
        public static Result StartBootClasses()
        {
            // Only execute bootclasses once.
            if (_initializedBootClasses)
                return Result.Success;
            // Set before the classes run, so a failure partway through is not retried on a later
            // call.
            _initializedBootClasses = true;

            try
            {
                if (_bootstrap == null)
                    _bootstrap = new DummyBootstrap();

                // Start up the startup classes.
                string fb = Resources.GetString("Misc");
                string[] classes = TelraraApp.Config.StartupClasses;
                if (classes != null)
                {
                    for (int i = 0; i < classes.Length; i++)
                    {
                        Trace.WriteLine("Bootclass: " + classes[i]);
                        // The Misc resource is a format string that takes the current index
                        // starting at 1 and the total count.
                        _bootstrap.GiveUserFeedBack(string.Format(fb, i + 1, classes.Length));

                        string classname = classes[i];
                        // Classes that cannot be loaded, or are not IStartup, are traced and
                        // skipped. Only exceptions abort the loop.
                        object o = TelraraApp.LoadObject(classname);                        
                        Trace.WriteLineIf(o == null, "Cannot load bootclass: " + classname);
                        if (o != null)
                        {
                            IStartup startup = o as IStartup;
                            Trace.WriteLineIf(startup == null, "Bootclass found, but this is not a startup class.");
                            if (startup != null)
                                startup.Startup(_bootstrap);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error starting startup modules.", "ERROR");
                Trace.WriteLine(ex.ToString());
                if (TelraraApp.Config.Interactive)
                {
                    MessageBox.Show("Error core modules.\n\nDetails:\n" + ex.ToString(), Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return Result.Failure;
            }

            return Result.Success;
        }

		/// <summary>
		/// Called from Main() in order to clean up stuff when the application ends.
		/// </summary>
		public static void Close()
		{
			// Guard againts recursion
			if (_closed) 
				return;

			// Double-checked flag. The outer check lets a repeated call return without taking the
			// lock.
			lock (typeof(Startup))
			{
				if (_closed) return;
				_closed = true;

				// Give it one last chance
				Trace.WriteLine("Stopping");
				// Runs before Logger.Stop, so closing handlers can still log.
				TelraraApp.Events.RaiseSystemClosing(TelraraEventArgs.Empty);

				// Last but not least stop logging
				Logger.Stop();
				// Logger.Stop has already removed the file writer, so this line never reaches the
				// log file.
				Trace.WriteLine("Stopped");
			}
		}


		static bool _closed = false;


		/// <summary>
		/// Fires once the main form loads. After unhooking, it never runs again.
		/// </summary>
		private static void _form_load(object sender, EventArgs e)
		{
			// Form has loaded, so we can give away the bootstrap
            if (_bootstrap != null)
            {
                _bootstrap.KillSplashForm();
            }

			// Unhook from the form
			Form f = (Form) sender;
			f.Load -= new EventHandler(_form_load);
		}


		/// <summary>
		/// In interactive mode the step runs on a worker thread, and this thread pumps messages
		/// until it ends, keeping the UI responsive.
		/// </summary>
		static void NextStep(ref Result result, Func<Result> func)
		{
			// If we have a failure, we ceases all proceedings
			if (result == Result.Failure) return;

			// Start task in a thread
			if (TelraraApp.Config.Interactive)
			{
                /// The bootstrap loader dialog closes a bit before the mainform opens
                /// the main reason why we call Application.DoEvents = to give the loader
                /// the chance to close before we block all in a thread. (Starting the database)

                Result buf = result;
                // The result is returned through a captured local and read only after Join
                // succeeds, so it is never read while the thread is running.
                Thread thread = new Thread(new ThreadStart(() =>
                {
					// The thread has probably another culture, so we have to ser it in this thread aswell
					TelraraApp.SyncCulture();
					buf = func();
                }));
				thread.Start();

				// Let Windows refresh
				while (thread.Join(75) == false)
                {
					// Make message loop work
					Application.DoEvents();
                }
				// An exception thrown inside func on the worker thread is not caught here. Each
				// step catches its own exceptions.
				result = buf;
			}
			else
				result = func();
		}


        /// <summary>
        /// Calls are dispatched dynamically, so a missing method on the wrapped object throws at
        /// the point of the call.
        /// </summary>
        private class BootstrapBridge : IBootstrapper
        {
            readonly dynamic _o;

            public BootstrapBridge(object o)
            {
                _o = o;
            }

            public void KillSplashForm()
            {
                _o.KillSplashForm();
            }

            public void GiveUserFeedBack(string message)
            {
                _o.GiveUserFeedBack(message);
            }

            public void Abort(string title, string msgShort, string msgDetail)
            {
                _o.Abort(title, msgShort, msgDetail);
            }
        }
    }
}
