/*
 * Activation dialog: the user types the path of the reply file or picks it with Browse, and
 * Activate passes that path to ClientController.Accept on Program.KeyStore. If Accept succeeds,
 * DialogResult OK closes the dialog. If it throws, the message is shown and the dialog stays open
 * so another file can be tried. Execute shows the dialog modally and disposes it afterwards.
 */
using System;
using System.Windows.Forms;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Setup.Client;

namespace BelteVo
{
	#region ReceiveResponseDlg
	/// <summary>
	/// Activates the program with the reply the vendor sent to the key request: the reply file is
	/// imported into the key store.
	/// </summary>
	public class ReceiveResponseDlg : Form
	{
		public ReceiveResponseDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the dialog. Closing it without a reply leaves the program unregistered.
		/// </summary>
		public static void Execute()
		{
			// The using block disposes the form, because ShowDialog does not.
			using (ReceiveResponseDlg dlg = new ReceiveResponseDlg())
				dlg.ShowDialog();
		}

		private void _browseButton_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Title = "Select the reply file";
				// A cancelled file dialog leaves the typed path unchanged.
				if (dlg.ShowDialog(this) == DialogResult.OK)
					_fileTextBox.Text = dlg.FileName;
			}
		}

		private void _activateButton_Click(object sender, EventArgs e)
		{
			// Accept registers the ID with both keys in the key store; anything else leaves the
			// dialog open.
			try
			{
				// The path is not checked here. Any failure from SourceParameters or Accept ends
				// in the catch below.
				new ClientController(Program.KeyStore).Accept(new SourceParameters(_fileTextBox.Text));
			}
			catch (Exception exc)
			{
				MessageBox.Show(this, "The file could not be read as the reply to your key request.\n\n" + exc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Closes the dialog only after Accept returned without throwing.
			DialogResult = DialogResult.OK;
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
			this._textLabel = new System.Windows.Forms.Label();
			this._fileTextBox = new System.Windows.Forms.TextBox();
			this._browseButton = new System.Windows.Forms.Button();
			this._buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this._cancelButton = new System.Windows.Forms.Button();
			this._activateButton = new System.Windows.Forms.Button();
			this._layoutPanel.SuspendLayout();
			this._buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _layoutPanel
			// 
			this._layoutPanel.ColumnCount = 2;
			this._layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
			this._layoutPanel.Controls.Add(this._titleLabel, 0, 0);
			this._layoutPanel.Controls.Add(this._textLabel, 0, 1);
			this._layoutPanel.Controls.Add(this._fileTextBox, 0, 2);
			this._layoutPanel.Controls.Add(this._browseButton, 1, 2);
			this._layoutPanel.Controls.Add(this._buttonPanel, 0, 3);
			this._layoutPanel.SetColumnSpan(this._titleLabel, 2);
			this._layoutPanel.SetColumnSpan(this._textLabel, 2);
			this._layoutPanel.SetColumnSpan(this._buttonPanel, 2);
			this._layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._layoutPanel.Padding = new System.Windows.Forms.Padding(12);
			this._layoutPanel.RowCount = 4;
			this._layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			this._layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			this._layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			// 
			// _titleLabel
			// 
			this._titleLabel.AutoSize = true;
			this._titleLabel.Font = Properties.Settings.Default.LargeFont;
			this._titleLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 12);
			this._titleLabel.Text = "Activate BelteVo";
			// 
			// _textLabel
			// 
			this._textLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._textLabel.Text = "Please select the reply file you received for your key request.";
			// 
			// _fileTextBox
			// 
			this._fileTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// _browseButton
			// 
			this._browseButton.AutoSize = true;
			this._browseButton.Text = "Browse...";
			this._browseButton.Click += new System.EventHandler(this._browseButton_Click);
			// 
			// _buttonPanel
			// 
			this._buttonPanel.AutoSize = true;
			this._buttonPanel.Controls.Add(this._cancelButton);
			this._buttonPanel.Controls.Add(this._activateButton);
			this._buttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this._buttonPanel.Margin = new System.Windows.Forms.Padding(0, 12, 0, 0);
			// 
			// _cancelButton
			// 
			this._cancelButton.AutoSize = true;
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Text = "Cancel";
			// 
			// _activateButton
			// 
			this._activateButton.AutoSize = true;
			this._activateButton.Text = "Activate";
			this._activateButton.Click += new System.EventHandler(this._activateButton_Click);
			// 
			// ReceiveResponseDlg
			// 
			this.AcceptButton = this._activateButton;
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(480, 160);
			this.Controls.Add(this._layoutPanel);
			this.Font = Properties.Settings.Default.DefaultFont;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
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
		private System.Windows.Forms.Label _textLabel;
		private System.Windows.Forms.TextBox _fileTextBox;
		private System.Windows.Forms.Button _browseButton;
		private System.Windows.Forms.FlowLayoutPanel _buttonPanel;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _activateButton;
	}
	#endregion
}
