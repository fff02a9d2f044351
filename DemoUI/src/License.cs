/*
 * Asks for a product key code and registers it with the licence library. An empty key code is
 * refused at once and the dialog stays open; the registration runs on the worker thread of an
 * EnableProgressBar (category 4). A refused key code shows the library's message and the dialog
 * stays open, so only a registered key code or Cancel closes it. After it closes, the caller reads
 * ClickCancel, IsRegistrator and IsExpiredLicense.
 */
using System;
using System.Windows.Forms;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	/// <summary>
	/// License
	/// </summary>
	public class License : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox keycodeText;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// True until a key code is registered, so closing the window counts as Cancel.
		/// </summary>
		private bool isCancel = true;
		private bool isRegistrator;
		private bool isExpired;
		private string keycode;
		/// <summary>
		/// Result of setLicenseEx, written by the worker thread.
		/// </summary>
		private int registerResult;
		private EnableProgressBar registerProgress;

		public License()
		{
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
			this.label1 = new System.Windows.Forms.Label();
			this.keycodeText = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.label1.Location = new System.Drawing.Point(24, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(320, 23);
			this.label1.TabIndex = 0;
			this.keycodeText.Location = new System.Drawing.Point(24, 56);
			this.keycodeText.Name = "keycodeText";
			this.keycodeText.Size = new System.Drawing.Size(320, 20);
			this.keycodeText.TabIndex = 1;
			this.okButton.Location = new System.Drawing.Point(176, 104);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 2;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			this.cancelButton.Location = new System.Drawing.Point(264, 104);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(370, 144);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.keycodeText);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "License";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// The dialog was closed without registering a key code.
		/// </summary>
		public bool ClickCancel
		{
			get { return isCancel; }
		}
		/// <summary>
		/// A key code was registered.
		/// </summary>
		public bool IsRegistrator
		{
			get { return isRegistrator; }
		}
		/// <summary>
		/// A key code was registered, but the licence check then says it has expired, so an
		/// offline activation has to follow.
		/// </summary>
		public bool IsExpiredLicense
		{
			get { return isExpired; }
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			keycode = keycodeText.Text.Trim();
			if (keycode.Length == 0)
			{
				MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("EmptyKeyCode"), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			registerProgress = new EnableProgressBar();
			registerProgress.setDlgTitle(this.Text);
			registerProgress.setProgress(GlobalCaller.g_config.getRescoureString("RegisterProductCode"), 50);
			registerProgress.ProgressCategory = 4; //Register product code
			registerProgress.EnablePolicyEvent += new EnableProgressBar.EnablePolicyProcess(registerProductCode);
			registerProgress.ShowDialog(this);
			registerProgress.Dispose();

			if (registerResult != 0)
			{
				MessageBox.Show(this, GlobalCaller.g_apiCaller.formatIMAErrorMessage(registerResult), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			isRegistrator = true;

			// 4: expired, 9: support period over, 24: major version outside the support period
			TLicenseEx_IsLicenseRes res = new TLicenseEx_IsLicenseRes();
			if (GlobalCaller.g_apiCaller.checkLicense(TLicenseEx_Qualifier.License_Desktop, ref res) == 0)
			{
				isExpired = (res.result == 4 || res.result == 9 || res.result == 24);
			}
			isCancel = false;
			this.Close();
		}

		/// <summary>
		/// Runs on the progress bar's worker thread; closing that dialog is left to its job.
		/// </summary>
		private void registerProductCode()
		{
			registerResult = GlobalCaller.g_apiCaller.setLicenseEx(keycode);
			registerProgress.Invoke(new MethodInvoker(registerProgress.Close));
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// updateUIText .
		/// </summary>
		private void updateUIText()
		{
			this.Text = GlobalCaller.g_config.getRescoureString("AddLicenseButtonText");
			this.label1.Text = GlobalCaller.g_config.getRescoureString("LicenseLabel");
			this.okButton.Text = GlobalCaller.g_config.getRescoureString("OKButton");
			this.cancelButton.Text = GlobalCaller.g_config.getRescoureString("CancelButton");
		}
	}
}
