/*
 * Lets the user activate the product offline. The export handler reads the installed license list
 * through GlobalCaller.g_apiCaller and writes its first keycode to a chosen file. The import
 * handler loads a chosen activation file, then removeOldKeycode removes every other installed
 * keycode, and checkLicenseExpired turns the license check result into a run or no-run decision,
 * showing a warning when needed. All visible text comes from GlobalCaller.g_config resource
 * strings set once at construction. Every structure fetched with getLicenseEx is passed back to
 * freeLicenseStructure.
 */
#region Using directives
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
#endregion

namespace DemoUI
{
    /// <summary>
    /// Offline Activation forms.
    /// </summary>
    public class OfflineActivation : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button exportButton;
        private System.Windows.Forms.Button ImportButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.Button addLicenseButton;

        /// <summary>
        /// Set only by the cancel button. It stays false when the form closes after a successful
        /// import or a new registration, which lets the caller tell those exits apart through
        /// ClickCancel.
        /// </summary>
        private bool isCancelClick = false;
        /// <summary>
        /// Stays null unless designer components are added, which is why Dispose checks it before
        /// disposing.
        /// </summary>
        private Container components = null;

        /// <summary>
        /// Initializes a new OfflineActivation.
        /// </summary>
        public OfflineActivation()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it writes into the controls created
            // there.
            updateUIText();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// While the form is shown modally, message number 17 is answered with a result of 1 before
        /// default processing. Every other message, and every message when the form is shown
        /// modelessly, passes through unchanged.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (this.Modal)
            {
                if (m.Msg == 17)
                {
                    m.Result = new IntPtr(1);
                }
            }

