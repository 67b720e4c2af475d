/*
 * Edits one User object in place through a fixed dialog. Text boxes write to the user on every
 * change, and the two role lists call AddRole and RemoveRole as roles move between them. Three
 * cascaded combos pick the company, module and state stored in OpenCompany, OpenModule and
 * OpenState. Setting the User property loads everything: the boxes are filled first, then modules,
 * then companies, then states through the selection handlers. Company and module types are found
 * by name through reflection and used through dynamic, so this assembly compiles without
 * referencing them.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace Veldetor.Core.Security
{
    /// <summary>
    /// The OK button closes the dialog through its DialogResult. By then, all edits have already
    /// been applied to the User object, which callers read back through the User property.
    /// </summary>
    public class UserRolesForm : TelraraForm
    {
        private DialogHead dialogHead1;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Button button1;
        private Label label1;
        private Label label2;
        private TextBox txtUserName;
        private ListBox lstSelected;
        private ListBox lstAvailable;
        private Button btnUnselect;
        private Button btnSelect;
        private System.ComponentModel.Container components = null;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private TextBox txtFullName;
        private TextBox txtWinName;
        private TextBox txtPassword;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label7;
        private Label label8;
        private ComboBox cbModule;
        private ComboBox cbState;
        private Label label9;
        private ComboBox cbCompany;
        /// <summary>
        /// The user being edited, shared by every handler below. It is null until the User setter
        /// runs, which is why the TextChanged handlers test for null before writing.
        /// </summary>
        private User _user;
        /// <summary>
        /// The company object currently chosen in cbCompany, typed dynamic because its class is
        /// known only at runtime. FillStates passes it to the factory's GetStates and returns early
        /// while it is null.
        /// </summary>
        private dynamic _company;

        public UserRolesForm() {

            InitializeComponent();
        }

        /// <summary>
        /// Releases designer components only on an explicit Dispose, not from a finalizer, then
        /// lets the base form dispose its child controls.
        /// </summary>
        protected override void Dispose( bool disposing ) {

            if( disposing && components != null) {

                components.Dispose();
            }

            base.Dispose( disposing );
        }

        #region IVS generated code
        /// <summary>
        /// Builds the layout: tableLayoutPanel1 holds the user-field group, the role-list group and
        /// the OK button, with text and positions taken from resources. It also attaches the change
        /// handlers, so they are already live when the User setter fills the controls.
        /// </summary>
        private void InitializeComponent() {

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (UserRolesForm));
            dialogHead1 = new Veldetor.Core.DialogHead();
            groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.txtFullName = new System.Windows.Forms.TextBox();
            this.txtWinName = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.cbModule = new System.Windows.Forms.ComboBox();
            this.cbState = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cbCompany = new System.Windows.Forms.ComboBox();
            groupBox2 = new System.Windows.Forms.GroupBox();
            label2 = new System.Windows.Forms.Label();
            lstSelected = new System.Windows.Forms.ListBox();
            btnUnselect = new System.Windows.Forms.Button();
            btnSelect = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            lstAvailable = new System.Windows.Forms.ListBox();
            this.button1 = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            groupBox1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            groupBox2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dialogHead1
            // 
            resources.ApplyResources(this.dialogHead1, "dialogHead1");
            this.dialogHead1.BackColor = System.Drawing.SystemColors.Window;
            this.dialogHead1.CausesValidation = false;
            this.dialogHead1.Name = "dialogHead1";
            this.dialogHead1.TabStop = false;
            // 
            // groupBox1
            // 
            resources.ApplyResources(groupBox1, "groupBox1");
            this.tableLayoutPanel1.SetColumnSpan(groupBox1, 2);
            groupBox1.Controls.Add(this.tableLayoutPanel2);
            groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label3, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label5, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.label6, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.txtUserName, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.txtFullName, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.txtWinName, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.txtPassword, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.label7, 0, 6);
            this.tableLayoutPanel2.Controls.Add(this.label8, 0, 7);
            this.tableLayoutPanel2.Controls.Add(this.cbModule, 1, 6);
            this.tableLayoutPanel2.Controls.Add(this.cbState, 1, 7);
            this.tableLayoutPanel2.Controls.Add(this.label9, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.cbCompany, 1, 5);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // txtUserName
            // 
            resources.ApplyResources(this.txtUserName, "txtUserName");
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.TextChanged += new System.EventHandler(this.txtUserName_TextChanged);
            // 
            // txtFullName
            // 
            resources.ApplyResources(this.txtFullName, "txtFullName");
            this.txtFullName.Name = "txtFullName";
            this.txtFullName.TextChanged += new System.EventHandler(this.txtFullName_TextChanged);
            // 
            // txtWinName
            // 
            resources.ApplyResources(this.txtWinName, "txtWinName");
            this.txtWinName.Name = "txtWinName";
            this.txtWinName.TextChanged += new System.EventHandler(this.txtWinName_TextChanged);
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // cbModule
            // 
            resources.ApplyResources(this.cbModule, "cbModule");
            this.cbModule.FormattingEnabled = true;
            this.cbModule.Name = "cbModule";
            this.cbModule.SelectedIndexChanged += new System.EventHandler(this.cbModule_SelectedIndexChanged);
            // 
            // cbState
            // 
            resources.ApplyResources(this.cbState, "cbState");
            this.cbState.FormattingEnabled = true;
            this.cbState.Name = "cbState";
            this.cbState.SelectedIndexChanged += new System.EventHandler(this.cbState_SelectedIndexChanged);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // cbCompany
            // 
            resources.ApplyResources(this.cbCompany, "cbCompany");
            this.cbCompany.FormattingEnabled = true;
            this.cbCompany.Name = "cbCompany";
            this.cbCompany.SelectedIndexChanged += new System.EventHandler(this.cbCompany_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            resources.ApplyResources(groupBox2, "groupBox2");
            this.tableLayoutPanel1.SetColumnSpan(groupBox2, 2);
            groupBox2.Controls.Add(label2);
            groupBox2.Controls.Add(lstSelected);
            groupBox2.Controls.Add(btnUnselect);
            groupBox2.Controls.Add(btnSelect);
            groupBox2.Controls.Add(label1);
            groupBox2.Controls.Add(lstAvailable);
            groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            groupBox2.Name = "groupBox2";
            groupBox2.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // lstSelected
            // 
            resources.ApplyResources(lstSelected, "lstSelected");
            lstSelected.Name = "lstSelected";
            lstSelected.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            // 
            // btnUnselect
            // 
            resources.ApplyResources(btnUnselect, "btnUnselect");
            btnUnselect.Name = "btnUnselect";
            btnUnselect.Click += new System.EventHandler(this.btnUnselect_Click);
            // 
            // btnSelect
            // 
            resources.ApplyResources(btnSelect, "btnSelect");
            btnSelect.Name = "btnSelect";
            btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // lstAvailable
            // 
            resources.ApplyResources(lstAvailable, "lstAvailable");
            lstAvailable.Name = "lstAvailable";
            lstAvailable.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Name = "button1";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(groupBox1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(groupBox2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.button1, 1, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // UserRolesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.button1;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.dialogHead1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserRolesForm";
            this.ShowInTaskbar = false;
            groupBox1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            groupBox2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The setter is the only entry point that loads the dialog. The getter returns the same
        /// instance, carrying whatever the controls changed.
        /// </summary>
        public virtual User User {

            set {

                // The TextChanged handlers write back to _user as each box is filled; _user is
                // assigned first so those writes land on the new user rather than being skipped or
                // hitting the old one.
                _user           = value;

                txtUserName.Text  = _user.Name;

                txtFullName.Text  = _user.FullName;

                txtWinName.Text   = _user.WindowsName;

                txtPassword.Text = _user.Password;

                // Must run after _user is set: ResetLists reads User.OpenCompany, OpenModule and
                // OpenState, and a null _user throws here.
                ResetLists();
            }

            get {

                return _user;
            }
        }

        /// <summary>
        /// Places each role from TelraraApp.Secure.Roles in exactly one list, decided by IsInRole
        /// on the role name. Both lists are cleared first, so calling this again for another user
        /// leaves no roles behind.
        /// </summary>
        protected virtual void ResetLists() {

            lstAvailable.Items.Clear();

            lstSelected.Items.Clear();

            foreach( Role role in TelraraApp.Secure.Roles) {
                
                if (_user.IsInRole(role.Name)) {
                  
                    lstSelected.Items.Add(role);

                } else  {
                  
                    lstAvailable.Items.Add(role);
                }
            }

            // Modules are filled before companies because selecting a company raises
            // cbCompany_SelectedIndexChanged, which calls FillStates and needs cbModule already
            // populated to list states.
            FillModules();

            FillCompanies();
        }

        private void FillCompanies() {
            
            cbCompany.Items.Clear();
            
            // Loaded by name at runtime so this assembly does not reference Veldetor.BL; when that
            // assembly is absent the combo stays empty and the method returns.
            var ct = Type.GetType("Veldetor.BL.Company,Veldetor.BL");

            if (ct == null)
                return;

            // LoadAll is called static with one bool argument; a null result would throw on Length
            // below.
            object[] companies = ct.GetMethod("LoadAll").Invoke(null, new object[] { false }) as object[];

            if (companies.Length == 0)
                return;
            
            // Companies are matched to OpenCompany by ID. Setting SelectedItem inside the loop
            // raises cbCompany_SelectedIndexChanged at once, which fills states for the module
            // already chosen. For example, with IDs 1 and 3 and OpenCompany 3, the second item is
            // selected and the combo stays enabled.
            foreach (dynamic company in companies)
            {
                cbCompany.Items.Add(company);
                
                if (company.ID == User.OpenCompany)
                    cbCompany.SelectedItem = company;
            }

            // With a single company the choice is fixed, so the combo is disabled and that company
            // is selected automatically.
            cbCompany.Enabled = cbCompany.Items.Count > 1;

            // Example: a single company with ID 5 while OpenCompany is 2 matches nothing in the
            // loop. Selecting it here makes the handler set OpenCompany to 5 and clear the module
            // selection.
            if (cbCompany.SelectedItem == null && cbCompany.Items.Count == 1)
                cbCompany.SelectedItem = cbCompany.Items[0];
        }

        private void cbCompany_SelectedIndexChanged(object sender, EventArgs e)
        {
            _company = cbCompany.SelectedItem;

            // Changing company clears the module selection, which in turn clears OpenModule and
            // OpenState through the module handler.
            if (this.User.OpenCompany != _company.ID)
            {
                this.User.OpenCompany = _company.ID;
                cbModule.SelectedItem = null;
            }
            
            // Runs even when the company did not change, so the state list always reflects the
            // current company and module pair.
            FillStates();
        }

        private void FillModules() {

            // Resolved by name like the company type; without that assembly no modules are
            // offered.
            var iTab = Type.GetType("Veldetor.UI.States.ITabFactory,Veldetor.UI");

            if (iTab == null)
                return;
            
           // ToList forces every assembly scan before any factory is created; TelraraApp.LoadObject
           // returning null drops that type from the list.
           var factories = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()
                                .Where(t => ! t.IsInterface)
                                .Where(t => iTab.IsAssignableFrom(t)))
                                .ToList()
                                .Select(ft => TelraraApp.LoadObject(ft, new object[0]))
                                .Where(f => f != null);
            
            cbModule.Items.Clear();

            foreach (var f in factories)
            {
                // Each factory is wrapped so the combo shows a short name while the factory object
                // stays available for GetStates.
                FactoryItem fi = FactoryItem.Instance(f);
                cbModule.Items.Add(fi);

                // Matches the stored OpenModule string against the "TypeFullName,AssemblyName"
                // form built by FactoryFullName.
                if (fi.FactoryFullName == this.User.OpenModule)
                {
                    cbModule.SelectedItem = fi;
                }
            }
        }

        private void cbModule_SelectedIndexChanged(object sender, EventArgs e)
        {
            FactoryItem fi = cbModule.SelectedItem as FactoryItem;

            // Clearing the module also clears OpenModule and the state, so the user never keeps a
            // state from a module no longer chosen.
            if (fi == null)
            {
                User.OpenModule = null;
                cbState.SelectedItem = null;
                return;
            }

            // Only a real change of module resets the state; reselecting the same module keeps
            // OpenState.
            if (User.OpenModule != fi.FactoryFullName)
            {
                User.OpenModule = fi.FactoryFullName;
                cbState.SelectedItem = null;
            }

            // Runs after OpenModule is updated, so FillStates matches states against the newly
            // chosen module.
            FillStates();
        }

        /// <summary>
        /// Combo item for a module: ToString gives the short display name, and Factory keeps the
        /// object whose GetStates lists the module's states.
        /// </summary>
        internal class FactoryItem
        {
            public string Name { get; set; }

            public dynamic Factory { get; set; }

            public override string ToString()
            {
                return Name;                
            }

            /// <summary>
            /// Builds "Namespace.Type,AssemblyName", for example "A.B.SalesTabFactory,A.UI"; the
            /// assembly part is the first comma field of Assembly.FullName, dropping version and
            /// key.
            /// </summary>
            public string FactoryFullName
            {
                get
                {
                    dynamic factory = Factory;

                    string type = factory.GetType().FullName;

                    string asm = ((string)factory.GetType().Assembly.FullName).Split(',').FirstOrDefault();

                    return type + "," + asm;
                }
            }

            /// <summary>
            /// Shows the last dot-separated segment of ToString without "TabFactory", so
            /// "A.B.SalesTabFactory" displays as "Sales".
            /// </summary>
            public static string FactoryNameUI(object f)
            {
                    string[] parts = f.ToString().Split('.');

                    int len = parts.Length;

                    // Split always returns at least one element, so the index is never out of
                    // range. A string with no dots is used whole, minus any "TabFactory".
                    return parts[len - 1].Replace("TabFactory","");

            }
            public static FactoryItem Instance(object f)
            {
                return new FactoryItem { Name = FactoryNameUI(f), Factory = f };
            }
        }

        private void FillStates() {

            // Disabled and emptied first so every early return leaves no stale states from a
            // previous company or module.
            cbState.Enabled = false;

            cbState.Items.Clear();
            
            if (_company == null)
                return;

            FactoryItem fi = cbModule.SelectedItem as FactoryItem;

            if (fi == null)
                return;
            
            // GetStates is bound at runtime on the factory and receives the dynamic company. Its
            // result is treated as a sequence of state objects of any type.
            foreach (var state in (IEnumerable<dynamic>)fi.Factory.GetStates(_company))
            {
                dynamic uiState = StateItem.Instance(state);

                cbState.Items.Add(uiState);

                // Selecting a match raises cbState_SelectedIndexChanged, which writes OpenState
                // and OpenArgs from that state again.
                if (uiState.StateFullName == this.User.OpenState)
                {
                    cbState.SelectedItem = uiState;
                }
            }

            // Same rule as companies: one state is selected automatically and the combo stays
            // disabled; zero states clear OpenState.
            cbState.Enabled = cbState.Items.Count > 1;

            if (cbState.SelectedItem == null && cbState.Items.Count == 1)
                cbState.SelectedItem = cbState.Items[0];

            // With no states left, OpenState is cleared here because no selection event fires to
            // do it.
            if (cbState.Items.Count == 0)
            {
                User.OpenState = null;
            }
        }
        /// <summary>
        /// Combo item for a state: ToString gives Name, and State keeps the object whose type
        /// identifies it and whose StateArgs supplies OpenArgs.
        /// </summary>
        internal class StateItem
        {
            public string Name { get; set; }
            public dynamic State { get; set; }

            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Same "TypeFullName,AssemblyName" form as FactoryFullName, compared with
            /// User.OpenState in FillStates.
            /// </summary>
            public string StateFullName {
                get {

                    string type = State.GetType().FullName;

                    string asm = ((string)State.GetType().Assembly.FullName).Split(',').FirstOrDefault();

                    return type + "," + asm;
                }
            }

            /// <summary>
            /// Example: a state whose StateName returns "Open" shows as "Open". One without that
            /// member shows its ToString, by default its type's full name.
            /// </summary>
            public static string StateNameUI(dynamic s)
            {
                // State objects without a StateName member throw at runtime through dynamic
                // binding; ToString is used for them instead.
                try {
                    return s.StateName;
                }
                catch {
                    return s.ToString();
                }
            }

            public static StateItem Instance(object t)
            {
                return new StateItem { Name = StateNameUI(t), State = t };
            }
        }

        private void cbState_SelectedIndexChanged(object sender, EventArgs e)
        {

            // A null selection, from clearing or from FillStates emptying the combo, is handled by
            // the first branch.
            StateItem si = cbState.SelectedItem as StateItem;

            if (si == null)
            {
                User.OpenState = null;
                return;
            }

            User.OpenState = si.StateFullName;

            // OpenArgs is set only when a state is chosen; clearing the state leaves the previous
            // OpenArgs in place.
            User.OpenArgs = si.State.StateArgs();
        }

        private void btnSelect_Click(object sender, EventArgs e) {

            // The selection is copied to an array first because removing items from lstAvailable
            // changes SelectedItems while it is enumerated.
            Role[] selected = new Role[lstAvailable.SelectedItems.Count];

            lstAvailable.SelectedItems.CopyTo(selected,0);

            foreach( Role role in selected) {
                
                lstAvailable.Items.Remove( role);

                // Moved roles are appended to the end of the target list, so list order no longer
                // follows Secure.Roles until ResetLists runs again.
                lstSelected.Items.Add( role);

                // Role changes go to the user at once; the role name comes from Role.ToString,
                // which is also what the list displays.
                User.AddRole( role.ToString());
            }
        }

        private void btnUnselect_Click(object sender, EventArgs e) {

            // Copied before removal for the same reason as in btnSelect_Click.
            Role[] unselected = new Role[lstSelected.SelectedItems.Count];

            lstSelected.SelectedItems.CopyTo( unselected, 0);

            foreach( Role role in unselected) {
                      
                lstSelected.Items.Remove( role);

                lstAvailable.Items.Add( role);

                User.RemoveRole( role.ToString());
            }
        }

        /// <summary>
        /// The dialog closes through the DialogResult.OK set on button1, not through this handler.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// Writes the box into the matching user property on every keystroke, so the user always
        /// holds the box's current text. The other three text handlers follow the same pattern.
        /// </summary>
        private void txtUserName_TextChanged(object sender, EventArgs e) {
            
            if (_user != null) {
                _user.Name = txtUserName.Text;
            }
        }

        private void txtFullName_TextChanged(object sender, EventArgs e) {
            
            if (_user != null) {
              
                _user.FullName = txtFullName.Text;
            }
        }

        private void txtWinName_TextChanged(object sender, EventArgs e) {
            
            if (_user != null) {
               
                _user.WindowsName = txtWinName.Text;
            }
        }

        private void txtPassword_TextChanged(object sender, EventArgs e) {
           
            if (_user != null) {
               
                _user.Password = txtPassword.Text;
            }
        }
        
    }



}
