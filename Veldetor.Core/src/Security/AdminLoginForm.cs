/*
 * Modal administrator password dialog. btnOK_Click asks TelraraApp.Secure.IsAdminPassword and sets
 * DialogResult OK only when it returns true. Cancel closes the dialog through its DialogResult.
 */
using System;
using System.Windows.Forms;

namespace Veldetor.Core.Security {
	/// <summary>
	/// Asks the administrator password; OK closes the dialog only when
	/// TelraraSecurity.IsAdminPassword accepts it.
	/// </summary>
	public class AdminLoginForm : TelraraForm {
		private DialogHead dialogHead1;
		private Label lblPassword;
		private TextBox txtPassword;
		private Button btnOK;
		private Button btnCancel;

		public AdminLoginForm() {
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.dialogHead1 = new Veldetor.Core.DialogHead();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// dialogHead1
			// 
			this.dialogHead1.BackColor = System.Drawing.SystemColors.Window;
			this.dialogHead1.CausesValidation = false;
			this.dialogHead1.Description = "Enter the administrator password.";
			this.dialogHead1.Dock = System.Windows.Forms.DockStyle.Top;
			this.dialogHead1.Name = "dialogHead1";
			this.dialogHead1.Size = new System.Drawing.Size(320, 64);
			this.dialogHead1.TabStop = false;
			this.dialogHead1.Text = "Administrator";
			// 
			// lblPassword
			// 
			this.lblPassword.Location = new System.Drawing.Point(12, 80);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(90, 20);
			this.lblPassword.TabIndex = 0;
			this.lblPassword.Text = "&Password:";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(108, 78);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(200, 20);
			this.txtPassword.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(142, 116);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 24);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(228, 116);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// AdminLoginForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 152);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.dialogHead1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdminLoginForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Administrator Login";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// A wrong password keeps the dialog open and says so in the head.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e) {
			if (TelraraApp.Secure.IsAdminPassword(txtPassword.Text)) {
				DialogResult = DialogResult.OK;
			}
			else {
				dialogHead1.Description = "The password is not correct.";
				// Selecting the wrong text lets the next keystrokes replace it.
				txtPassword.SelectAll();
				txtPassword.Focus();
			}
		}
	}
}
