/*
 * Test helpers: a fresh stand-in state folder for each test (the install step laid once), a small
 * answerer for modal message boxes and dialogs, and the main window begun behind the licence check by
 * calling its own methods in the order ViewForm_Load calls them after its licence branch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using DemoUI.DsApiStructure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DemoUI.Tests
{
	/// <summary>
	/// Runs each test's body in its own Mono process started from the test folder, as the program is
	/// started for real: Application.StartupPath is then the program's folder, and every test begins
	/// with fresh statics.
	/// </summary>
	public static class Child
	{
		public static void Run(Action body, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
		{
			if (Environment.GetEnvironmentVariable("DEMOUI_TEST_CHILD") != null)
			{
				body();
				return;
			}
			Type type = new StackFrame(1).GetMethod().DeclaringType;
			ProcessStartInfo info = new ProcessStartInfo("mono", "--debug \"" + Path.Combine(Stand.Bin, "DemoUI.Tests.exe") + "\" " + type.FullName + " " + name);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.WorkingDirectory = Stand.Bin;
			info.EnvironmentVariables["DEMOUI_TEST_CHILD"] = "1";
			// a home of its own with a Desktop, where Mono's file dialogs open and keep their settings
			string home = Path.Combine(Path.GetTempPath(), "demoui-tests-home-" + Process.GetCurrentProcess().Id);
			Directory.CreateDirectory(Path.Combine(home, "Desktop"));
			info.EnvironmentVariables["HOME"] = home;
			Process p = Process.Start(info);
			System.Threading.Tasks.Task<string> err = p.StandardError.ReadToEndAsync();
			System.Threading.Tasks.Task<string> output = p.StandardOutput.ReadToEndAsync();
			bool ended = p.WaitForExit(180000);
			if (!ended) p.Kill();
			p.WaitForExit();
			Assert.True(ended && p.ExitCode == 0, name + (ended ? " failed" : " timed out") + ":\n" + output.Result + err.Result);
		}

		static int Main(string[] args)
		{
			int code = 0;
			try
			{
				Type type = typeof(Child).Assembly.GetType(args[0]);
				type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
			}
			catch (Exception e)
			{
				Console.WriteLine((e.InnerException ?? e).ToString());
				code = 1;
			}
			// ends at once: Mono's shutdown otherwise waits up to ~40 s for a GDI+ finalizer stuck on a gone X drawable
			Console.Out.Flush();
			Console.Error.Flush();
			_exit(code);
			return code;
		}

		[System.Runtime.InteropServices.DllImport("libc")]
		static extern void _exit(int status);
	}

	public class Stand : IDisposable
	{
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
		public static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "../../../../.."));
		static readonly string Install = Path.Combine(Path.GetTempPath(), "demoui-tests-" + Process.GetCurrentProcess().Id);
		public readonly string Dir;
		public readonly Modal Modal = new Modal();
		Process appliance;

		static Stand()
		{
			Run("bash", Path.Combine(Root, "stubs/install.sh") + " " + Install + " " + Bin);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Install, "registry"));
			Environment.SetEnvironmentVariable("DSKSFAPI_SPEED", "8000000");
		}

		public Stand(string machine = null)
		{
			Dir = Path.Combine(Install, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			Environment.SetEnvironmentVariable("DEMOUI_STUB_DIR", Dir);
			Environment.SetEnvironmentVariable("DEMOUI_MACHINE", machine == null ? null : Machine(machine));
			File.Copy(Path.Combine(Root, "DemoUI/src/ExpressInfo.xml"), Path.Combine(Bin, "ExpressInfo.xml"), true);
			File.Delete(Path.Combine(Bin, "PXEConfig.xml"));
		}

		// a machine file: the shipped one with each "old|new" replacement applied
		public string Machine(string replacements)
		{
			string text = File.ReadAllText(Path.Combine(Root, "stubs/machine.txt"));
			foreach (string pair in replacements.Split('\n').Where(p => p.Contains("|")))
				text = text.Replace(pair.Split('|')[0], pair.Split('|')[1]);
			string path = Path.Combine(Dir, "machine.txt");
			File.WriteAllText(path, text);
			return path;
		}

		public void StartAppliance()
		{
			appliance = Process.Start(new ProcessStartInfo(Path.Combine(Bin, "appliance"), "60") { UseShellExecute = false });
			System.Threading.Thread.Sleep(300);
		}

		public string Log { get { string p = Path.Combine(Dir, "win32.log"); return File.Exists(p) ? File.ReadAllText(p) : ""; } }

		public string State(string name) { string p = Path.Combine(Dir, name); return File.Exists(p) ? File.ReadAllText(p) : ""; }

		public static string Run(string file, string args)
		{
			var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}

		public void Dispose()
		{
			Modal.Dispose();
			if (appliance != null && !appliance.HasExited) appliance.Kill();
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { f.Hide(); }
		}
	}

	/// <summary>
	/// Answers every modal form that opens while a modal loop runs: records "caption|text" in Seen,
	/// then hands the form to Answer (true = handled), else presses its first button (OK/Yes).
	/// </summary>
	public class Modal : IDisposable
	{
		public readonly List<string> Seen = new List<string>();
		public Func<Form, bool> Answer = f => false;
		readonly Timer timer = new Timer();
		readonly HashSet<Form> handled = new HashSet<Form>();

		public Modal()
		{
			timer.Interval = 150;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					if (!f.Modal || !f.Visible || handled.Contains(f)) continue;
					handled.Add(f);
					Seen.Add(f.Text + "|" + Text(f));
					// answered after this tick ends, so a dialog that the answer opens is answered too
					f.BeginInvoke(new Action(() => { if (!Answer(f)) Press(f, "OK", "Yes", "&OK", "Close", "Cancel"); }));
				}
			};
			timer.Start();
		}

		public string All { get { return string.Join("\n", Seen); } }

		public static string Text(Form f)
		{
			FieldInfo field = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return field != null ? (string)field.GetValue(f) : "";
		}

		// presses the first button whose text is one of texts
		public static bool Press(Form f, params string[] texts)
		{
			foreach (string t in texts)
			{
				Button b = Controls(f).OfType<Button>().FirstOrDefault(c => c.Text == t && c.Visible && c.Enabled);
				if (b != null) { b.PerformClick(); return true; }
			}
			return false;
		}

		public static IEnumerable<Control> Controls(Control c)
		{
			foreach (Control child in c.Controls)
			{
				yield return child;
				foreach (Control g in Controls(child)) yield return g;
			}
		}

		public void Dispose() { timer.Stop(); timer.Dispose(); }
	}

	public static class Priv
	{
		const BindingFlags All = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

		public static T Get<T>(object o, string name) { return (T)o.GetType().GetField(name, All).GetValue(o); }

		public static void Set(object o, string name, object value) { o.GetType().GetField(name, All).SetValue(o, value); }

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethods(All).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
		}

		public static void Click(object o, string handler) { Call(o, handler, o, EventArgs.Empty); }

		// pumps the message loop until done() or the time is up
		public static bool Pump(Func<bool> done, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				if (done()) return true;
				System.Threading.Thread.Sleep(50);
			}
			return done();
		}
	}

	public static class Behind
	{
		// the main window shown as the user sees it (its Load, which holds the licence branch, unhooked)
		public static void Show(ViewForm f)
		{
			f.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), f, "ViewForm_Load");
			f.Show();
		}

		/// <summary>
		/// Builds the main window and calls its own methods in the order ViewForm_Load calls them
		/// after its licence branch (the licence stand-in always refuses, so tests begin here).
		/// </summary>
		public static ViewForm Open()
		{
			ViewForm f = new ViewForm();
			if (!DsApiWrapper.dsIsServiceRunning())
			{
				DsApiWrapper.dsStartService();
			}
			Priv.Call(f, "initializeRpcHandle");
			if (Priv.Get<bool>(f, "isNoConnect")) return f;

			BOOT_PROPERTIES remoteProp = Priv.Get<BOOT_PROPERTIES>(f, "remoteProp");
			GlobalCaller.g_apiCaller.getBootProperties(ref remoteProp);
			if (remoteProp.isRemoteBoot == 1)
			{
				GlobalCaller.g_config.loadPXEXmlFile(Application.StartupPath);
				remoteProp.bootDiskId = GlobalCaller.g_config.SystemMirrorDiskID;
			}
			Priv.Set(f, "remoteProp", remoteProp);
			if (GlobalCaller.g_config.HostName == null)
			{
				GlobalCaller.g_config.setHostName(Dns.GetHostName(), Application.StartupPath, "HostName");
			}
			Priv.Call(f, "checkServerIPChanged");
			Priv.Set(f, "isUSTimeFormate", CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.IndexOf("tt") >= 0);
			SafeSystemInfo systemInfo = new SafeSystemInfo();
			GlobalCaller.g_apiCaller.getSystemInfo(ref systemInfo);
			Priv.Set(f, "m_systemInfo", systemInfo);

			Priv.Set(f, "currentTabPanel", Tab_Panel.STATUS_PANEL);
			Priv.Call(f, "updatePanel");
			Priv.Call(f, "setupMainForm");
			Select(f, 0);
			return f;
		}

		// what ViewForm_Load does once setupMainForm found policies: the first one is shown
		public static void Select(ViewForm f, int index)
		{
			ComboBox combo = Priv.Get<ComboBox>(f, "protectedDiskCombo");
			if (combo.Items.Count == 0)
			{
				Priv.Call(f, "switchButtonEnable", false);
				return;
			}
			Priv.Set(f, "m_currentCongif", Priv.Get<DS_MIRRORCONFIG[]>(f, "configMirrors")[index]);
			Priv.Set(f, "m_currentDisk", Priv.Get<DS_DISK[]>(f, "protectedDisks")[index]);
			combo.SelectedIndex = index;
			DS_MIRRORSTAT stat = new DS_MIRRORSTAT();
			GlobalCaller.g_apiCaller.getMirrorStat(Priv.Get<DS_MIRRORCONFIG>(f, "m_currentCongif").diskKey, ref stat);
			Priv.Set(f, "m_currentLatestSysc", stat.lastScheduledSync);
			if (stat.err != DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND && stat.err != DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
			{
				Priv.Call(f, "getLatestSnapshot");
			}
			Priv.Call(f, "updateStautsView", stat, Priv.Get<DS_DISK>(f, "m_currentDisk"));
			Priv.Call(f, "checkNicChanged");
			Priv.Get<Timer>(f, "statusTimer").Start();
		}

		// the daily backup hour of Protect: twelve hours away, so that no scheduled backup starts during a test
		public static readonly int Hour = (DateTime.Now.Hour + 12) % 24;

		// a policy as the wizard enables it: by default the data disk backed up on the 12 GB server disk, daily at Hour
		public static void Protect(ViewForm f, string disk = "DISK-0002", int part = 0, string mirror = "SRV-1002")
		{
			DS_ENABLEMIRRORPARAM param = new DS_ENABLEMIRRORPARAM();
			param.mirrorConfig.diskKey.diskID = disk;
			param.mirrorConfig.diskKey.nPartitionNo = part;
			param.mirrorConfig.mirrorKey.diskID = mirror;
			param.mirrorConfig.mirrorMode = DS_ENUM_MIRRORMODE.DS_MMODE_PERIODIC;
			param.mirrorConfig.schedule.scheduleType = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_PERIOD;
			param.mirrorConfig.schedule.dayOfWeek = -1;
			param.mirrorConfig.schedule.startTime = Hour * 3600;
			param.mirrorConfig.schedule.periodDays = 1;
			Assert.Equal(0, GlobalCaller.g_apiCaller.enableMirror(ref param));
			Priv.Call(f, "setupMainForm");
			Select(f, 0);
		}

		public static string Text(ViewForm f, string control) { return Priv.Get<Control>(f, control).Text; }
	}
}
