/*
 * User name and password dialog that does no checking of its own. OK and Cancel close it through
 * their DialogResult, and the two text boxes are internal, so code in the same assembly reads them
 * after ShowDialog returns.
 */
using System.Windows.Forms;

namespace Veldetor.Core.Security.FormsSecurity
{
    /// <summary>
    /// Asks the user name and password; FormsAuthorization checks them against the users, or the
    /// password against the administrator password.
    /// </summary>
    public class FormsLogon : TelraraForm
    {
        private DialogHead dialogHead1;
        private Label lblUserName;
        internal TextBox txtUserName;
        private Label lblPassword;
        internal TextBox txtPassword;
        private Button btnOK;
        private Button btnCancel;

        public FormsLogon()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.dialogHead1 = new Veldetor.Core.DialogHead();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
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
            this.dialogHead1.Description = "Enter your user name and password.";
            this.dialogHead1.Dock = System.Windows.Forms.DockStyle.Top;
            this.dialogHead1.Name = "dialogHead1";
            this.dialogHead1.Size = new System.Drawing.Size(320, 64);
            this.dialogHead1.TabStop = false;
            this.dialogHead1.Text = "Login";
            // 
            // lblUserName
            // 
            this.lblUserName.Location = new System.Drawing.Point(12, 80);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(90, 20);
            this.lblUserName.TabIndex = 0;
            this.lblUserName.Text = "&User name:";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(108, 78);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(200, 20);
            this.txtUserName.TabIndex = 1;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(12, 108);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(90, 20);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "&Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(108, 106);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(200, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(142, 144);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 24);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(228, 144);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            // 
            // FormsLogon
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 180);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.dialogHead1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormsLogon";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Veldetor Login";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
