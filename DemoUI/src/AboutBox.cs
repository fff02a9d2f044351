/*
 * Shows the product name, the version of this program and the version of the iSCSI library
 * (GetIMAVersion). OK closes it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace DemoUI
{
	/// <summary>
	/// AboutBox
	/// </summary>
	public class AboutBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label productLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Label libraryLabel;
		private System.Windows.Forms.Button okButton;
		private System.ComponentModel.Container components = null;

		public AboutBox()
		{
			// InitializeComponent must run first, because updateUIText writes into the labels and
			// button it creates and those fields are still null before it.
			InitializeComponent();
			updateUIText();
		}
		/// <summary>
		/// Dispose
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.productLabel = new System.Windows.Forms.Label();
			this.versionLabel = new System.Windows.Forms.Label();
			this.libraryLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.productLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.productLabel.Location = new System.Drawing.Point(24, 24);
			this.productLabel.Name = "productLabel";
			this.productLabel.Size = new System.Drawing.Size(296, 23);
			this.productLabel.TabIndex = 0;
			this.versionLabel.Location = new System.Drawing.Point(24, 56);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(296, 23);
			this.versionLabel.TabIndex = 1;
			this.libraryLabel.Location = new System.Drawing.Point(24, 88);
			this.libraryLabel.Name = "libraryLabel";
			this.libraryLabel.Size = new System.Drawing.Size(296, 23);
			this.libraryLabel.TabIndex = 2;
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(128, 128);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 3;
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(344, 168);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.libraryLabel);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.productLabel);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// updateUIText .
		/// </summary>
		private void updateUIText()
		{
			string product = GlobalCaller.g_config.ProductName;
			// The ampersand that marks the menu's access key is removed so it does not show in the
			// title, and the product name is appended directly after that text.
			this.Text = GlobalCaller.g_config.getRescoureString("AboutMenu").Replace("&", "") + product;
			this.productLabel.Text = product;
			// The ProgramVersion text is a format string whose {0} receives the version of the
			// executing assembly.
			this.versionLabel.Text = string.Format(GlobalCaller.g_config.getRescoureString("ProgramVersion"), Assembly.GetExecutingAssembly().GetName().Version);
			int major = 0, minor = 0, build = 0;
			// The library text stays the Unknown text unless getIMAVersion returns 0; for example
			// major 3, minor 1 and build 42 give "3.1.42".
			string library = GlobalCaller.g_config.getRescoureString("Unknown");
			if (GlobalCaller.g_apiCaller.getIMAVersion(ref major, ref minor, ref build) == 0)
			{
				library = major + "." + minor + "." + build;
			}
			this.libraryLabel.Text = string.Format(GlobalCaller.g_config.getRescoureString("LibraryVersion"), library);
			this.okButton.Text = GlobalCaller.g_config.getRescoureString("OKButton");
		}
	}
}