            base.WndProc(ref m);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OfflineActivation));
            this.label1 = new System.Windows.Forms.Label();
            this.exportButton = new System.Windows.Forms.Button();
            this.ImportButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.addLicenseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(24, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(544, 104);
            this.label1.TabIndex = 0;
            // 
            // exportButton
            // 
            this.exportButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.exportButton.Location = new System.Drawing.Point(16, 136);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new System.Drawing.Size(152, 23);
            this.exportButton.TabIndex = 1;
            this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
            // 
            // ImportButton
            // 
            this.ImportButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ImportButton.Location = new System.Drawing.Point(176, 136);
            this.ImportButton.Name = "ImportButton";
            this.ImportButton.Size = new System.Drawing.Size(168, 23);
            this.ImportButton.TabIndex = 2;
            this.ImportButton.Click += new System.EventHandler(this.ImportButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(496, 136);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(80, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // addLicenseButton
            // 
            this.addLicenseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.addLicenseButton.Location = new System.Drawing.Point(352, 136);
            this.addLicenseButton.Name = "addLicenseButton";
            this.addLicenseButton.Size = new System.Drawing.Size(136, 23);
            this.addLicenseButton.TabIndex = 4;
            this.addLicenseButton.Click += new System.EventHandler(this.addLicenseButton_Click);
            // 
            // OfflineActivation
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(594, 183);
            this.ControlBox = false;
            this.Controls.Add(this.addLicenseButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.ImportButton);
            this.Controls.Add(this.exportButton);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OfflineActivation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// get isCancelClick
        /// </summary>
        public bool ClickCancel
        {
            get
            {
                return isCancelClick;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // The flag is set before Close so that ClickCancel already reads true when the caller
            // resumes after the dialog.
            isCancelClick = true;
            Close();
        }

        /// <summary>
        /// Each control's text is looked up by a fixed resource key, so changing a caption means
        /// changing the resource rather than this code.
        /// </summary>
        private void updateUIText()
        {
            Text = GlobalCaller.g_config.getRescoureString("OfflineActivityTitle");
            label1.Text = GlobalCaller.g_config.getRescoureString("OfflineActivityLabel1");
            exportButton.Text = GlobalCaller.g_config.getRescoureString("ExportButtonText");
            ImportButton.Text = GlobalCaller.g_config.getRescoureString("ImportButtonText");
            addLicenseButton.Text = GlobalCaller.g_config.getRescoureString("AddLicenseButtonText");
            cancelButton.Text = GlobalCaller.g_config.getRescoureString("ExitButtonText");
        }

        /// <summary>
        /// Exports only the first installed keycode. If getLicenseEx fails, a warning is shown and
        /// the method returns without freeing. Otherwise the structure is freed on every later
        /// path, including the path where the user cancels the save dialog.
        /// </summary>
        private unsafe void exportButton_Click(object sender, EventArgs e)
        {
            DsApiStructure.TLicenseEx_ProductKeycode license = new DsApiStructure.TLicenseEx_ProductKeycode();
            int ret = GlobalCaller.g_apiCaller.getLicenseEx(ref license);
            if (ret != 0)
            {
                string strErrMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
                MessageBox.Show(this, strErrMsg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string keycode;
            // license.keycodes points to an array of pointers. Dereferencing it once gives the
            // first entry, which is read as a null-terminated UTF-16 string.
            void** lp = (void**)(void*)license.keycodes;
            IntPtr lpKeycodes = (IntPtr)(*lp);
            IntPtr ptrKeycodes = lpKeycodes;
            keycode = Marshal.PtrToStringUni(ptrKeycodes);
            // Proposes License.dat and filters to .dat files, while still allowing any extension.
            saveFileDialog.FileName = "License.dat";
            saveFileDialog.Filter = "License Files (*.dat)|*.dat|All (*.*)|*.*";
            if (DialogResult.OK == saveFileDialog.ShowDialog())
            {
                string strPath = saveFileDialog.FileName;
                // On failure, the error code is turned into a message and the structure is freed
                // here, because the return skips the free at the end.
                ret = GlobalCaller.g_apiCaller.exportRegistrat(keycode, strPath);
                if (ret != 0)
                {
                    string strErrMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
                    MessageBox.Show(this, strErrMsg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    GlobalCaller.g_apiCaller.freeLicenseStructure(license);
                    return;
                }
            }

            GlobalCaller.g_apiCaller.freeLicenseStructure(license);
        }

        /// <summary>
        /// Nothing happens if the user cancels the file picker. The form closes only when the
        /// import succeeds and the following license check reports that the product can run. On any
        /// failure the form stays open, so the user can retry.
        /// </summary>
        private void ImportButton_Click(object sender, EventArgs e)
        {
            openFileDialog.Filter = "All Files All (*.*)|*.*";
            if (DialogResult.OK == openFileDialog.ShowDialog())
            {
                string strPath = openFileDialog.FileName;
                string keycode = "";
                // importSignatureEx fills keycode with the key from the file, and that key is the
                // one kept below.
                int ret = GlobalCaller.g_apiCaller.importSignatureEx(strPath, ref keycode);
                if (ret != 0)
                {
                    string strErrMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
                    MessageBox.Show(this, strErrMsg, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Other keys are removed before the check, so that checkLicenseExpired evaluates
                // the license state with only the imported key left.
                removeOldKeycode(keycode);
                // When this returns false, checkLicenseExpired has already shown any warning, so
                // no further message is needed here.
                if (checkLicenseExpired())
                {
                    MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("ImportActivationSuccessfully"), GlobalCaller.g_config.getRescoureString("ImportActivationTitle"), MessageBoxButtons.OK);
                    Close();
                }
            }
        }

        /// <summary>
        /// Walks every installed keycode and removes each one that differs from activeKeycode. An
        /// exact match with the imported key is therefore the only entry that survives. The return
        /// code of getLicenseEx is not checked, and the loop relies on license.count alone.
        /// </summary>
        private unsafe void removeOldKeycode(string activeKeycode)
        {
            DsApiStructure.TLicenseEx_ProductKeycode license = new DsApiStructure.TLicenseEx_ProductKeycode();
            GlobalCaller.g_apiCaller.getLicenseEx(ref license);
            string[] product = new string[license.count];
            void** lp = (void**)(void*)license.keycodes;
            // lpKeycode holds the address of the current slot in the pointer array, and lpKeycodes
            // holds the string pointer stored in that slot.
            IntPtr lpKeycode = (IntPtr)lp;
            IntPtr lpKeycodes = (IntPtr)(*lp);

            for (int i = 0; i < license.count; i++)
            {
                IntPtr ptrKeycodes = lpKeycodes;
                product[i] = Marshal.PtrToStringUni(ptrKeycodes);
                // The comparison is an ordinal, case-sensitive string equality.
                if (activeKeycode != product[i])
                {
                    GlobalCaller.g_apiCaller.removeLicense(product[i]);
                }
                lpKeycodes += IntPtr.Size;
                // Slots are IntPtr.Size bytes apart, one pointer each: 8 bytes in a 64-bit process, so
                // with the array at 0x1000, entries are read from 0x1000, 0x1008 and 0x1010.
                lpKeycode += IntPtr.Size;
                // Loads the string pointer for the next iteration from the slot that was just
                // advanced to.
                lpKeycodes = Marshal.ReadIntPtr(lpKeycode);
            }

            GlobalCaller.g_apiCaller.freeLicenseStructure(license);
        }

        /// <summary>
        /// The License dialog is disposed on both paths. This form closes only when that dialog
        /// reports IsRegistrator, and otherwise stays open for another attempt.
        /// </summary>
        private void addLicenseButton_Click(object sender, EventArgs e)
        {
            License l = new License();
            l.ShowDialog();
            if (l.IsRegistrator)  //if have been add new license,then quit
            {
                l.Dispose();
                this.Close();
            }
            else
            {
                l.Dispose();
            }
        }
        
        /// <summary>
        /// Checks the License_Desktop qualifier and reduces ret.result modulo 429490 before
        /// branching. Only remainders 1, 5 and 21 return true. For example, a result of 429491
        /// gives 1 and returns true, while 3 shows UnactiveNotExpired and returns false. Remainders
        /// with no case, such as 2 or 7, return false without any message.
        /// </summary>
        private bool checkLicenseExpired()
        {
            DsApiStructure.TLicenseEx_IsLicenseRes ret = new DsApiStructure.TLicenseEx_IsLicenseRes();
            DsApiStructure.TLicenseEx_Qualifier DiskFeature = DsApiStructure.TLicenseEx_Qualifier.License_Desktop;
            GlobalCaller.g_apiCaller.checkLicense(DiskFeature, ref ret);

            uint result = ret.result;
            uint r = result % 429490;
            bool bCanRun = false;
            switch (r)
            {
                case 0:
                    {
                        bCanRun = false;
                        string info = GlobalCaller.g_config.getRescoureString("InvalidKeyCode");
                        MessageBox.Show(this, info, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                case 1:
                    {
                        bCanRun = true;
                        break;
                    }
                case 3:
                    {
                        bCanRun = false;
                        MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("UnactiveNotExpired"), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                case 4:
                    {
                        bCanRun = false;
                        MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("UnactiveExpired"), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                case 5:
                    {
                        bCanRun = true;
                        break;
                    }
                case 6:
                    {
                        bCanRun = false;
                        // TrialLicenseExpire and LicenseNoNic are format strings, and ProductName
                        // is substituted into them before display.
                        string info = GlobalCaller.g_config.getRescoureString("TrialLicenseExpire");
                        info = string.Format(info, GlobalCaller.g_config.ProductName);
                        MessageBox.Show(this, info, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                case 8:
                    {
                        bCanRun = false;
                        MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("UnactiveNotExpired"), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                case 9:
                    {
                        bCanRun = false;
                        MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("UnactiveExpired"), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                case 21:
                   {
                       bCanRun = true;
                       break;
                   }
                case 23:
                    {
                        bCanRun = false;
                        MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("UnactiveNotExpired"), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                case 24:
                   {
                       bCanRun = false;
                       MessageBox.Show(this, GlobalCaller.g_config.getRescoureString("UnactiveExpired"), GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                       break;
                   }
                // Three remainders share the LicenseNoNic message.
                case 10:
                case 11:
                case 25:
                    {
                        bCanRun = false;
                        string info = GlobalCaller.g_config.getRescoureString("LicenseNoNic");
                        info = string.Format(info, GlobalCaller.g_config.ProductName);
                        MessageBox.Show(this, info, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                default:
                    {
                        bCanRun = false;
                        break;
                    }
            }
            return bCanRun;
        }
    }
}
