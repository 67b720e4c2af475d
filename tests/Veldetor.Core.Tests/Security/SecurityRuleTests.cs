/*
 * Checks the security model's rules through its public calls: role and user collections keep one
 * sorted entry per name, renamed roles stay findable, a login's roles and administrator state
 * decide read-only and role checks, and command-line switches pick the user. Tests that need
 * stored users call Seed first, which writes a fresh config and persists the same users and roles
 * each time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Veldetor.Core.Security;
using Xunit;

namespace Veldetor.Core.Tests.Security
{
    /// <summary>
    /// Every class in the Config collection swaps the process-wide config, and xUnit runs one
    /// collection's tests one after another, so they can't switch config files under each other.
    /// </summary>
    [Collection("Config")]
    public class SecurityRuleTests : SecurityTestBase
    {
        [Fact]
        public void RoleCollection_SortsFindsByNameAndRemoves()
        {
            RoleCollection roles = new RoleCollection();
            List<object> removed = new List<object>();
            roles.RoleRemoved += (s, e) => removed.Add(e.Value);

            roles.Add("Staff");
            Role sales = roles.Add("Sales");
            roles.Add(new Role("Audit"));
            // Adding an existing name, by string or by a new Role, returns the stored instance
            // instead of a second entry.
            Assert.Same(sales, roles.Add("Sales"));
            Assert.Same(sales, roles.Add(new Role("Sales")));
            Assert.Same(roles, sales.Parent);
            // Names come out sorted: Staff, Sales, Audit go in, and Audit, Sales, Staff come out.
            Assert.Equal(new[] { "Audit", "Sales", "Staff" }, roles.ToArray().Select(r => r.Name));
            Assert.True(roles.Contains("Staff"));
            Assert.False(roles.Contains("staff"));

            roles.Remove("Sales");
            // An unknown name raises no event; the Single below shows that only the Sales removal
            // was seen.
            roles.Remove("Unknown");
            Assert.Same(sales, removed.Single());
            Assert.Null(roles["Sales"]);
            roles.Clear();
            // Clear raises a single RoleRemoved with a null Value, not one per role, though Audit
            // and Staff were still held.
            Assert.Equal(new object[] { sales, null }, removed);
        }

        [Fact]
        public void RenamedRole_IsFoundByNameAndAssignedWithoutARestart()
        {
            Seed("Forms");
            Role staff = Secure.Roles["Staff"];
            // the grid sets Name through the role's property descriptor
            TypeDescriptor.GetProperties(staff)["Name"].SetValue(staff, "Admins");
            User bert = FindUser("bert");
            // AddRole looks the name up in Secure.Roles, so this works only if the role is found
            // under the name the descriptor set.
            bert.AddRole("Admins");
            Assert.True(bert.IsInRole("Admins"));
            Assert.Same(staff, Secure.Roles["Admins"]);

            Secure.Roles.Rename("Admins", "Zeta");
            Assert.Same(staff, Secure.Roles["Zeta"]);
        }

        [Fact]
        public void UserCollection_SortsFindsByNameSynchronizesAndRemoves()
        {
            User anna = NewUser("anna"), bert = NewUser("bert"), carl = NewUser("carl");
            UserCollection users = new UserCollection();
            users.AddRange(new[] { carl, anna });
            users.Add(anna);

            Assert.Equal(new[] { anna, carl }, users.ToArray());
            Assert.Same(anna, users[0]);
            Assert.True(users.Contains("carl"));
            Assert.False(users.Contains("bert"));

            // names missing from the input go, new names come, existing objects stay
            users.Synchronize(new[] { NewUser("anna"), bert });
            // anna stays the original object, not the new one passed in; carl is gone and bert is
            // added.
            Assert.Equal(new[] { anna, bert }, users.ToArray());

            // a user put in another's place through the index is found by name
            users[0] = carl;
            Assert.True(users.Contains("bert"));

            // RemoveRange matches by name: this new carl object is another instance, yet it
            // removes the carl put at index 0.
            users.RemoveRange(new[] { NewUser("carl") });
            users.Remove(bert);
            Assert.Equal(0, users.Count);
        }

        static User NewUser(string name)
        {
            return new User(name, name, name);
        }

        [Fact]
        public void User_ReadOnlyRoleAndAdministrator()
        {
            Seed("Forms");
            Secure.InitSecurity(new[] { "/user:bert", "/password:b3rt" });
            User bert = Secure.CurrentUser;

            Assert.True(bert.IsReadOnly());
            Assert.False(bert.IsInRoleOrAdmin("Sales"));
            // A name missing from Secure.Roles is skipped, so only Sales is left below.
            bert.AddRole("Unknown");
            bert.AddRole("Sales");
            bert.RemoveRole("ReadOnly");
            Assert.Equal(new[] { "Sales" }, bert.Roles.Select(r => r.Name));
            Assert.False(bert.IsReadOnly());
            Assert.True(bert.IsInRoleOrAdmin("Sales"));

            bert.AddRole("ReadOnly");
            // With the admin password, administrator rights win over roles: bert holds ReadOnly
            // again and has no Staff role, yet is neither read-only nor refused Staff.
            Secure.InitSecurity(new[] { "/password:" + ADMIN_PASSWORD });
            Assert.False(bert.IsReadOnly());
            Assert.True(bert.IsInRoleOrAdmin("Staff"));
        }

        /// <summary>
        /// User and switch names match in any case and quotes around values are dropped, while the
        /// password must match in case; user or password alone finds no one, and the admin password
        /// gives the administrator whatever user is named.
        /// </summary>
        [Theory]
        [InlineData("/user:ANNA|/password:geheim", "anna", false)]
        [InlineData("/USER:'anna'|/Password:\"geheim\"|/readonly", "anna", false)]
        [InlineData("/user:anna|/password:GEHEIM", null, false)]
        [InlineData("/user:anna", null, false)]
        [InlineData("/password:geheim", null, false)]
        [InlineData("/user:anna|/password:" + ADMIN_PASSWORD, "Veldetor", true)]
        public void ParseCommandline_FindsUserOrAdministrator(string args, string expectedUser, bool expectedAdmin)
        {
            Seed("Forms");

            bool isAdmin;
            User user = Secure.ParseCommandline(args.Split('|'), out isAdmin);

            Assert.Equal(expectedUser, user == null ? null : user.Name);
            Assert.Equal(expectedAdmin, isAdmin);
        }

        [Theory]
        [InlineData(ADMIN_PASSWORD, ADMIN_PASSWORD, true)]
        [InlineData(ADMIN_PASSWORD, "adm1n", false)]
        [InlineData(ADMIN_PASSWORD, "", false)]
        [InlineData(ADMIN_PASSWORD, null, false)]
        [InlineData("", "", false)]
        public void IsAdminPassword_OnlyTheConfiguredNonEmptyPassword(string configured, string password, bool expected)
        {
            // No login runs here, and an empty configured password accepts nothing, not even an
            // empty one.
            UseConfig("Forms", configured);

            Assert.Equal(expected, Secure.IsAdminPassword(password));
        }
    }
}
