/*
 * Holds the program's configuration and texts. The texts come from the embedded Strings.resx
 * (English) through a ResourceManager and can be looked up as soon as setCurrentCulture has run.
 * loadConfig reads ExpressInfo.xml beside the program: product name, first-launch flag, host name
 * and help file name; setHostName and closeXMLFile write it back. PXEConfig.xml, also beside the
 * program, keeps the disk id of the system disk's mirror for remote boot.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using System.Xml;

namespace DemoUI
{
	public class LoadingConfig
	{
		private const string EXPRESS_FILE = "ExpressInfo.xml";
		private const string PXE_FILE = "PXEConfig.xml";
		private const string PXE_NODE = "SystemMirrorID";

		private ResourceManager resources = new ResourceManager("DemoUI.Strings", typeof(LoadingConfig).Assembly);
		private CultureInfo culture = CultureInfo.InvariantCulture;

		private string productName = "";
		private bool isFirstLaunch = false;
		private string hostName = null;
		private string helpFileName = "";
		private string systemMirrorDiskID = "";

		public LoadingConfig()
		{
		}

		public string ProductName
		{
			get { return productName; }
		}

		public bool IsFirstLaunch
		{
			get { return isFirstLaunch; }
		}

		// null when ExpressInfo.xml holds no host name yet
		public string HostName
		{
			get { return hostName; }
		}

		public string HelpFileName
		{
			get { return helpFileName; }
		}

		// "" when there is no PXEConfig.xml
		public string SystemMirrorDiskID
		{
			get { return systemMirrorDiskID; }
		}

		/// <summary>
		/// Takes the culture of the user interface for the texts; texts missing in that language
		/// fall back to English.
		/// </summary>
		public bool setCurrentCulture()
		{
			culture = Thread.CurrentThread.CurrentUICulture;
			return true;
		}

		public string getRescoureString(string key)
		{
			return resources.GetString(key, culture);
		}

		/// <summary>
		/// Reads ExpressInfo.xml in startupPath; throws when the file cannot be read.
		/// </summary>
		public void loadConfig(string startupPath)
		{
			XmlDocument doc = loadExpressInfo(startupPath);
			productName = nodeText(doc, "ProductName");
			isFirstLaunch = nodeText(doc, "FirstLaunch") == "1";
			hostName = nodeText(doc, "HostName");
			helpFileName = nodeText(doc, "HelpFileName");
		}

		public void setHostName(string hostName, string startupPath, string nodeName)
		{
			XmlDocument doc = loadExpressInfo(startupPath);
			setNodeText(doc, nodeName, hostName);
			doc.Save(Path.Combine(startupPath, EXPRESS_FILE));
			this.hostName = hostName;
		}

		// after the first launch: clears the first-launch flag
		public void closeXMLFile(string startupPath)
		{
			XmlDocument doc = loadExpressInfo(startupPath);
			setNodeText(doc, "FirstLaunch", "0");
			doc.Save(Path.Combine(startupPath, EXPRESS_FILE));
			isFirstLaunch = false;
		}

		public void createPXEconfigFile(string mirrorDiskId, string startupPath, string nodeName)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("PXEConfig"));
			setNodeText(doc, nodeName, mirrorDiskId);
			doc.Save(Path.Combine(startupPath, PXE_FILE));
			systemMirrorDiskID = mirrorDiskId;
		}

		public void loadPXEXmlFile(string startupPath)
		{
			systemMirrorDiskID = "";
			string fileName = Path.Combine(startupPath, PXE_FILE);
			if (File.Exists(fileName))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(fileName);
				string id = nodeText(doc, PXE_NODE);
				if (id != null)
				{
					systemMirrorDiskID = id;
				}
			}
		}

		public void deleteXMLfile(string fullPath)
		{
			File.Delete(fullPath);
			systemMirrorDiskID = "";
		}

		private XmlDocument loadExpressInfo(string startupPath)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(startupPath, EXPRESS_FILE));
			return doc;
		}

		private string nodeText(XmlDocument doc, string nodeName)
		{
			XmlNode node = doc.DocumentElement.SelectSingleNode(nodeName);
			return node == null ? null : node.InnerText;
		}

		private void setNodeText(XmlDocument doc, string nodeName, string text)
		{
			XmlNode node = doc.DocumentElement.SelectSingleNode(nodeName);
			if (node == null)
			{
				node = doc.DocumentElement.AppendChild(doc.CreateElement(nodeName));
			}
			node.InnerText = text;
		}
	}
}
