/*
 * Modal first-start dialog that reads a numeric PIN, writes a key request for it to KeyRequest.xml
 * in the key store's folder, and tries to hand that file to the mail program through Mapi. Execute
 * creates and shows the form. OK validates the PIN, writes the request and mails it, in that
 * order, and only then sets DialogResult to close the dialog. Cancel or Escape closes it through
 * the cancel button's DialogResult, and nothing is written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Veldetor.Core.Mail;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Setup.Client;

namespace BelteVo
{
	#region AskPINdlg
	/// <summary>
	/// Asks for the PIN on the first start. The PIN becomes the requested ID: a key request for it
	/// is written beside the key store file and sent to the vendor as a mail attachment.
	/// </summary>
	public class AskPINdlg : Form
	{
		public AskPINdlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the dialog. Closing it without a valid PIN writes nothing.
		/// </summary>
		public static void Execute()
		{
			// A form shown with ShowDialog is not disposed when it closes, so the using block
			// disposes it after ShowDialog returns.
			using (AskPINdlg dlg = new AskPINdlg())
				dlg.ShowDialog();
		}

		private void _okButton_Click(object sender, EventArgs e)
		{
			// Digits only: no sign, no blanks, so an empty PIN is refused as well.
			int pin;
			// Overflow also fails: "3000000000" exceeds int.MaxValue and is refused. "0042" is
			// accepted as 42, so the request and the mail carry 42.
			if (!int.TryParse(_pinTextBox.Text, NumberStyles.None, CultureInfo.InvariantCulture, out pin))
			{
				MessageBox.Show(this, "Please enter your PIN. It consists of digits only.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// DialogResult stays unset, so the dialog remains open and the user can retype.
				_pinTextBox.Focus();
				return;
			}

			// Writing the request registers the setup key and the requested ID, which creates the
			// key store file.
			string requestFileName = Path.Combine(Path.GetDirectoryName(Program.KeyStoreFileName), "KeyRequest.xml");
			RequestParameters request = new RequestParameters();
			request.Select(pin, true);
			// File.Create overwrites a KeyRequest.xml left by an earlier attempt. For example, a
			// key store at C:\Data\keys.dat gives C:\Data\KeyRequest.xml.
			new ClientController(Program.KeyStore).Request(new TargetParameters(File.Create(requestFileName)), request);

			string address = Properties.Settings.Default.KeyRequestEmailAddress;
			string sent;
			try
			{
				// Only ApplicationException is caught here. The request file is already on disk,
				// so if mailing fails the message asks the user to send it themselves.
				Mapi.SendMail(new string[] { address }, "BelteVo key request", "Key request for PIN " + pin + ".", new string[] { requestFileName });
				sent = "has been handed to your mail program, addressed to";
			}
			catch (ApplicationException)
			{
				sent = "could not be handed to your mail program. Please send it to";
			}
			MessageBox.Show(this, string.Format("Your key request is saved as\n{0}\nand {1} {2}.\n\nWhen the reply arrives, start BelteVo again and select the reply file.", requestFileName, sent, address), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

			// This line is reached whether or not mailing succeeded, and it closes the modal
			// dialog.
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
			this._pinTextBox = new System.Windows.Forms.TextBox();
			this._buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._layoutPanel.SuspendLayout();
			this._buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _layoutPanel
			// 
			this._layoutPanel.ColumnCount = 1;
			this._layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._layoutPanel.Controls.Add(this._titleLabel, 0, 0);
			this._layoutPanel.Controls.Add(this._textLabel, 0, 1);
			this._layoutPanel.Controls.Add(this._pinTextBox, 0, 2);
			this._layoutPanel.Controls.Add(this._buttonPanel, 0, 3);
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
			this._titleLabel.Text = "Welcome to BelteVo";
			// 
			// _textLabel
			// 
			this._textLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._textLabel.Text = "Please enter the PIN you received with BelteVo. A key request for it is created "
				+ "and sent to " + Properties.Settings.Default.KeyRequestEmailAddress + ".";
			// 
			// _pinTextBox
			// 
			this._pinTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// _buttonPanel
			// 
			this._buttonPanel.AutoSize = true;
			this._buttonPanel.Controls.Add(this._cancelButton);
			this._buttonPanel.Controls.Add(this._okButton);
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
			// _okButton
			// 
			this._okButton.AutoSize = true;
			this._okButton.Text = "OK";
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// AskPINdlg
			// 
			this.AcceptButton = this._okButton;
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(440, 180);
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
		private System.Windows.Forms.TextBox _pinTextBox;
		private System.Windows.Forms.FlowLayoutPanel _buttonPanel;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okButton;
	}
	#endregion
}
