/*
 * A modal dialog that shows the mirror server and the local host name and asks twice for a
 * recovery-disc password. The two TextChanged handlers keep OK disabled until both entries are 12
 * to 16 characters long and the same length. On OK the texts are compared, the server list is
 * fetched and unpacked from its byte buffer, and the entry whose trueName equals the constructor's
 * server name receives the password. getServerFlag decides whether that entry's name or its
 * trueName is sent. IsSuccessfully tells the caller, once the dialog has closed, whether the
 * password was stored.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DemoUI.DsApiStructure;
using System.Net;
using System.Resources;

namespace DemoUI
{	
    public class RecoveryCDPassword : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label backupLocationName;
        private System.Windows.Forms.TextBox pwdText;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button cancelButton;
        /// <summary>
        /// Compared exactly with each server's trueName; nothing is sent unless one of them
        /// matches.
        /// </summary>
        private string serverName;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox rePwdText;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label userNameLabel;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Becomes true only after setRecoveryPwd returns 0.
        /// </summary>
        private bool isSetSuccessfully;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public RecoveryCDPassword(string mirrorServerName)
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes into controls that are created
            // there.
            updateUIText();
            isSetSuccessfully = false;

            serverName = mirrorServerName;
            backupLocationName.Text = serverName;
            userNameLabel.Text = Dns.GetHostName();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void WndProc(ref Message m)
        {
            // While the form is shown modally, message 0x11 gets a preset result of 1 before the
            // default handling runs; every other message, and all messages when the form is not
            // modal, pass through unchanged.
            if (this.Modal && (m.Msg == 0x11))    
            {    
                m.Result = new IntPtr(1);    
            }   
            base.WndProc (ref m);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ResourceManager resources = new ResourceManager(typeof(RecoveryCDPassword));
            this.label1 = new System.Windows.Forms.Label();
            this.backupLocationName = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.pwdText = new System.Windows.Forms.TextBox();
            this.rePwdText = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label1.Location = new System.Drawing.Point(40, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 23);
            this.label1.TabIndex = 0;
            // 
            // backupLocationName
            // 
            this.backupLocationName.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.backupLocationName.Location = new System.Drawing.Point(224, 16);
            this.backupLocationName.Name = "backupLocationName";
            this.backupLocationName.Size = new System.Drawing.Size(224, 23);
            this.backupLocationName.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label3.Location = new System.Drawing.Point(40, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(160, 23);
            this.label3.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label4.Location = new System.Drawing.Point(40, 112);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(160, 23);
            this.label4.TabIndex = 3;
            // 
            // OKButton
            // 
            this.OKButton.Enabled = false;
            this.OKButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.OKButton.Location = new System.Drawing.Point(128, 248);
            this.OKButton.Name = "OKButton";
            this.OKButton.TabIndex = 3;
            this.OKButton.Click += new System.EventHandler(OKButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cancelButton.Location = new System.Drawing.Point(272, 248);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Click += new System.EventHandler(cancelButton_Click);
            // 
            // pwdText
            // 
            this.pwdText.Location = new System.Drawing.Point(224, 80);
            this.pwdText.MaxLength = 16;
            this.pwdText.Name = "pwdText";
            this.pwdText.PasswordChar = '*';
            this.pwdText.Size = new System.Drawing.Size(224, 20);
            this.pwdText.TabIndex = 1;
            this.pwdText.Text = "";
            this.pwdText.TextChanged += new System.EventHandler(pwdText_TextChanged);
            // 
            // rePwdText
            // 
            this.rePwdText.Location = new System.Drawing.Point(224, 112);
            this.rePwdText.MaxLength = 16;
            this.rePwdText.Name = "rePwdText";
            this.rePwdText.PasswordChar = '*';
            this.rePwdText.Size = new System.Drawing.Size(224, 20);
            this.rePwdText.TabIndex = 2;
            this.rePwdText.Text = "";
            this.rePwdText.TextChanged += new System.EventHandler(rePwdText_TextChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(32, 152);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label2.Location = new System.Drawing.Point(40, 48);
            this.label2.Name = "label2";
            this.label2.TabIndex = 10;
            // 
            // userNameLabel
            // 
            this.userNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.userNameLabel.Location = new System.Drawing.Point(224, 48);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(224, 23);
            this.userNameLabel.TabIndex = 11;
            // 
            // label5
            // 
            this.label5.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label5.Location = new System.Drawing.Point(104, 152);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(352, 88);
            this.label5.TabIndex = 12;
            // 
            // RecoveryCDPassword
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(490, 280);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.userNameLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.rePwdText);
            this.Controls.Add(this.pwdText);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.backupLocationName);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecoveryCDPassword";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Read after the dialog closes; it stays false on cancel, on mismatch, when no server
        /// matches, and on any failed call.
        /// </summary>
        public bool IsSuccessfully
        {
            get
            {
                return isSetSuccessfully;
            }
        }

        private void OKButton_Click(object sender, System.EventArgs e)
        {
            if (checkRecoveryPassword())
            {
                TServerListRegistry vServerList = new TServerListRegistry();
                int vResult = GlobalCaller.g_apiCaller.getServerlist (ref vServerList);
                if (vResult != 0)
                {
                    String vErrMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(vResult);
                    MessageBox.Show(this, vErrMsg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // With count 0 a warning is shown; the loop below then has nothing to match, and
                // the dialog ends up closed.
                if(vServerList.count ==0)
                {
                    MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("NotFoundServer"), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);  
                    Close();
                }

                ISServerInfo[] vISSeverArray = ByteToStructure(vServerList);
                
                foreach (ISServerInfo vTempServer in vISSeverArray)
                {
                    // Only an exact, case-sensitive trueName match gets the password.
                    if (serverName == vTempServer.trueName)
                    {
                        int flag = 0;
                        int rpResult = 0;
                        if (!getIPModeFlag(ref flag))
                        {
                            // When the flag lookup fails, the dialog stays open after the error is
                            // shown.
                            return;
                        }

                        // Flag 1 sends the entry's name and flag 0 sends its trueName. For any
                        // other flag no call is made, rpResult stays 0, and the code below treats
                        // that as success.
                        if (flag == 1)
                        {
                            rpResult = GlobalCaller.g_apiCaller.setRecoveryPwd(vTempServer.name, pwdText.Text);
                        }
                        else if (flag == 0)
                        {
                            rpResult =  GlobalCaller.g_apiCaller.setRecoveryPwd(vTempServer.trueName, pwdText.Text);
                        }
                        if (rpResult != 0)
                        {
                            string msg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(rpResult);
                            MessageBox.Show(this, msg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);  
                            // A failed set keeps the dialog open so the user can try again.
                            return;
                        }
                        isSetSuccessfully = true;
                        this.Close();
                    }
                }
                // Reached when no server matched; the dialog closes with isSetSuccessfully still
                // false.
                this.Close();
            }
        }

        /// <summary>
        /// Pulls every caption from the localized resource strings by key.
        /// </summary>
        private void updateUIText()
        {
            this.Text = GlobalCaller.g_config.getRescoureString("RecCDTitle");
            OKButton.Text = GlobalCaller.g_config.getRescoureString("OKButton");
            cancelButton.Text = GlobalCaller.g_config.getRescoureString("CancelButton");
            label3.Text = GlobalCaller.g_config.getRescoureString("RecCDLabel3");
            label1.Text = GlobalCaller.g_config.getRescoureString("ServerLocation");
            label4.Text = GlobalCaller.g_config.getRescoureString("RecCDLabel4");
            label5.Text = GlobalCaller.g_config.getRescoureString("RecCDLabel5");
            label2.Text = GlobalCaller.g_config.getRescoureString("UserNameLabel");
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            // Clears the result so the caller sees no password was set.
            isSetSuccessfully = false;
            this.Close();
        }

        /// <summary>
        /// getServerFlag writes the flag; any nonzero result makes this return false, which tells
        /// the caller to stop.
        /// </summary>
        private bool getIPModeFlag(ref int flag)
        {
            int result = 0;
            result = GlobalCaller.g_apiCaller.getServerFlag(serverName, ref flag);
            if (result != 0)
            {
                String vErrMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(result);
                MessageBox.Show(this, vErrMsg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies the serverEntries bytes into unmanaged memory and reads count ISServerInfo
        /// records from there back to back, stepping by the marshalled record size. With count 2
        /// and a record size S, the second record starts S bytes in. The byte array must hold at
        /// least count records.
        /// </summary>
        private ISServerInfo[] ByteToStructure(TServerListRegistry serverList)
        {
            int count = serverList.count;
            ISServerInfo[] retval = new ISServerInfo[count];
            IntPtr ptr = System.Runtime.InteropServices.Marshal. AllocHGlobal (serverList.serverEntries.Length);
            IntPtr buffer = ptr;
            System.Runtime.InteropServices.Marshal.Copy (serverList.serverEntries, 0, ptr, serverList.serverEntries.Length);
            for (int i = 0; i < count; ++i)
            {
                retval[i] = (ISServerInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(ISServerInfo));
                ptr = new IntPtr(ptr.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(retval[i]));
            }
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            return retval;
        }

        private void pwdText_TextChanged(object sender, System.EventArgs e)
        {
            // OK is enabled only when both lengths fall in 12..16 and are equal: 12 and 12 enables
            // it, 11 and 11 or 12 and 13 do not. Equal text is checked later by
            // checkRecoveryPassword. The same test runs in both handlers, so typing in either box
            // updates OK.
            if (pwdText.Text.Length > 11 && pwdText.Text.Length < 17 && rePwdText.Text.Length > 11 && rePwdText.Text.Length < 17 && pwdText.Text.Length == rePwdText.Text.Length)
            {
                OKButton.Enabled = true;
            }
            else
            {
                OKButton.Enabled = false;
            }
        }

        private bool checkRecoveryPassword()
        {
            // Clearing both boxes fires the TextChanged handlers, which disable OK again until
            // valid text is re-entered.
            if (pwdText.Text != rePwdText.Text)
            {
                MessageBox.Show (this, GlobalCaller.g_config.getRescoureString("SamePassword"), GlobalCaller.g_config.getRescoureString("RecoveryCD"), MessageBoxButtons.OK);
                pwdText.Text = "";
                rePwdText.Text = "";
                return false;
            }
            return true;
        }

        private void rePwdText_TextChanged(object sender, System.EventArgs e)
        {
            if (pwdText.Text.Length > 11 && pwdText.Text.Length < 17 && rePwdText.Text.Length > 11 && rePwdText.Text.Length < 17 && pwdText.Text.Length == rePwdText.Text.Length)
            {
                OKButton.Enabled = true;
            }
            else
            {
                OKButton.Enabled = false;
            }
        }
    }
}
