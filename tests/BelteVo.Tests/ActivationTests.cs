/*
 * Tests of BelteVo's activation, each running whole starts of the program through User.Start,
 * which hands every window that opens to the next answer and notes message boxes in Messages. The
 * first start asks for a PIN and mails the key request; a later start reads the vendor's reply,
 * and once a reply is accepted the main window opens.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BelteVo.Tests
{
	public class ActivationTests
	{
		[Fact]
		public void FirstStartWritesTheRequestMailsItAndEnds()
		{
			using (User user = new User())
			{
				// One answer, for the PIN dialog: the start ends after the request is mailed, so
				// no main window opens.
				user.Start(new string[0], User.EnterPin("1234"));

				Assert.True(File.Exists(Path.Combine(user.Roaming, "keys")));
				string message = Directory.GetDirectories(user.Outbox).Single();
				Assert.Contains("To: keyrequests@vendor.example", File.ReadAllText(Path.Combine(message, "message.txt")));
				Assert.Equal(File.ReadAllBytes(user.RequestFile), File.ReadAllBytes(Path.Combine(message, "KeyRequest.xml")));
				Assert.Contains(user.RequestFile, user.Messages.Single());
				Assert.False(Program.RegisteredWithVeldetor());
			}
		}

		[Fact]
		public void PinOtherThanDigitsIsRefused()
		{
			using (User user = new User())
			{
				user.Start(new string[0], form =>
				{
					// An empty PIN, a letter, a sign and too many digits are each refused with a
					// message box, and the dialog stays open.
					foreach (string pin in new[] { "", "12a", "-5", "99999999999" })
					{
						User.EnterPin(pin)(form);
						Assert.True(form.Visible);
					}
					User.Get<Button>(form, "_cancelButton").PerformClick();
				});

				Assert.Equal(4, user.Messages.Count);
				Assert.False(File.Exists(Path.Combine(user.Roaming, "keys")));
				Assert.False(Directory.Exists(user.Outbox));
			}
		}

		[Fact]
		public void VendorReplyActivatesAndLaterStartsOpenTheWindow()
		{
			using (User user = new User())
			{
				user.Start(new string[0], User.EnterPin("1234"));

				// A file that is no reply is refused; closing the dialog then leaves the program
				// unregistered and ends it.
				user.Start(new string[0], form =>
				{
					User.SelectReply(user.RequestFile)(form);
					Assert.True(form.Visible);
					form.Close();
				});
				Assert.Contains("could not be read", user.Messages.Last());
				Assert.False(Program.RegisteredWithVeldetor());

				// Two answers: first the reply dialog, then the main window, which shows the
				// activation label on this first start.
				user.Start(new string[0], User.SelectReply(user.VendorReply(1234)), form =>
				{
					Assert.True(User.Get<Label>(Assert.IsType<Form1>(form), "_activationLabel").Visible);
					form.Close();
				});
				Assert.True(Program.RegisteredWithVeldetor());

				user.Start(new string[0], form =>
				{
					Assert.False(User.Get<Label>(Assert.IsType<Form1>(form), "_activationLabel").Visible);
					form.Close();
				});
			}
		}
	}
}
