using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Veldetor.Secure.Store;
using BelteVo.Archive;

namespace BelteVo
{
	static class Program
	{
		private static bool firstActivation = false;

		private static byte[] sharedKey =
		{
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
		};

		private static IStore _keyStore;
		private static List<string> _temporaryFiles;

		// ********************
		// Main
		// ********************

		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// Check if pin number has been entered
			if (!File.Exists(KeyStoreFileName))
			{
				// Without a key store file the PIN dialog runs and the program ends; activation
				// happens on a later start.
				AskPINdlg.Execute();
				Application.Exit();
				return;
			}

			// Check if first activation
			if (!RegisteredWithVeldetor())
			{
				ReceiveResponseDlg.Execute();
				firstActivation = true;
			}

			try
			{                
				// Activation is checked again after the response dialog, because that dialog may
				// close without registering; in that case nothing runs and the program exits.
				if( RegisteredWithVeldetor() ) {

					// Process command line
					bool proceedToWindow;
					ProcessCommandline(args, out proceedToWindow);

					// Start application
					if (proceedToWindow)
						Application.Run(new Form1(firstActivation));
				}

				Application.Exit();
			}
			finally
			{
				// Runs even when extraction or the window throws, so temporary files are removed
				// on every exit path.
				ClearTemporaryFiles();
			}
		}

		private static void ProcessCommandline( string[] args, out bool proceedToWindow ) {
			proceedToWindow = true;

			// No parameters?
			if (args.Length < 2) return;

			switch( args[0].ToLowerInvariant() ) {
				case "/extractto":
					for( int archiveId = 1; archiveId < args.Length; archiveId++ ) {
						// Determine output folder
						string archiveFileName = Path.GetFullPath( args[archiveId] );
						string destinationFolder = Path.GetDirectoryName( archiveFileName );
						// Each archive gets a subfolder named after it without its extension, e.g.
						// C:\a\b.arc extracts into C:\a\b.
						destinationFolder = Path.Combine( destinationFolder, Path.GetFileNameWithoutExtension( archiveFileName ) );
						Directory.CreateDirectory( destinationFolder );

						// Extract files; a file of an unknown extension opens as null and is passed over.
						ArchiveOpener.Open( archiveFileName )?.SaveAll( destinationFolder );
					}
					proceedToWindow = false;
					break;

				case "/extracthere":
					for( int archiveId = 1; archiveId < args.Length; archiveId++ ) {
						// Determine output folder
						string archiveFileName = Path.GetFullPath( args[archiveId] );
						string destinationFolder = Path.GetDirectoryName( archiveFileName );
						Directory.CreateDirectory( destinationFolder );

						// Extract files; a file of an unknown extension opens as null and is passed over.
						ArchiveOpener.Open( archiveFileName )?.SaveAll( destinationFolder );
					}
					proceedToWindow = false;
					break;
			}
		}

		public static bool RegisteredWithVeldetor() {
			IStore store = KeyStore;
			foreach( int id in store.RegisteredIDs ) {
				// Only IDs of 1000 or more count, and only when both private and public info are
				// present.
				if( id >= 1000 )
					if( store.HasPrivateInfo( id ) && store.HasPublicInfo( id ) )
						return true;
			}

			return false;
		}

		public static string KeyStoreFolderLocal {
			get {
				return Path.Combine(
					Path.Combine(
						Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData),
						"Veldetor"),
					"TelraraDecrypter");
			}
		}

		public static string KeyStoreFolderRoaming {
			get {
				return Path.Combine(
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
						"Veldetor"),
					"TelraraDecrypter");
			}
		}

		public static string KeyStoreFileName {
			get {
				// Default or from settings?
				string keysFolder = Properties.Settings.Default.KeysFolder;
				// The configured folder is used only if it exists; otherwise the default roaming
				// location applies.
				if( !string.IsNullOrEmpty( keysFolder ) && Directory.Exists( keysFolder ) )
					return Path.Combine( keysFolder, "keys" );

				// Make sure the roaming folder exists
				if( !Directory.Exists( KeyStoreFolderRoaming ) )
					Directory.CreateDirectory( KeyStoreFolderRoaming );

				// Move from local to roaming folder
				string fileName = Path.Combine( KeyStoreFolderRoaming, "keys" );
				// The old local keys file is moved only when the roaming one is missing; an
				// IOException is logged and the roaming path is still returned.
				if( !File.Exists( fileName ) && Directory.Exists( KeyStoreFolderLocal ) ) {
					try {
						string localKeys = Path.Combine( KeyStoreFolderLocal, "keys" );
						if( File.Exists( localKeys ) )
							File.Move( localKeys, fileName );
					}
					catch( IOException exc ) {
						System.Diagnostics.Trace.WriteLine( "Error: Cannot copy keys file from local to roaming profile." );
						System.Diagnostics.Trace.WriteLine( exc.ToString() );
					}
				}

				return fileName;
			}
		}

		public static IStore KeyStore {
			get {
				// Built once on first access, so later changes to the protection setting have no
				// effect until restart.
				if( _keyStore == null ) {
					if (Properties.Settings.Default.KeysProtectionLevel != StoreProtectionScope.Machine)
						_keyStore = new FileStore( KeyStoreFileName, Properties.Settings.Default.KeysProtectionLevel );
					else
						_keyStore = new FileStore( KeyStoreFileName, sharedKey );
				}
				return _keyStore;
			}
		}

		/// <summary>
		/// Create a new temporary file. Temprary file will be removed after application has exited.
		/// </summary>
		/// <param name="fileName">filename of temporaray file.</param>
		/// <param name="fullPathName">returns the full path for the temporaty filename.</param>
		/// <returns>a stream of the created file; it may be deleted while it is still open.</returns>
		public static Stream CreateTemporaryFile( string fileName, out string fullPathName ) {
			int tempNr = 0;
			// Tries 0-name, 1-name and so on until a path that does not exist is found.
			do {
				fullPathName = Path.Combine( Path.GetTempPath(), string.Format( "{0}-{1}", tempNr, fileName ) );
				tempNr++;
			} while( File.Exists( fullPathName ) );

			RegisterTemporaryFile( fullPathName );
			return new FileStream( fullPathName, FileMode.Create, FileAccess.ReadWrite, FileShare.Delete );
		}

		public static void RegisterTemporaryFile( string fileName ) {
			if( _temporaryFiles == null )
				_temporaryFiles = new List<string>();
			_temporaryFiles.Add( fileName );
		}

		public static void ClearTemporaryFiles() {
			if( _temporaryFiles == null )
				return;
			// Entries may be files or directories; errors are swallowed so one locked entry does
			// not stop the rest.
			foreach( string fileName in _temporaryFiles ) {
				try {
					if( File.Exists( fileName ) ) {
						File.Delete( fileName );
					}
					else if( Directory.Exists( fileName ) ) {
						Directory.Delete( fileName, true ); // <- recursive = TRUE
					}
				}
				catch { }
			}
			// Reset so a second call does nothing.
			_temporaryFiles = null;
		}

	}
}
