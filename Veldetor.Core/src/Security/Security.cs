/*
 * Keeps the application's roles in a collection ordered by name and reports its changes to data
 * binding. It also provides an administrator-only dialog that edits that shared collection in a
 * grid. Lookups by name first call Sort, then binary-search the inner list, comparing each Role
 * against the name string. Sort only runs when an insert or a rename has cleared the sorted flag.
 * Inserts, removals and clears raise ListChanged, and removals and clears also raise RoleRemoved.
 */
#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Veldetor.Core;
using System.DirectoryServices;
using System.Collections.Generic;

#endregion

namespace Veldetor.Core.Security {
	/// <summary>
	/// Enthält Rollen
	/// </summary>
	[Serializable]
	public class RoleCollection : CollectionBase, IComponent, IDisposable, IBindingList {
		
		#region Named binding list events
		
		/// <summary>
		/// Backing delegate for IBindingList.ListChanged; not serialized, so subscribers such as a
		/// bound grid are not carried into a serialized copy.
		/// </summary>
		[NonSerialized]
		private ListChangedEventHandler onListChanged;

		[NonSerialized]
		private TelraraEventHandler onRoleRemoved;

		#endregion

		#region Add methods

		/// <summary>
		/// A duplicate name returns the role already stored instead of adding a second one.
		/// </summary>
		public virtual Role Add(string name) {
			if (Contains(name)) {
				return this[name];
			}
			else {
				return Add(new Role(name));
			}
		} 

		/// <summary>
		/// Duplicates are matched by name. A different Role object named like a stored one gets the
		/// stored role back, and the argument stays out of the list with its Parent unchanged.
		/// </summary>
		public virtual Role Add(Role role) {

			if (Contains(role.Name)) {
				return this[role.Name];
			}

			// List.Add goes through OnInsertComplete, which clears the sorted flag, so the new
			// role sits at the end until the next lookup sorts it.
			List.Add(role);

			if (role.Parent == null) {
				role.Parent = this;
			}

			// The reported index is the position before any re-sort, typically the last slot.
			OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, List.IndexOf(role)));

