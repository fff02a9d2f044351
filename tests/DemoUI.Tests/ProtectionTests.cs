using System;
using System.IO;
using System.Windows.Forms;
using DemoUI.DsApiStructure;
using Xunit;

namespace DemoUI.Tests
{
	public class ProtectionTests
	{
		[Fact]
		public void J4_ConnectAndShowProtection()
		{
			Child.Run(() =>
			{
			using (Stand stand = new Stand())
			{
				ViewForm f = Behind.Open();
				Assert.False(GlobalCaller.g_apiCaller.isNoConnection);
				Behind.Protect(f);
				Assert.Contains("Data disk", Behind.Text(f, "protectedDiskCombo"));
				Assert.Equal("backup-server", Behind.Text(f, "serverNameLabel"));
				Assert.Equal("1002", Behind.Text(f, "StorageIDLabel"));
				Assert.Contains("10", Behind.Text(f, "sizeText"));
				Assert.Equal(GlobalCaller.g_config.getRescoureString("NeverBackup"), Behind.Text(f, "lastBackupLabel"));
				Assert.NotEqual("", Behind.Text(f, "nextBackupLabel"));
				Assert.Contains(System.Net.Dns.GetHostName(), File.ReadAllText(Path.Combine(Stand.Bin, "ExpressInfo.xml")));
				Assert.Equal(2000, Priv.Get<Timer>(f, "statusTimer").Interval);
			}
			});
		}
	}
}
