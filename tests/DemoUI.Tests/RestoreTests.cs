using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DemoUI.DsApiStructure;
using Xunit;

namespace DemoUI.Tests
{
	public class RestoreTests
	{
		// a backup through the window's own button, then the restore panel showing it
		static ListView Backup(ViewForm f, Stand stand)
		{
			int n = stand.State("dsksfapi.state").Split('\n').Count(l => l.StartsWith("snap "));
			Priv.Click(f, "backupNowButton_Click");
			Assert.True(Priv.Pump(() => stand.State("dsksfapi.state").Split('\n').Count(l => l.StartsWith("snap ")) > n, 30));
			Priv.Click(f, "restoreButton_Click");
			return Priv.Get<ListView>(f, "backupsList");
		}

		// selects a backup as a click does (the hidden window has no list handle and raises no event)
		static void Pick(ViewForm f, ListView list, int i)
		{
			IntPtr h = list.Handle;
			list.Items[i].Selected = true;
			Priv.Click(f, "backupsList_SelectedIndexChanged");
		}

		[Fact]
		public void J11_ViewAndCloseBackup()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f);
				ListView list = Backup(f, stand);
				string yes = GlobalCaller.g_config.getRescoureString("YesText"), no = GlobalCaller.g_config.getRescoureString("NoText");
				Assert.Equal(no, list.Items[0].SubItems[1].Text);
				Pick(f, list, 0);
				Assert.True(Priv.Get<Button>(f, "viewBackupButton").Enabled);
				Priv.Click(f, "viewBackupButton_Click");
				Assert.True(Priv.Pump(() => stand.Log.Contains("ShellExecute"), 10));
				Assert.Contains("/views/DISK-0002-", stand.Log);
				Assert.Equal(yes, list.Items[0].SubItems[1].Text);
				Pick(f, list, 0);
				Assert.True(Priv.Get<Button>(f, "closeViewButton").Enabled);
				Priv.Click(f, "closeViewButton_Click");
				Assert.Equal(no, list.Items[0].SubItems[1].Text);
				Assert.Contains(" 0\n", stand.State("dsksfapi.state").Split('\n').First(l => l.StartsWith("snap ")) + "\n");
				Priv.Click(f, "viewBackupButton_Click");
				Assert.Contains(GlobalCaller.g_config.getRescoureString("SelectViewbackup"), stand.Modal.All);
			}
			});
		}

		[Fact]
		public void J12_RestoreDiskFromBackup()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand("install   DISK-0001 2|install DISK-0002 1"))
			{
				ViewForm f = Behind.Open();
				Behind.Protect(f, "DISK-0001", 2, "SRV-1003");
				ListView list = Backup(f, stand);
				string conflicts = null;
				stand.Modal.Answer = m =>
				{
					if (!(m is RestoreConfliction)) return false;
					conflicts = string.Join(",", Priv.Get<ListBox>(m, "conflictionListBox").Items.Cast<object>());
					return Modal.Press(m, GlobalCaller.g_config.getRescoureString("YesText"));
				};
				Pick(f, list, 0);
				Priv.Click(f, "restoreDiskButton_Click");
				Assert.Equal("Disk 0 Partition 1", conflicts);
				Assert.Contains(GlobalCaller.g_config.getRescoureString("RestoreDlgLabel1"), stand.Modal.All);
				Assert.True(Priv.Pump(() => Behind.Text(f, "activityLabel").StartsWith(GlobalCaller.g_config.getRescoureString("RollBacking")), 10));
				Assert.True(Priv.Pump(() => stand.Log.Contains("ExitWindowsEx"), 30));
				Assert.Contains(string.Format(GlobalCaller.g_config.getRescoureString("RestoreSuccessfullyInfo"), "", "").Substring(0, 10), stand.Modal.All);
			}
			});
		}

		[Fact]
		public void J12_RestoreInRemoteBootMode()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand("remoteboot 0|remoteboot 1"))
			{
				// booted from the server after remote boot was enabled: PXEConfig.xml names the backup disk
				new LoadingConfig().createPXEconfigFile("SRV-1003", Application.StartupPath, "SystemMirrorID");
				ViewForm f = Behind.Open();
				Behind.Protect(f, "DISK-0001", 1, "SRV-1003");
				ListView list = Backup(f, stand);
				string status = null;
				stand.Modal.Answer = m =>
				{
					if (m is RestoreForm) { Modal.Press(m, GlobalCaller.g_config.getRescoureString("RestoreButton")); m.Close(); return true; }
					if (m is RestoreStatus) status = m.Text;
					return m is RestoreStatus;
				};
				Pick(f, list, 0);
				Priv.Click(f, "restoreDiskButton_Click");
				Assert.Equal(GlobalCaller.g_config.getRescoureString("RestoreButton"), status);
				Assert.Contains("ExitWindowsEx", stand.Log);
				Assert.Contains(GlobalCaller.g_config.getRescoureString("RestoreDlgLabel1PXE").Substring(0, 10), stand.Modal.All);
			}
			});
		}
	}
}