			return role;
		}
		
		/// <summary>
		/// A missing old name is ignored. The new name leaves the list to be sorted again at the next
		/// lookup (Role.Name marks its Parent unsorted).
		/// </summary>
		public virtual void Rename(string oldName, string newName) {
			Role role = this[oldName];
			if (role == null) {
				return;
			}
			role.Name = newName;
		}
			
		public virtual void AddRange(ICollection roles) {
			foreach (Role role in roles) {
				Add(role);
			}
		}

		#endregion	
		
		#region Contains
		
		public virtual bool Contains(string roleName) {
			// Binary search needs sorted order, so any insert or rename since the last sort is
			// folded in here first.
			Sort();
			return (InnerList.BinarySearch(roleName) >= 0);
		}

		#endregion

		#region Sort

		/// <summary>
		/// Not serialized, so it is false after deserialization and the first lookup sorts the
		/// list.
		/// </summary>
		[NonSerialized]
		private bool _sorted = false;

		/// <summary>
		/// Sorting is skipped while the flag holds; inserts and renamed roles clear it, and removals
		/// keep the order intact.
		/// </summary>
		public virtual void Sort() {
			if (_sorted == false) {
				// Sorting through InnerList bypasses the CollectionBase hooks and raises no insert
				// or remove events, so the Reset below tells bound views that positions moved.
				InnerList.Sort();
				_sorted = true;
				OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
			}

		}

		/// <summary>
		/// Called by Role.Name: a renamed role leaves the order to be sorted again at the next lookup.
		/// </summary>
		internal void RoleRenamed() {
			_sorted = false;
		}
		#endregion

		#region Indexer
		
		/// <summary>
		/// Does not sort: the index refers to the current order, which after an insert may still be
		/// unsorted.
		/// </summary>
		public virtual Role this[int index] {
			get { return (Role) List[index]; }
		}

		public virtual Role this[string roleName] {
			get {
				Sort();
				int index = InnerList.BinarySearch(roleName);
				// A missing name yields null rather than an exception; Rename uses this to ignore
				// unknown names.
				if (index < 0) {
					return null;
				}
				else {
					return InnerList[index] as Role;
				}
			}
		}

		#endregion

		#region Remove methods

		public virtual void Remove(Role r) {
			List.Remove(r);
		} 

		public virtual void Remove(string roleName) {
			// Linear scan with Role.CompareTo against the name, so no sort is needed; only the
			// first match is removed.
			for (int i=0; i<this.Count; i++) {
				if (this[i].CompareTo(roleName) == 0) {
					Remove(this[i]);
					return;
				}
			}
		}

		#endregion
		
		#region ToArray

		public virtual Role[] ToArray() {
			Sort();
			return (Role[]) InnerList.ToArray(typeof(Role));
		}

		#endregion

		#region Collection Overrides
		
		protected override void OnInsertComplete(int index, object value) {
			base.OnInsertComplete (index, value);
			_sorted = false;
		}

		protected override void OnClearComplete() {
			base.OnClearComplete ();
			// A clear carries no single removed role, so handlers receive empty event args.
			OnRoleRemoved(TelraraEventArgs.Empty);
			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0, 0));
		}

		protected override void OnRemoveComplete(int index, object value) {
			base.OnRemoveComplete (index, value);
			TelraraEventArgs e = new TelraraEventArgs(value);
			OnRoleRemoved(e);
			OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
		}
		
		#endregion
				
		#region Events
		
		public event TelraraEventHandler RoleRemoved {
			add { onRoleRemoved += value; }
			remove { onRoleRemoved -= value; }
		}

		protected virtual void OnRoleRemoved(TelraraEventArgs e) {
			if (onRoleRemoved != null) {
				onRoleRemoved.Invoke(this, e);
			}
		}

		protected virtual void OnListChanged(ListChangedEventArgs e) {
			if (onListChanged != null) {
				onListChanged(this, e);
			}
		}
		
		#endregion

		#region IComponent Members

		[NonSerialized]
		private ISite _site;

		public event EventHandler Disposed;

		ISite IComponent.Site {
			get { return _site; }
			set { _site = value; }
		}

		void IDisposable.Dispose() {
			if (Disposed != null) {
				Disposed(this, EventArgs.Empty);
			}
		}

		#endregion
		
		#region IBindingList Members
		void IBindingList.AddIndex(PropertyDescriptor property) {
			throw new NotSupportedException ();
		}

		void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) {
			throw new NotSupportedException ();
		}

		int IBindingList.Find(PropertyDescriptor property, object key) {
			throw new NotSupportedException ();
		}

		void IBindingList.RemoveSort() {
			throw new NotSupportedException ();
		}

		object IBindingList.AddNew() {
			// If a role with this name already exists, Add returns it, and that existing role is
			// the one re-parented and given the new state.
			Role newRole = Add ("New role");
			newRole.Parent = this;
			newRole.SetNewState ();
			return newRole;
		}

		void IBindingList.RemoveIndex(PropertyDescriptor property) {
			throw new NotSupportedException ();
		}

		PropertyDescriptor IBindingList.SortProperty {
			get { throw new NotSupportedException (); }
		}

		bool IBindingList.AllowNew {
			get { return true; }
		}

		bool IBindingList.AllowRemove {
			get { return true;  }
		}

		bool IBindingList.AllowEdit {
			get { return true; }
		}

		bool IBindingList.SupportsSorting {
			get { return false; }
		}

		bool IBindingList.IsSorted {
			// Reports sorted although ApplySort is unsupported, because the collection keeps its
			// own name order through Sort.
			get { return true; }
		}

		bool IBindingList.SupportsSearching {
			get { return false; }
		}

		ListSortDirection IBindingList.SortDirection {
			get { throw new NotSupportedException (); }
		}

		event ListChangedEventHandler IBindingList.ListChanged {
			add { onListChanged += value; }
			remove { onListChanged -= value; }
		}

		bool IBindingList.SupportsChangeNotification {
			get { return true; }
		}
		#endregion
	}

	/// <summary>
	/// Zusammenfassung für RoleAdminForm.
	/// </summary>
	public class RoleAdminForm : TelraraForm {
		private System.Windows.Forms.DataGrid dataGrid1;
		/// <summary>
		/// InitializeComponent fills this with an empty collection; the constructor then replaces
		/// it with the shared roles.
		/// </summary>
		private Veldetor.Core.Security.RoleCollection Roles;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
		private System.Windows.Forms.Button button1;
		private DialogHead dialogHead1;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RoleAdminForm() {
			// Non-administrators are refused before any control is created.
			if (!TelraraApp.Secure.IsAdministrator)
				throw new AccessDeniedException ();

			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
			// Swaps in the shared application roles, so edits made in the grid change them
			// directly rather than a copy.
			Roles = TelraraApp.Secure.Roles;
			Roles.Sort ();
			dataGrid1.DataSource = Roles;
			// Mono's grid edits the new row of an empty list without calling AddNew, so a name typed
			// there has no role to go to: entering the grid moves onto that row, which adds the role.
			// Close comes first in the tab order, so a click on the new row reaches the grid.
			dataGrid1.Enter += delegate { if (Roles.Count == 0) dataGrid1.CurrentCell = new DataGridCell (0, 0); };
			// Mono's grid ignores the Reset raised by the sort in AddNew, so it repaints the moved rows
			// when it moves onto the new row.
			dataGrid1.CurrentCellChanged += delegate { dataGrid1.Invalidate (); };
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing && components != null) {
				components.Dispose();
			}
			// The shared application roles outlive the form, so the grid lets go of them.
			if (disposing)
				dataGrid1.DataSource = null;
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor bearbeitet werden.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RoleAdminForm));
			this.dataGrid1 = new System.Windows.Forms.DataGrid();
			this.Roles = new Veldetor.Core.Security.RoleCollection();
			this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.button1 = new System.Windows.Forms.Button();
			this.dialogHead1 = new Veldetor.Core.DialogHead();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid1
			// 
			this.dataGrid1.AccessibleName = "DataGrid";
			this.dataGrid1.AccessibleRole = System.Windows.Forms.AccessibleRole.Table;
			this.dataGrid1.AlternatingBackColor = System.Drawing.SystemColors.ControlLight;
			this.dataGrid1.BackgroundColor = System.Drawing.SystemColors.Control;
			this.dataGrid1.CaptionVisible = false;
			this.dataGrid1.DataMember = "";
			this.dataGrid1.DataSource = this.Roles;
			this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid1.Location = new System.Drawing.Point(8, 72);
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.PreferredColumnWidth = 150;
			this.dataGrid1.Size = new System.Drawing.Size(384, 216);
			this.dataGrid1.TabIndex = 2;
			this.dataGrid1.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																								  this.dataGridTableStyle1});
			this.dataGrid1.Layout += new System.Windows.Forms.LayoutEventHandler(this.dataGrid1_Layout);
			// 
			// dataGridTableStyle1
			// 
			this.dataGridTableStyle1.AlternatingBackColor = System.Drawing.SystemColors.ControlLight;
			this.dataGridTableStyle1.DataGrid = this.dataGrid1;
			this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
																												  this.dataGridTextBoxColumn1});
			this.dataGridTableStyle1.GridLineColor = System.Drawing.SystemColors.ControlDark;
			this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGridTableStyle1.MappingName = "RoleCollection";
			this.dataGridTableStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			this.dataGridTableStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			// 
			// dataGridTextBoxColumn1
			// 
			this.dataGridTextBoxColumn1.Format = "";
			this.dataGridTextBoxColumn1.FormatInfo = null;
			this.dataGridTextBoxColumn1.HeaderText = "Naam";
			this.dataGridTextBoxColumn1.MappingName = "Name";
			this.dataGridTextBoxColumn1.Width = 250;
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button1.Location = new System.Drawing.Point(312, 304);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 24);
			this.button1.TabIndex = 1;
			this.button1.Text = "Close";
			// 
			// dialogHead1
			// 
			this.dialogHead1.BackColor = System.Drawing.SystemColors.Window;
			this.dialogHead1.CausesValidation = false;
			this.dialogHead1.Description = "Maintain the possible roles that Veldetor has for its security. Roles will typic" +
				"ally map to companies.";
			this.dialogHead1.Dock = System.Windows.Forms.DockStyle.Top;
			this.dialogHead1.Name = "dialogHead1";
			this.dialogHead1.Size = new System.Drawing.Size(400, 64);
			this.dialogHead1.TabIndex = 0;
			this.dialogHead1.TabStop = false;
			this.dialogHead1.Text = "Role administration";
			// 
			// RoleAdminForm
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(400, 336);
			this.Controls.Add(this.dialogHead1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.dataGrid1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RoleAdminForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Role Administration";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void dataGrid1_Layout(object sender, System.Windows.Forms.LayoutEventArgs e) {
			// Stretches the single name column to the grid's client width less the row header and
			// 4 pixels, e.g. 380 - 35 - 4 = 341.
			dataGridTextBoxColumn1.Width = dataGrid1.ClientRectangle.Width - dataGrid1.RowHeaderWidth - 4;
		}	
		
	}
}
