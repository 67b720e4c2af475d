/*
 * Main window that opens an archive through ArchiveOpener, lists its entries and extracts them.
 * OpenArchive keeps the archive in _archive and tags each list row with its IArchiveEntry, which
 * the save methods read back. The buttons' Enabled states set the order: Save all works only after
 * an archive has opened, and Save as only while exactly one row is selected. Each button handler
 * gets a path from a file or folder dialog and passes it to the internal OpenArchive, SaveAll or
 * SaveAs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BelteVo.Archive;

namespace BelteVo
{
	#region Form1
	/// <summary>
	/// The main window: opens an archive, lists its files and saves them.
	/// </summary>
	public class Form1 : Form
	{
		/// <summary>
		/// Null until the first successful OpenArchive, then replaced by each later successful one.
		/// </summary>
		private IArchive _archive;

		/// <param name="firstActivation">true right after the key was installed; the window then
		/// says so.</param>
		public Form1(bool firstActivation)
		{
			InitializeComponent();
			// The activation notice is hidden unless the key was just installed.
			_activationLabel.Visible = firstActivation;
		}

		internal void OpenArchive(string fileName)
		{
			IArchive archive;
			try
			{
				// Any exception is shown with its message, and the method returns before the
				// current archive or list is touched.
				archive = ArchiveOpener.Open(fileName);
			}
			catch (Exception exc)
			{
				MessageBox.Show(this, "The archive could not be opened.\n\n" + exc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// ArchiveOpener returns null for an extension it does not know.
			if (archive == null)
			{
				MessageBox.Show(this, "BelteVo opens .zip, .veldetor and .asfzip archives only.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The archive is stored only after both checks pass, so a failed open keeps the
			// previous archive listed and usable.
			_archive = archive;
			_filesListView.Items.Clear();
			foreach (IArchiveEntry entry in _archive.Files)
			{
				// N0 adds group separators: 1234567 shows as "1,234,567" in an English culture.
				ListViewItem item = new ListViewItem(new string[] { entry.Name, entry.Size.ToString("N0") });
				// The Tag carries the entry, and SaveAs and the Save as handler read it back from
				// the selected row.
				item.Tag = entry;
				_filesListView.Items.Add(item);
			}
			_archiveLabel.Text = fileName;
			_saveAllButton.Enabled = true;
			// Clearing the list dropped any selection, so Save as waits for the next
			// SelectedIndexChanged.
			_saveAsButton.Enabled = false;
		}

		internal void SaveAll(string folderName)
		{
			// Requires an opened archive. This holds through the UI, because Save all stays
			// disabled until OpenArchive succeeds.
			_archive.SaveAll(folderName);
		}

		/// <summary>
		/// Requires a selected row. The Save as button is enabled only then.
		/// </summary>
		internal void SaveAs(string fileName)
		{
			((IArchiveEntry)_filesListView.SelectedItems[0].Tag).SaveAs(fileName);
		}

		private void _openButton_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Filter = "Archives (*.zip;*.veldetor;*.asfzip)|*.zip;*.veldetor;*.asfzip";
				if (dlg.ShowDialog(this) == DialogResult.OK)
					OpenArchive(dlg.FileName);
			}
		}

		private void _saveAllButton_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				dlg.Description = "Extract all files to:";
				if (dlg.ShowDialog(this) == DialogResult.OK)
					SaveAll(dlg.SelectedPath);
			}
		}

		private void _saveAsButton_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				// Path.GetFileName drops any folder part of the entry name as the suggested name,
				// so "docs/a.txt" becomes "a.txt".
				dlg.FileName = Path.GetFileName(((IArchiveEntry)_filesListView.SelectedItems[0].Tag).Name);
				if (dlg.ShowDialog(this) == DialogResult.OK)
					SaveAs(dlg.FileName);
			}
		}

		private void _filesListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// MultiSelect is off, so the count is 0 or 1 and the button tracks whether any row is
			// selected.
			_saveAsButton.Enabled = _filesListView.SelectedItems.Count == 1;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._layoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this._titleLabel = new System.Windows.Forms.Label();
			this._activationLabel = new System.Windows.Forms.Label();
			this._archiveLabel = new System.Windows.Forms.Label();
			this._filesListView = new System.Windows.Forms.ListView();
			this._nameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this._sizeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this._buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this._openButton = new System.Windows.Forms.Button();
			this._saveAllButton = new System.Windows.Forms.Button();
			this._saveAsButton = new System.Windows.Forms.Button();
			this._layoutPanel.SuspendLayout();
			this._buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _layoutPanel
			// 
			this._layoutPanel.ColumnCount = 1;
			this._layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._layoutPanel.Controls.Add(this._titleLabel, 0, 0);
			this._layoutPanel.Controls.Add(this._activationLabel, 0, 1);
			this._layoutPanel.Controls.Add(this._archiveLabel, 0, 2);
			this._layoutPanel.Controls.Add(this._filesListView, 0, 3);
			this._layoutPanel.Controls.Add(this._buttonPanel, 0, 4);
			this._layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._layoutPanel.Padding = new System.Windows.Forms.Padding(12);
			this._layoutPanel.RowCount = 5;
			this._layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			this._layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			this._layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			this._layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			// 
			// _titleLabel
			// 
			this._titleLabel.AutoSize = true;
			this._titleLabel.Font = Properties.Settings.Default.LargeFont;
			this._titleLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 12);
			this._titleLabel.Text = "BelteVo";
			// 
			// _activationLabel
			// 
			this._activationLabel.AutoSize = true;
			this._activationLabel.Font = Properties.Settings.Default.BoldFont;
			this._activationLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 12);
			this._activationLabel.Text = "Activation complete: your key is installed and BelteVo opens the archives sent to you.";
			// 
			// _archiveLabel
			// 
			this._archiveLabel.AutoSize = true;
			this._archiveLabel.Font = Properties.Settings.Default.SmallFont;
			this._archiveLabel.Text = "No archive opened.";
			// 
			// _filesListView
			// 
			this._filesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this._nameColumnHeader,
			this._sizeColumnHeader});
			this._filesListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this._filesListView.FullRowSelect = true;
			this._filesListView.HideSelection = false;
			this._filesListView.MultiSelect = false;
			this._filesListView.View = System.Windows.Forms.View.Details;
			this._filesListView.SelectedIndexChanged += new System.EventHandler(this._filesListView_SelectedIndexChanged);
			// 
			// _nameColumnHeader
			// 
			this._nameColumnHeader.Text = "Name";
			this._nameColumnHeader.Width = 560;
			// 
			// _sizeColumnHeader
			// 
			this._sizeColumnHeader.Text = "Size";
			this._sizeColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this._sizeColumnHeader.Width = 160;
			// 
			// _buttonPanel
			// 
			this._buttonPanel.AutoSize = true;
			this._buttonPanel.Controls.Add(this._openButton);
			this._buttonPanel.Controls.Add(this._saveAllButton);
			this._buttonPanel.Controls.Add(this._saveAsButton);
			this._buttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._buttonPanel.Margin = new System.Windows.Forms.Padding(0, 12, 0, 0);
			// 
			// _openButton
			// 
			this._openButton.AutoSize = true;
			this._openButton.Text = "Open...";
			this._openButton.Click += new System.EventHandler(this._openButton_Click);
			// 
			// _saveAllButton
			// 
			this._saveAllButton.AutoSize = true;
			this._saveAllButton.Enabled = false;
			this._saveAllButton.Text = "Save all...";
			this._saveAllButton.Click += new System.EventHandler(this._saveAllButton_Click);
			// 
			// _saveAsButton
			// 
			this._saveAsButton.AutoSize = true;
			this._saveAsButton.Enabled = false;
			this._saveAsButton.Text = "Save as...";
			this._saveAsButton.Click += new System.EventHandler(this._saveAsButton_Click);
			// 
			// Form1
			// 
			this.Size = Properties.Settings.Default.DefaultDialogSize;
			this.Controls.Add(this._layoutPanel);
			this.Font = Properties.Settings.Default.DefaultFont;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "BelteVo";
			this._layoutPanel.ResumeLayout(false);
			this._layoutPanel.PerformLayout();
			this._buttonPanel.ResumeLayout(false);
			this._buttonPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private System.Windows.Forms.TableLayoutPanel _layoutPanel;
		private System.Windows.Forms.Label _titleLabel;
		private System.Windows.Forms.Label _activationLabel;
		private System.Windows.Forms.Label _archiveLabel;
		private System.Windows.Forms.ListView _filesListView;
		private System.Windows.Forms.ColumnHeader _nameColumnHeader;
		private System.Windows.Forms.ColumnHeader _sizeColumnHeader;
		private System.Windows.Forms.FlowLayoutPanel _buttonPanel;
		private System.Windows.Forms.Button _openButton;
		private System.Windows.Forms.Button _saveAllButton;
		private System.Windows.Forms.Button _saveAsButton;
	}
	#endregion
}
