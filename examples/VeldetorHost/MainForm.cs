using System;
using System.Drawing;
using System.Windows.Forms;
using Veldetor.Core;
using Veldetor.Core.Diagnostics;
using Veldetor.Core.Security;

namespace VeldetorHost
{
	/// <summary>
	/// The main form of the example: who is logged in, the users, and the administration of users
	/// and roles (after the administrator password), saved through SecurityFile.
	/// </summary>
	public class MainForm : Form
	{
		private Label lblUser;
		private ListBox lstUsers;

		public MainForm()
		{
			User user = TelraraApp.Secure.CurrentUser;
			Text = "Veldetor Host";
			ClientSize = new Size(400, 240);
			lblUser = new Label { Location = new Point(8, 8), Size = new Size(384, 20),
				Text = "Logged in as " + user.FullName + (TelraraApp.Secure.IsAdministrator ? " (administrator)" : "") };
			lstUsers = new ListBox { Location = new Point(8, 32), Size = new Size(264, 200), DisplayMember = "Name" };
			lstUsers.DoubleClick += delegate { EditUser(lstUsers.SelectedItem as User); };
			Controls.Add(lblUser);
			Controls.Add(lstUsers);
			AddButton("&New user...", 32, delegate { EditUser(new User()); });
			AddButton("&Edit user...", 64, delegate { EditUser(lstUsers.SelectedItem as User); });
			AddButton("&Roles...", 96, delegate { EditRoles(); });
			AddButton("&Console", 208, delegate { Logger.ShowConsole(); });
			FillUsers();
		}

		void AddButton(string text, int top, EventHandler click)
		{
			Button button = new Button { Text = text, Location = new Point(280, top), Size = new Size(112, 24) };
			button.Click += click;
			Controls.Add(button);
		}

		void FillUsers()
		{
			lstUsers.Items.Clear();
			lstUsers.Items.AddRange(TelraraApp.Secure.Users.ToArray());
		}

		/// <summary>
		/// UserRolesForm changes the user as it is edited; a new user with a name is added.
		/// </summary>
		void EditUser(User user)
		{
			if (user == null || !TelraraApp.Secure.UpgradeToAdmin(this))
				return;
			using (UserRolesForm form = new UserRolesForm())
			{
				form.User = user;
				form.ShowDialog(this);
			}
			if (!string.IsNullOrEmpty(user.Name) && !TelraraApp.Secure.Users.Contains(user))
				TelraraApp.Secure.Users.Add(user);
			TelraraApp.Secure.Save();
			FillUsers();
		}

		void EditRoles()
		{
			if (!TelraraApp.Secure.UpgradeToAdmin(this))
				return;
			using (RoleAdminForm form = new RoleAdminForm())
				form.ShowDialog(this);
			TelraraApp.Secure.Save();
		}
	}
}
