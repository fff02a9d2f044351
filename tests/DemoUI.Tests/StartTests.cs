/*
 * Checks the program's start, licence, activation, recovery password, help and about paths by
 * running the private Main through reflection or clicking handlers on a ViewForm, then comparing
 * the dialog titles and texts the Stand's modal record saw, in order. Dialogs that need several
 * steps inside their own modal loop are driven through Later, so nested message boxes reach the
 * same callback. Held probes the named file mapping that marks a running instance, so tests can
 * check that starting takes it and that it is released afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DemoUI.Tests
{
	public class StartTests
	{
		/// <summary>
		/// Main is private and static, so it is found by reflection and invoked with no target and
		/// no arguments.
		/// </summary>
		static void RunMain() { typeof(ViewForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); }

		// whether some process holds the single-instance section
		static bool Held()
		{
			// The handle is closed at once so this probe does not itself keep the section alive.
			IntPtr h = DsApiWrapper.OpenFileMapping(4u, false, "Global\\Dsksf3.0_Express_Section");
			if (h != IntPtr.Zero) DsApiWrapper.CloseHandle(h);
			return h != IntPtr.Zero;
		}

		// runs the steps once the dialog's modal loop runs (nested boxes are then answered too)
		static bool Later(Form f, Action steps) { f.BeginInvoke(new MethodInvoker(steps)); return true; }

		[Fact]
		public void J1_StartRefusedLicenceCancelCloses()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				bool bar = false;
				stand.Modal.Answer = f =>
				{
					if (!(f is License)) return false;
					// Read while the License dialog is up: the section must already be held and
					// the starting progress bar visible.
					bar = Held() && Application.OpenForms.OfType<EnableProgressBar>().Any(b => b.Visible
						&& Priv.Get<Label>(b, "actionName").Text == "Disk Backup Express is starting...");
					return Modal.Press(f, "Cancel");
				};
				RunMain();
				Assert.Equal(new[] { "Warning|The key code is not valid.",
					"Disk Backup Express|Welcome to Disk Backup Express.\n\nPlease add a license to start protecting your disks.",
					"Add License|" }, stand.Modal.Seen);
				Assert.True(bar);
				// Once Main returns after Cancel, the section is released.
				Assert.False(Held());
			}
			});
		}

		[Fact]
		public void J1_SecondInstanceRefused()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				// Another process takes the section first; it is killed in finally so it does not
				// outlive the test.
				Process first = Process.Start(new ProcessStartInfo("mono", "DemoUI.exe") { UseShellExecute = false, WorkingDirectory = Stand.Bin });
				try
				{
					// Waits up to 60 for the other process to hold the section before Main runs
					// here.
					Assert.True(Priv.Pump(Held, 60));
					RunMain();
					Assert.Equal(new[] { "Warning|Disk Backup Express is already running." }, stand.Modal.Seen);
				}
				finally { first.Kill(); }
			}
			});
		}

		[Fact]
		public void J2_AddLicenceRefused()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = new ViewForm();
				stand.Modal.Answer = d => d is License && Later(d, () =>
				{
					// OK with an empty key code is refused first, then the key code with spaces
					// around it; the dialog stays open after both.
					Modal.Press(d, "OK");
					Priv.Get<TextBox>(d, "keycodeText").Text = " ABCDE-12345-FGHIJ ";
					Modal.Press(d, "OK");
					Assert.True(d.Visible);
					Modal.Press(d, "Cancel");
				});
				Priv.Click(f, "addLicenseMenuItem_Click");
				Assert.Equal(new[] { "Add License|", "Warning|Please enter a key code.",
					"Warning|The keycode is not valid for this product." }, stand.Modal.Seen);
			}
			});
		}

		[Fact]
		public void J3_OfflineActivationRefused()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				string file = Path.Combine(stand.Dir, "activation.dat");
				File.WriteAllText(file, "not a signature");
				ViewForm f = new ViewForm();
				OfflineActivation dlg = null;
				stand.Modal.Answer = d =>
				{
					if (d is OfflineActivation) return Later(d, () =>
					{
						dlg = (OfflineActivation)d;
						Modal.Press(d, "Export");
						Modal.Press(d, "Import");
						Modal.Press(d, "Add License");
						Modal.Press(d, "Exit");
					});
					if (d is License) return Modal.Press(d, "Cancel");
					if (d.Text != "Open") return false;
					// The file dialog's editable combo box takes the path; the button is found
					// under either Open or &Open.
					Modal.Controls(d).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
					return Modal.Press(d, "Open", "&Open");
				};
				Priv.Click(f, "activationMenuItem_Click");
				Assert.Equal(new[] { "Offline Activation|", "Warning|No licence is installed on this machine.", "Open|",
					"Warning|The file is not a valid signature for this product.", "Add License|" }, stand.Modal.Seen);
				Assert.True(dlg.ClickCancel);
			}
			});
		}

		[Fact]
		public void J13_RecoveryPasswordStoredOnServer()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				RecoveryCDPassword dlg = null;
				stand.Modal.Answer = d => d is RecoveryCDPassword && Later(d, () =>
				{
					dlg = (RecoveryCDPassword)d;
					Priv.Get<TextBox>(d, "pwdText").Text = "Recovery-Pass-16";
					Priv.Get<TextBox>(d, "rePwdText").Text = "Recovery-Pass-16";
					Modal.Press(d, "OK");
				});
				Priv.Click(f, "recoveryPasswordButton_Click");
				Assert.True(dlg.IsSuccessfully);
				// The loadima state line must hold the server name and the entered password.
				Assert.Equal("127.0.0.1 backup-server 3260 127.0.0.1 Recovery-Pass-16\n", stand.State("loadima.state"));
			}
			});
		}

		[Fact]
		public void J18_HelpAndAbout()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Priv.Click(f, "helpMenu_Click");
				// Help is logged as an HtmlHelp open of the chm file beside the program.
				Assert.EndsWith(" HtmlHelp open " + Path.Combine(Stand.Bin, "DiskBackupExpress.chm") + "\n", stand.Log);
				string[] about = null;
				stand.Modal.Answer = d =>
				{
					if (!(d is AboutBox)) return false;
					// The title and three label texts are read while the about box is shown.
					about = new[] { d.Text }.Concat(new[] { "productLabel", "versionLabel", "libraryLabel" }.Select(l => Priv.Get<Label>(d, l).Text)).ToArray();
					return false;
				};
				Priv.Click(f, "aboutMenuItem_Click");
				Assert.Equal(new[] { "About Disk Backup Express", "Disk Backup Express",
					"Program version: " + typeof(ViewForm).Assembly.GetName().Version, "Library version: 3.0.1" }, about);
			}
			});
		}

		// the stand-in's answer (result 0, invalid key) as each licence check turns it into a decision
		[Fact]
		public void LicenceRefusalBranches()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = new ViewForm();
				object[] args = { new DsApiStructure.TLicenseEx_IsLicenseRes(), false, true };
				// The expected true and false in args[1] and args[2] are the values the call
				// writes back into the array.
				Priv.Call(f, "checkCorrectLicense", args);
				Assert.Equal(new object[] { true, false }, args.Skip(1));
				Assert.False((bool)Priv.Call(new OfflineActivation(), "checkLicenseExpired"));
				// Each of the two checks shows the same invalid-key warning.
				Assert.Equal(new[] { "Warning|The key code is not valid.", "Warning|The key code is not valid." }, stand.Modal.Seen);
			}
			});
		}

		// OK is enabled only for two entries of 12 to 16 characters of the same length; different texts are refused
		[Fact]
		public void RecoveryPasswordRule()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				new ViewForm();
				RecoveryCDPassword dlg = new RecoveryCDPassword("backup-server");
				TextBox pwd = Priv.Get<TextBox>(dlg, "pwdText"), again = Priv.Get<TextBox>(dlg, "rePwdText");
				Func<string, string, bool> ok = (a, b) => { pwd.Text = a; again.Text = b; return Priv.Get<Button>(dlg, "OKButton").Enabled; };
				// 11 and 17 characters are refused, while 12 and 16 are accepted.
				Assert.False(ok("abcdefghijk", "abcdefghijk"));
				Assert.True(ok("abcdefghijkl", "abcdefghijkl"));
				Assert.True(ok("abcdefghijklmnop", "abcdefghijklmnop"));
				Assert.False(ok("abcdefghijklmnopq", "abcdefghijklmnopq"));
				// Lengths 12 and 13 differ, so OK stays off.
				Assert.False(ok("abcdefghijkl", "abcdefghijklm"));
				// Same length with a different last letter: OK is enabled, and the mismatch is
				// caught only on click.
				Assert.True(ok("abcdefghijkl", "abcdefghijkX"));
				Priv.Click(dlg, "OKButton_Click");
				Assert.Equal(new[] { "Recovery CD|The passwords do not match." }, stand.Modal.Seen);
				// After the mismatch both boxes are empty and OK is disabled.
				Assert.Equal("", pwd.Text + again.Text);
				Assert.False(Priv.Get<Button>(dlg, "OKButton").Enabled);
				// Nothing typed here reaches the server state.
				Assert.DoesNotContain("abcdefghijk", stand.State("loadima.state"));
			}
			});
		}
	}
}
