/*
 * Asks the user whether to go ahead with a restore despite the conflicts listed in it. The caller
 * adds each conflict with setConflictBox, shows the dialog, then reads ClickOK after it closes.
 * With the control box hidden, only the Yes and No buttons close it.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;


namespace DemoUI
{
	/// <summary>
	/// RestoreConfliction
	/// </summary>
	public class RestoreConfliction : System.Windows.Forms.Form
	{
		/// <summary>
		/// Disabled in the designer, so it only displays the conflicts and cannot be selected.
		/// </summary>
		private System.Windows.Forms.ListBox conflictionListBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button yesButton;
		private System.Windows.Forms.Button noButton;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Starts false; only yesButton_Click sets it true.
		/// </summary>
		private bool isOK;

		public RestoreConfliction()
		{
			InitializeComponent();
			updateUIText();
		}
		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing"></param>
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
		/// <summary>
		/// Answers the end-session query (WM_QUERYENDSESSION) while the dialog is modal.
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			if (this.Modal && m.Msg == 0x0011)
				m.Result = (System.IntPtr)1;

			base.WndProc(ref m);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RestoreConfliction));
			this.conflictionListBox = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.yesButton = new System.Windows.Forms.Button();
			this.noButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.conflictionListBox.Enabled = false;
			this.conflictionListBox.Location = new System.Drawing.Point(24, 112);
			this.conflictionListBox.Name = "conflictionListBox";
			this.conflictionListBox.Size = new System.Drawing.Size(320, 82);
			this.conflictionListBox.TabIndex = 5;
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(24, 216);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(320, 23);
			this.label2.TabIndex = 2;
			this.yesButton.Location = new System.Drawing.Point(88, 264);
			this.yesButton.Name = "yesButton";
			this.yesButton.TabIndex = 3;
			this.yesButton.Click += new System.EventHandler(this.yesButton_Click);
			this.noButton.Location = new System.Drawing.Point(200, 264);
			this.noButton.Name = "noButton";
			this.noButton.TabIndex = 4;
			this.noButton.Click += new System.EventHandler(this.noButton_Click);
			this.label1.Location = new System.Drawing.Point(24, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(320, 64);
			this.label1.TabIndex = 1;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(370, 312);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.noButton);
			this.Controls.Add(this.yesButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.conflictionListBox);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RestoreConfliction";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Clicked OK.
		/// </summary>
		public bool ClickOK
		{
			set
			{
				isOK = value;
			}
			get
			{
				return isOK;
			}
		}
		/// <summary>
		/// Adds an item to the conflict list.
		/// </summary>
		/// <param name="item"></param>
		public void setConflictBox(string item)
		{
			// Items accumulate across calls and are cleared only when Yes or No is pressed.
			this.conflictionListBox.Items.Add(item);
		}
		/// <summary>
		/// Yes Button.
		/// </summary>
		private void yesButton_Click(object sender, System.EventArgs e)
		{
			// Both buttons record the answer before clearing the list and closing, so the same
			// form can be shown again with a new set of conflicts.
			isOK=true;
			this.conflictionListBox.Items.Clear();
			this.Close();
		}
		/// <summary>
		/// No Button
		/// </summary>
		private void noButton_Click(object sender, System.EventArgs e)
		{
			isOK = false;
			this.conflictionListBox.Items.Clear();
			this.Close();
		}
		/// <summary>
		/// updateUIText .
		/// </summary>
		private void updateUIText()
		{
			this.Text = GlobalCaller.g_config.getRescoureString("Warning");
			this.label1.Text = GlobalCaller.g_config.getRescoureString("ConflictDlgLabel1");
			this.label2.Text = GlobalCaller.g_config.getRescoureString("ConflictDlgLabel2");
			this.yesButton.Text = GlobalCaller.g_config.getRescoureString("YesText");
			this.noButton.Text = GlobalCaller.g_config.getRescoureString("NoText");
		}
	}
}
