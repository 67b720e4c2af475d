/*
 * Tests of the security layer in the Forms and Windows login modes, seeded through
 * SecurityTestBase. Dialogs are answered by actions set up with Answer before the call that opens
 * them; these actions type into named fields and click buttons. The role and user forms are driven
 * the same way. Secure.Save followed by a new InitSecurity then shows what was stored.
 */
using System.Linq;
using System.Windows.Forms;
using Veldetor.Core.Security;
using Veldetor.Core.Security.FormsSecurity;
using Xunit;

namespace Veldetor.Core.Tests.Security
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never run alongside the
    /// other Config tests.
    /// </summary>
    [Collection("Config")]
    public class SecurityJobTests : SecurityTestBase
    {
        [Fact]
        public void FormsLogin_ByCommandLineDialogAndAdminPassword_WrongPasswordRefused()
        {
            Seed("Forms");

            // The user name matches without regard to case: ANNA logs in as anna.
            Assert.True(Secure.InitSecurity(new[] { "/user:ANNA", "/password:geheim" }));
            Assert.Equal("anna", Secure.CurrentUser.Name);
            Assert.False(Secure.IsAdministrator);

            Answer<FormsLogon>(f => { Type(f, "txtUserName", "anna"); Type(f, "txtPassword", "geheim"); Click(f, "btnOK"); });
            Assert.True(Secure.InitSecurity(new string[0]));
            Assert.Equal("anna", Secure.CurrentUser.Name);

            // The administrator password with no user name logs in as the administrator, whose
            // name is Veldetor.
            Answer<FormsLogon>(f => { Type(f, "txtPassword", ADMIN_PASSWORD); Click(f, "btnOK"); });
            Assert.True(Secure.InitSecurity(new string[0]));
            Assert.True(Secure.IsAdministrator);
            Assert.Equal("Veldetor", Secure.CurrentUser.Name);

            Answer<FormsLogon>(f => { Type(f, "txtUserName", "anna"); Type(f, "txtPassword", "Geheim"); Click(f, "btnOK"); });
            // The password is case sensitive: Geheim is refused, and nobody is left logged in.
            Assert.False(Secure.InitSecurity(new string[0]));
            Assert.False(Secure.IsLoggedIn);
        }

        [Fact]
        public void WindowsLogin_MatchesTheCurrentUserToWindowsName()
        {
            Seed("Windows");

            // Windows mode shows no login dialog; the seeded user matched to the Windows name,
            // here bert, is logged in.
            Assert.True(Secure.InitSecurity(new string[0]));
            Assert.Equal("bert", Secure.CurrentUser.Name);
            Assert.False(Secure.IsAdministrator);

            Answer<AdminLoginForm>(f => { Type(f, "txtPassword", ADMIN_PASSWORD); Click(f, "btnOK"); });
            Assert.True(Secure.UpgradeToAdmin(null));
            Assert.True(Secure.IsAdministrator);
        }

        [Fact]
        public void RoleAdministration_NeedsUpgradeToAdmin_ThenAddsRenamesAndRemovesRoles()
        {
            Seed("Forms");
            Secure.InitSecurity(new[] { "/user:anna", "/password:geheim" });
            Assert.Throws<AccessDeniedException>(() => new RoleAdminForm());

            bool wrongPasswordKeptOpen = false;
            Answer<AdminLoginForm>(f =>
            {
                Type(f, "txtPassword", "wrong");
                Click(f, "btnOK");
                // A wrong password leaves the dialog open with no result, so the same answer can
                // then enter the right one.
                wrongPasswordKeptOpen = f.Visible && f.DialogResult == DialogResult.None;
                Type(f, "txtPassword", ADMIN_PASSWORD);
                Click(f, "btnOK");
            });
            Assert.True(Secure.UpgradeToAdmin(null));
            Assert.True(wrongPasswordKeptOpen);
            Assert.True(Secure.IsAdministrator);
            // The upgrade keeps anna as the current user.
            Assert.Equal("anna", Secure.CurrentUser.Name);

            // a first start without roles: the grid starts on the new row of an empty list
            Secure.Roles.Clear();
            Answer<RoleAdminForm>(f =>
            {
                DataGrid grid = Find<DataGrid>(f, "dataGrid1");
                // Typing goes through the first column's edit box, not through the grid itself.
                TextBox cell = ((DataGridTextBoxColumn)grid.TableStyles[0].GridColumnStyles[0]).TextBox;
                grid.Focus();
                foreach (string name in new[] { "Sales", "Staff", "Audit" })
                    Edit(grid, cell, grid.CurrentRowIndex, name);
                // Renames Sales. Staff is then given to anna and removed from the grid, and the
                // last assertion expects it gone from her roles too.
                Edit(grid, cell, RowOf(grid, "Sales"), "Verkoop");
                FindUser("anna").AddRole("Staff");
                grid.BindingContext[Secure.Roles].RemoveAt(RowOf(grid, "Staff"));
                Click(f, "button1");
            });
            using (RoleAdminForm form = new RoleAdminForm())
                form.ShowDialog();
            Secure.Save();

            Assert.True(Secure.InitSecurity(new[] { "/user:anna", "/password:geheim" }));

            // The roles were created as Sales, Staff, Audit. After the rename and the removal,
            // Audit and Verkoop remain, with Audit first.
            Assert.Equal(new[] { "Audit", "Verkoop" }, Secure.Roles.ToArray().Select(r => r.Name));
            Assert.False(FindUser("anna").IsInRole("Staff"));
        }

        /// <summary>
        /// What a user does in a cell: moves onto it, types into the grid's edit box and presses Return.
        /// </summary>
        static void Edit(DataGrid grid, TextBox cell, int row, string text)
        {
            // Leaving the cell for the next row commits the text, as Return would; for the last
            // row, the next row is the grid's new row.
            grid.CurrentCell = new DataGridCell(row, 0);
            cell.Text = text;
            grid.CurrentCell = new DataGridCell(row + 1, 0);
        }

        [Fact]
        public void UserRolesForm_EditsNamesPasswordAndRoles_KeptAtTheNextLoad()
        {
            Seed("Forms");
            Secure.InitSecurity(new[] { "/password:" + ADMIN_PASSWORD });

            using (UserRolesForm form = new UserRolesForm { User = FindUser("anna") })
            {
                form.Show();
                // Processes pending messages so layout is finished before the sizes and bounds are
                // checked.
                Application.DoEvents();
                foreach (Control control in Descendants(form))
                {
                    Assert.True(control.Visible && control.Width > 0 && control.Height > 0, control.Name);
                    Assert.True(control.Parent.ClientRectangle.Contains(control.Bounds), control.Name);
                }

                Assert.Equal("geheim", Find<TextBox>(form, "txtPassword").Text);
                Type(form, "txtUserName", "anne");
                Type(form, "txtFullName", "Anne Jansen");
                Type(form, "txtWinName", @"KANTOOR\anne");
                Type(form, "txtPassword", "nieuw");
                ListBox available = Find<ListBox>(form, "lstAvailable");
                ListBox selected = Find<ListBox>(form, "lstSelected");
                // Only roles anna lacks are available, here ReadOnly. She holds Sales and Staff,
                // and the swap leaves her with ReadOnly and Sales.
                Assert.Equal(new[] { "ReadOnly" }, available.Items.Cast<Role>().Select(r => r.Name));
                available.SelectedIndex = 0;
                Click(form, "btnSelect");
                selected.ClearSelected();
                selected.SelectedItem = selected.Items.Cast<Role>().Single(r => r.Name == "Staff");
                Click(form, "btnUnselect");
                Assert.Equal(new[] { "Staff" }, available.Items.Cast<Role>().Select(r => r.Name));
            }
            Secure.Save();

            Assert.True(Secure.InitSecurity(new[] { "/user:anne", "/password:nieuw" }));
            User anne = Secure.CurrentUser;
            Assert.Equal(new object[] { "Anne Jansen", @"KANTOOR\anne", "ReadOnly,Sales" },
                new object[] { anne.FullName, anne.WindowsName, string.Join(",", anne.Roles.Select(r => r.Name)) });
            // The test expects IsReadOnly to be true once she holds the ReadOnly role.
            Assert.True(anne.IsReadOnly());
        }

        static int RowOf(DataGrid grid, string role)
        {
            // This is an index into the grid's data source. FindIndex gives -1 for a missing role,
            // and the row number is right only while the rows follow the list order.
            return ((RoleCollection)grid.DataSource).Cast<Role>().ToList().FindIndex(r => r.Name == role);
        }

        /// <summary>
        /// The form's controls; DialogHead's own parts (a hidden picture) are its business.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
        {
            // Depth-first, with each control before its children; a DialogHead is listed, but its
            // children are not.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c is DialogHead ? new Control[0] : Descendants(c)));
        }
    }
}
