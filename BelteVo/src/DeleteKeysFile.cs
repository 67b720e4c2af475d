using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel.Design;
using System.Configuration.Install;

namespace BelteVo
{
	#region DeleteKeysFile
	/// <summary>
	/// Installer classes marked RunInstaller(true) are picked up by the install tooling, which
	/// calls Uninstall when the software is removed.
	/// </summary>
	[RunInstaller(true)]
	public class DeleteKeysFile : Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DeleteKeysFile()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Installer.Uninstall Method (IDictionary)
		///
		///Removes the installation and deletes the local and roaming key store folders.
		/// </summary>
		/// <param name="savedState">An System.Collections.IDictionary that contains the state of the computer
		/// after the installation was complete. </param>
		public override void Uninstall(IDictionary savedState)
		{
			// The base uninstall runs first, so the key folders are deleted only after it returns;
			// if it throws, the folders are left in place.
			base.Uninstall(savedState);
			// The outer catch keeps any exception escaping the inner handlers from stopping the
			// uninstall; failures are only traced.
			try
			{
				// Each folder has its own try block, so a failure on the local folder still lets
				// the roaming folder be deleted.
				try {
			    // The Exists check skips a folder that is already gone; recursive delete removes
			    // its files and subfolders.
			    if(System.IO.Directory.Exists(Program.KeyStoreFolderLocal))
					   System.IO.Directory.Delete(Program.KeyStoreFolderLocal, true);
				} catch(Exception e) {
					Trace.WriteLine("Unable to uninstall Local KeyStore folder: " + Program.KeyStoreFolderLocal);
					Trace.WriteLine(e.ToString());
				}
				try {
				if(System.IO.Directory.Exists(Program.KeyStoreFolderRoaming))
					System.IO.Directory.Delete(Program.KeyStoreFolderRoaming, true);
				} catch(Exception e) {
					Trace.WriteLine("Unable to uninstall Roaming KeyStore folder: " + Program.KeyStoreFolderRoaming);
					Trace.WriteLine(e.ToString());
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Unable to remove folders on uninstall");
				Trace.WriteLine(ex.ToString());
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}

	#endregion
}
