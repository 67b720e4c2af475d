using System;
using System.ComponentModel;

namespace Veldetor.Core.Security {
	/// <summary>
	/// Een rol binnen de beveiliging van Veldetor. Rollen vergelijken op naam, met een andere Role of
	/// met een string, zodat een RoleCollection namen kan sorteren en binair zoeken.
	/// </summary>
	[Serializable]
	public class Role : IComparable, IEditableObject {
		private string _name;
		private RoleCollection _parent;

		/// <summary>
		/// Set by SetNewState for a role a grid has just added; EndEdit keeps it, CancelEdit removes it.
		/// </summary>
		[NonSerialized]
		private bool _isNew;

		public Role(string name) {
			_name = name;
		}

		#region Properties

		public string Name {
			get { return _name; }
			set {
				_name = value;
				if (_parent != null) {
					_parent.RoleRenamed();
				}
			}
		}

		/// <summary>
		/// The collection that owns the role; hidden from grids so it shows no child list.
		/// </summary>
		[Browsable(false)]
		public RoleCollection Parent {
			get { return _parent; }
			set { _parent = value; }
		}

		#endregion

		/// <summary>
		/// Marks the role as a new grid row (IBindingList.AddNew), which is removed from its Parent
		/// again when the row is cancelled.
		/// </summary>
		public void SetNewState() {
			_isNew = true;
		}

		#region IComparable Members

		public int CompareTo(object obj) {
			Role role = obj as Role;
			return Name.CompareTo(role != null ? role.Name : (string) obj);
		}

		#endregion

		#region IEditableObject Members

		void IEditableObject.BeginEdit() {
		}

		void IEditableObject.EndEdit() {
			_isNew = false;
		}

		void IEditableObject.CancelEdit() {
			if (_isNew && _parent != null) {
				_isNew = false;
				_parent.Remove(this);
			}
		}

		#endregion

		#region ToString

		public override string ToString() {
			return Name;
		}

		#endregion
	}
}
