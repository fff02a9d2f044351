using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace DemoUI
{
	public partial class ViewForm : System.Windows.Forms.Form
	{
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ViewForm));
			this.protectDiskLabel = new System.Windows.Forms.Label();
			this.protectedButton = new System.Windows.Forms.Button();
			this.statusPanel = new System.Windows.Forms.Panel();
			this.StorageIDLabel = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.sizeText = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.nextBackupLabel = new System.Windows.Forms.Label();
			this.lastBackupLabel = new System.Windows.Forms.Label();
			this.activityLabel = new System.Windows.Forms.Label();
			this.statusLabel = new System.Windows.Forms.Label();
			this.serverNameLabel = new System.Windows.Forms.Label();
			this.stopButton = new System.Windows.Forms.Button();
			this.backupNowButton = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.restorePanel = new System.Windows.Forms.Panel();
			this.recoveryPasswordButton = new System.Windows.Forms.Button();
			this.restoreDiskButton = new System.Windows.Forms.Button();
			this.closeViewButton = new System.Windows.Forms.Button();
			this.viewBackupButton = new System.Windows.Forms.Button();
			this.backupsList = new System.Windows.Forms.ListView();
			this.backupDateColumn = new System.Windows.Forms.ColumnHeader();
			this.viewColumn = new System.Windows.Forms.ColumnHeader();
			this.label12 = new System.Windows.Forms.Label();
			this.schedulePanel = new System.Windows.Forms.Panel();
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.timePicker = new System.Windows.Forms.DateTimePicker();
			this.label9 = new System.Windows.Forms.Label();
			this.dayCombo = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.applyButton = new System.Windows.Forms.Button();
			this.nextBackLabel = new System.Windows.Forms.Label();
			this.lastBackLabel = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.statusButton = new System.Windows.Forms.Button();
			this.scheduleButton = new System.Windows.Forms.Button();
			this.restoreButton = new System.Windows.Forms.Button();
			this.protectedDiskCombo = new System.Windows.Forms.ComboBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.protectDiskMenu = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.stopAllBackupsMenu = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.backUpNowMenu = new System.Windows.Forms.MenuItem();
			this.stopCurrnetActivityMenu = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.takXrayMenu = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.repairConnectionMenu = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.remoteBootMenu = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.addLicenseMenuItem = new System.Windows.Forms.MenuItem();
			this.activationMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.statusMenuItem = new System.Windows.Forms.MenuItem();
			this.scheduleMenuItem = new System.Windows.Forms.MenuItem();
			this.restoreMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.helpMenu = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.statusTimer = new System.Windows.Forms.Timer(this.components);
			this.saveXrayFile = new System.Windows.Forms.SaveFileDialog();
			this.panel = new System.Windows.Forms.Panel();
			this.policyToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.statusPanel.SuspendLayout();
			this.restorePanel.SuspendLayout();
			this.schedulePanel.SuspendLayout();
			this.groupBox.SuspendLayout();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// protectDiskLabel
			// 
			this.protectDiskLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.protectDiskLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.protectDiskLabel.Location = new System.Drawing.Point(24, 16);
			this.protectDiskLabel.Name = "protectDiskLabel";
			this.protectDiskLabel.Size = new System.Drawing.Size(104, 24);
			this.protectDiskLabel.TabIndex = 0;
			// 
			// protectedButton
			// 
			this.protectedButton.Image = ((System.Drawing.Image)(resources.GetObject("protectedButton.Image")));
			this.protectedButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.protectedButton.Location = new System.Drawing.Point(16, 8);
			this.protectedButton.Name = "protectedButton";
			this.protectedButton.Size = new System.Drawing.Size(160, 48);
			this.protectedButton.TabIndex = 17;
			this.protectedButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		
			this.protectedButton.Click += new System.EventHandler(this.protectedButton_Click);
			// 
			// statusPanel
			// 
			this.statusPanel.Controls.Add(this.StorageIDLabel);
			this.statusPanel.Controls.Add(this.label13);
			this.statusPanel.Controls.Add(this.sizeText);
			this.statusPanel.Controls.Add(this.label1);
			this.statusPanel.Controls.Add(this.progressBar);
			this.statusPanel.Controls.Add(this.nextBackupLabel);
			this.statusPanel.Controls.Add(this.lastBackupLabel);
			this.statusPanel.Controls.Add(this.activityLabel);
			this.statusPanel.Controls.Add(this.statusLabel);
			this.statusPanel.Controls.Add(this.serverNameLabel);
			this.statusPanel.Controls.Add(this.stopButton);
			this.statusPanel.Controls.Add(this.backupNowButton);
			this.statusPanel.Controls.Add(this.label7);
			this.statusPanel.Controls.Add(this.label6);
			this.statusPanel.Controls.Add(this.label5);
			this.statusPanel.Controls.Add(this.label4);
			this.statusPanel.Controls.Add(this.label3);
			this.statusPanel.Controls.Add(this.label2);
			this.statusPanel.Location = new System.Drawing.Point(0, 48);
			this.statusPanel.Name = "statusPanel";
			this.statusPanel.Size = new System.Drawing.Size(440, 296);
			this.statusPanel.TabIndex = 3;
			// 
			// StorageIDLabel
			// 
			this.StorageIDLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.StorageIDLabel.Location = new System.Drawing.Point(152, 72);
			this.StorageIDLabel.Name = "StorageIDLabel";
			this.StorageIDLabel.Size = new System.Drawing.Size(240, 23);
			this.StorageIDLabel.TabIndex = 18;
			// 
			// label13
			// 
			this.label13.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label13.Location = new System.Drawing.Point(24, 72);
			this.label13.Name = "label13";
			this.label13.TabIndex = 17;
			// 
			// sizeText
			// 
			this.sizeText.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.sizeText.Location = new System.Drawing.Point(152, 8);
			this.sizeText.Name = "sizeText";
			this.sizeText.Size = new System.Drawing.Size(240, 23);
			this.sizeText.TabIndex = 16;
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(24, 8);
			this.label1.Name = "label1";
			this.label1.TabIndex = 15;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(152, 168);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(248, 23);
			this.progressBar.TabIndex = 14;
			this.progressBar.Visible = false;
			// 
			// nextBackupLabel
			// 
			this.nextBackupLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.nextBackupLabel.Location = new System.Drawing.Point(152, 232);
			this.nextBackupLabel.Name = "nextBackupLabel";
			this.nextBackupLabel.Size = new System.Drawing.Size(240, 23);
			this.nextBackupLabel.TabIndex = 13;
			// 
			// lastBackupLabel
			// 
			this.lastBackupLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lastBackupLabel.Location = new System.Drawing.Point(152, 200);
			this.lastBackupLabel.Name = "lastBackupLabel";
			this.lastBackupLabel.Size = new System.Drawing.Size(240, 23);
			this.lastBackupLabel.TabIndex = 12;
			// 
			// activityLabel
			// 
			this.activityLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.activityLabel.Location = new System.Drawing.Point(152, 136);
			this.activityLabel.Name = "activityLabel";
			this.activityLabel.Size = new System.Drawing.Size(288, 23);
			this.activityLabel.TabIndex = 11;
			// 
			// statusLabel
			// 
			this.statusLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.statusLabel.Location = new System.Drawing.Point(152, 104);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(240, 24);
			this.statusLabel.TabIndex = 10;
			// 
			// serverNameLabel
			// 
			this.serverNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.serverNameLabel.Location = new System.Drawing.Point(152, 40);
			this.serverNameLabel.Name = "serverNameLabel";
			this.serverNameLabel.Size = new System.Drawing.Size(240, 22);
			this.serverNameLabel.TabIndex = 9;
			// 
			// stopButton
			// 
			this.stopButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.stopButton.Location = new System.Drawing.Point(200, 264);
			this.stopButton.Name = "stopButton";
			this.stopButton.Size = new System.Drawing.Size(152, 22);
			this.stopButton.TabIndex = 5;
			
			this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
			// 
			// backupNowButton
			// 
			this.backupNowButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.backupNowButton.Location = new System.Drawing.Point(72, 264);
			this.backupNowButton.Name = "backupNowButton";
			this.backupNowButton.Size = new System.Drawing.Size(104, 22);
			this.backupNowButton.TabIndex = 4;
			
			this.backupNowButton.Click += new System.EventHandler(this.backupNowButton_Click);
			// 
			// label7
			// 
			this.label7.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label7.Location = new System.Drawing.Point(24, 232);
			this.label7.Name = "label7";
			this.label7.TabIndex = 5;
			// 
			// label6
			// 
			this.label6.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label6.Location = new System.Drawing.Point(24, 200);
			this.label6.Name = "label6";
			this.label6.TabIndex = 4;
			// 
			// label5
			// 
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label5.Location = new System.Drawing.Point(24, 168);
			this.label5.Name = "label5";
			this.label5.TabIndex = 3;
			// 
			// label4
			// 
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.Location = new System.Drawing.Point(24, 136);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(112, 23);
			this.label4.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(24, 104);
			this.label3.Name = "label3";
			this.label3.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(24, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 22);
			this.label2.TabIndex = 0;
			// 
			// restorePanel
			// 
			this.restorePanel.Controls.Add(this.recoveryPasswordButton);
			this.restorePanel.Controls.Add(this.restoreDiskButton);
			this.restorePanel.Controls.Add(this.closeViewButton);
			this.restorePanel.Controls.Add(this.viewBackupButton);
			this.restorePanel.Controls.Add(this.backupsList);
			this.restorePanel.Controls.Add(this.label12);
			this.restorePanel.Location = new System.Drawing.Point(0, 48);
			this.restorePanel.Name = "restorePanel";
			this.restorePanel.Size = new System.Drawing.Size(440, 296);
			this.restorePanel.TabIndex = 11;
			// 
			// recoveryPasswordButton
			// 
			this.recoveryPasswordButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.recoveryPasswordButton.Location = new System.Drawing.Point(24, 256);
			this.recoveryPasswordButton.Name = "recoveryPasswordButton";
			this.recoveryPasswordButton.Size = new System.Drawing.Size(168, 23);
			this.recoveryPasswordButton.TabIndex = 15;
			
			this.recoveryPasswordButton.Click += new System.EventHandler(this.recoveryPasswordButton_Click);
			// 
			// restoreDiskButton
			// 
			this.restoreDiskButton.Enabled = false;
			this.restoreDiskButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.restoreDiskButton.Location = new System.Drawing.Point(296, 216);
			this.restoreDiskButton.Name = "restoreDiskButton";
			this.restoreDiskButton.Size = new System.Drawing.Size(96, 23);
			this.restoreDiskButton.TabIndex = 14;
			
			this.restoreDiskButton.Click += new System.EventHandler(this.restoreDiskButton_Click);
			// 
			// closeViewButton
			// 
			this.closeViewButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.closeViewButton.Location = new System.Drawing.Point(160, 216);
			this.closeViewButton.Name = "closeViewButton";
			this.closeViewButton.Size = new System.Drawing.Size(104, 23);
			this.closeViewButton.TabIndex = 13;
			
			this.closeViewButton.Click += new System.EventHandler(this.closeViewButton_Click);
			// 
			// viewBackupButton
			// 
			this.viewBackupButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.viewBackupButton.Location = new System.Drawing.Point(24, 216);
			this.viewBackupButton.Name = "viewBackupButton";
			this.viewBackupButton.Size = new System.Drawing.Size(96, 23);
			this.viewBackupButton.TabIndex = 12;
			
			this.viewBackupButton.Click += new System.EventHandler(this.viewBackupButton_Click);
			// 
			// backupsList
			// 
			this.backupsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.backupDateColumn,
																						   this.viewColumn});
			this.backupsList.FullRowSelect = true;
			this.backupsList.GridLines = true;
			this.backupsList.Location = new System.Drawing.Point(24, 48);
			this.backupsList.MultiSelect = false;
			this.backupsList.Name = "backupsList";
			this.backupsList.Size = new System.Drawing.Size(360, 144);
			this.backupsList.TabIndex = 1;
			this.backupsList.View = System.Windows.Forms.View.Details;
			
			this.backupsList.SelectedIndexChanged += new System.EventHandler(this.backupsList_SelectedIndexChanged);
			// 
			// backupDateColumn
			// 
			this.backupDateColumn.Width = 176;
			// 
			// viewColumn
			// 
			this.viewColumn.Width = 178;
			// 
			// label12
			// 
			this.label12.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label12.Location = new System.Drawing.Point(24, 16);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(96, 23);
			this.label12.TabIndex = 0;
			// 
			// schedulePanel
			// 
			this.schedulePanel.Controls.Add(this.groupBox);
			this.schedulePanel.Controls.Add(this.nextBackLabel);
			this.schedulePanel.Controls.Add(this.lastBackLabel);
			this.schedulePanel.Controls.Add(this.label10);
			this.schedulePanel.Controls.Add(this.label11);
			this.schedulePanel.Location = new System.Drawing.Point(0, 48);
			this.schedulePanel.Name = "schedulePanel";
			this.schedulePanel.Size = new System.Drawing.Size(440, 296);
			this.schedulePanel.TabIndex = 7;
			// 
			// groupBox
			// 
			this.groupBox.Controls.Add(this.timePicker);
			this.groupBox.Controls.Add(this.label9);
			this.groupBox.Controls.Add(this.dayCombo);
			this.groupBox.Controls.Add(this.label8);
			this.groupBox.Controls.Add(this.applyButton);
			this.groupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox.Location = new System.Drawing.Point(24, 104);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(352, 144);
			this.groupBox.TabIndex = 4;
			this.groupBox.TabStop = false;
			// 
			// timePicker
			// 
			this.timePicker.CustomFormat = "hh:mm tt";
			this.timePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.timePicker.Location = new System.Drawing.Point(192, 80);
			this.timePicker.Name = "timePicker";
			this.timePicker.ShowUpDown = true;
			this.timePicker.Size = new System.Drawing.Size(96, 20);
			this.timePicker.TabIndex = 9;
			this.timePicker.Value = new System.DateTime(2005, 11, 16, 0, 0, 0, 0);
			// 
			// label9
			// 
			this.label9.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label9.Location = new System.Drawing.Point(200, 40);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(96, 22);
			this.label9.TabIndex = 3;
			// 
			// dayCombo
			// 
			this.dayCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dayCombo.Location = new System.Drawing.Point(24, 80);
			this.dayCombo.Name = "dayCombo";
			this.dayCombo.Size = new System.Drawing.Size(120, 21);
			this.dayCombo.TabIndex = 8;
			
			this.dayCombo.SelectionChangeCommitted += new System.EventHandler(this.dayCombo_SelectionChangeCommitted);
			// 
			// label8
			// 
			this.label8.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label8.Location = new System.Drawing.Point(24, 40);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(88, 22);
			this.label8.TabIndex = 1;
			// 
			// applyButton
			// 
			this.applyButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.applyButton.Location = new System.Drawing.Point(136, 112);
			this.applyButton.Name = "applyButton";
			this.applyButton.TabIndex = 10;
			
			this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
			// 
			// nextBackLabel
			// 
			this.nextBackLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.nextBackLabel.Location = new System.Drawing.Point(152, 56);
			this.nextBackLabel.Name = "nextBackLabel";
			this.nextBackLabel.Size = new System.Drawing.Size(192, 23);
			this.nextBackLabel.TabIndex = 3;
			// 
			// lastBackLabel
			// 
			this.lastBackLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lastBackLabel.Location = new System.Drawing.Point(152, 16);
			this.lastBackLabel.Name = "lastBackLabel";
			this.lastBackLabel.Size = new System.Drawing.Size(192, 23);
			this.lastBackLabel.TabIndex = 2;
			// 
			// label10
			// 
			this.label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label10.Location = new System.Drawing.Point(24, 56);
			this.label10.Name = "label10";
			this.label10.TabIndex = 1;
			// 
			// label11
			// 
			this.label11.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label11.Location = new System.Drawing.Point(24, 16);
			this.label11.Name = "label11";
			this.label11.TabIndex = 0;
			// 
			// statusButton
			// 
			this.statusButton.Image = ((System.Drawing.Image)(resources.GetObject("statusButton.Image")));
			this.statusButton.Location = new System.Drawing.Point(8, 72);
			this.statusButton.Name = "statusButton";
			this.statusButton.Size = new System.Drawing.Size(80, 112);
			this.statusButton.TabIndex = 0;
			this.statusButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			
			this.statusButton.Click += new System.EventHandler(this.statusButton_Click);
			// 
			// scheduleButton
			// 
			this.scheduleButton.Image = ((System.Drawing.Image)(resources.GetObject("scheduleButton.Image")));
			this.scheduleButton.Location = new System.Drawing.Point(8, 184);
			this.scheduleButton.Name = "scheduleButton";
			this.scheduleButton.Size = new System.Drawing.Size(80, 120);
			this.scheduleButton.TabIndex = 1;
			this.scheduleButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			
			this.scheduleButton.Click += new System.EventHandler(this.scheduleButton_Click);
			// 
			// restoreButton
			// 
			this.restoreButton.Image = ((System.Drawing.Image)(resources.GetObject("restoreButton.Image")));
			this.restoreButton.Location = new System.Drawing.Point(8, 304);
			this.restoreButton.Name = "restoreButton";
			this.restoreButton.Size = new System.Drawing.Size(80, 117);
			this.restoreButton.TabIndex = 2;
			this.restoreButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			
			this.restoreButton.Click += new System.EventHandler(this.restoreButton_Click);
			// 
			// protectedDiskCombo
			// 
			this.protectedDiskCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.protectedDiskCombo.Location = new System.Drawing.Point(152, 16);
			this.protectedDiskCombo.Name = "protectedDiskCombo";
			this.protectedDiskCombo.Size = new System.Drawing.Size(192, 21);
			this.protectedDiskCombo.TabIndex = 16;
			
			this.protectedDiskCombo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.protectedDiskCombo_MouseMove);
			this.protectedDiskCombo.SelectionChangeCommitted += new System.EventHandler(this.protectedDiskCombo_SelectionChangeCommitted);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem9,
																					  this.menuItem13});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.protectDiskMenu,
																					  this.menuItem2,
																					  this.stopAllBackupsMenu,
																					  this.menuItem3,
																					  this.backUpNowMenu,
																					  this.stopCurrnetActivityMenu,
																					  this.menuItem7,
																					  this.takXrayMenu,
																					  this.menuItem8,
																					  this.repairConnectionMenu,
																					  this.menuItem5,
																					  this.remoteBootMenu,
																					  this.menuItem11,
																					  this.menuItem4,
																					  this.menuItem6,
																					  this.exitMenuItem});
			this.menuItem1.Text = "";
			
			this.menuItem1.Popup += new System.EventHandler(this.menuItem1_Popup);
			// 
			// protectDiskMenu
			// 
			this.protectDiskMenu.Index = 0;
			this.protectDiskMenu.Text = "";
			
			this.protectDiskMenu.Click += new System.EventHandler(this.protectDiskMenu_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// stopAllBackupsMenu
			// 
			this.stopAllBackupsMenu.Index = 2;
			this.stopAllBackupsMenu.Text = "";
			
			this.stopAllBackupsMenu.Click += new System.EventHandler(this.stopAllBackupsMenu_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 3;
			this.menuItem3.Text = "-";
			// 
			// backUpNowMenu
			// 
			this.backUpNowMenu.Index = 4;
			this.backUpNowMenu.Text = "";
			
			this.backUpNowMenu.Click += new System.EventHandler(this.backUpNowMenu_Click);
			// 
			// stopCurrnetActivityMenu
			// 
			this.stopCurrnetActivityMenu.Index = 5;
			this.stopCurrnetActivityMenu.Text = "";
			
			this.stopCurrnetActivityMenu.Click += new System.EventHandler(this.stopCurrnetActivityMenu_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 6;
			this.menuItem7.Text = "-";
			// 
			// takXrayMenu
			// 
			this.takXrayMenu.Index = 7;
			this.takXrayMenu.Text = "";
			
			this.takXrayMenu.Click += new System.EventHandler(this.takXrayMenu_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 8;
			this.menuItem8.Text = "-";
			// 
			// repairConnectionMenu
			// 
			this.repairConnectionMenu.Index = 9;
			this.repairConnectionMenu.Text = "";
			
			this.repairConnectionMenu.Click += new System.EventHandler(this.repairConnectionMenu_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 10;
			this.menuItem5.Text = "-";
			// 
			// remoteBootMenu
			// 
			this.remoteBootMenu.Enabled = false;
			this.remoteBootMenu.Index = 11;
			this.remoteBootMenu.Text = "";
			
			this.remoteBootMenu.Click += new System.EventHandler(this.remoteBootMenu_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 12;
			this.menuItem11.Text = "-";
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 13;
			this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.addLicenseMenuItem,
																					   this.activationMenuItem});
			this.menuItem4.Text = "";
			// 
			// addLicenseMenuItem
			// 
			this.addLicenseMenuItem.Index = 0;
			this.addLicenseMenuItem.Text = "";
			
			this.addLicenseMenuItem.Click += new System.EventHandler(this.addLicenseMenuItem_Click);
			// 
			// activationMenuItem
			// 
			this.activationMenuItem.Index = 1;
			this.activationMenuItem.Text = "";
			
			this.activationMenuItem.Click += new System.EventHandler(this.activationMenuItem_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 14;
			this.menuItem6.Text = "-";
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Index = 15;
			this.exitMenuItem.Text = "";
			
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 1;
			this.menuItem9.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.statusMenuItem,
																					   this.scheduleMenuItem,
																					   this.restoreMenuItem,
																					   this.menuItem12,
																					   this.menuItem10});
			this.menuItem9.Text = "";
			// 
			// statusMenuItem
			// 
			this.statusMenuItem.Index = 0;
			this.statusMenuItem.Text = "";
			
			this.statusMenuItem.Click += new System.EventHandler(this.statusMenuItem_Click);
			// 
			// scheduleMenuItem
			// 
			this.scheduleMenuItem.Index = 1;
			this.scheduleMenuItem.Text = "";
			
			this.scheduleMenuItem.Click += new System.EventHandler(this.scheduleMenuItem_Click);
			// 
			// restoreMenuItem
			// 
			this.restoreMenuItem.Index = 2;
			this.restoreMenuItem.Text = "";
			
			this.restoreMenuItem.Click += new System.EventHandler(this.restoreMenuItem_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 3;
			this.menuItem12.Text = "-";
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 4;
			this.menuItem10.Text = "";
			
			this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
			// 
			// menuItem13
			// 
			this.menuItem13.Index = 2;
			this.menuItem13.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.helpMenu,
																					   this.menuItem15,
																					   this.aboutMenuItem});
			this.menuItem13.Text = "";
			// 
			// helpMenu
			// 
			this.helpMenu.Index = 0;
			this.helpMenu.Text = "";
			
			this.helpMenu.Click += new System.EventHandler(this.helpMenu_Click);
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 1;
			this.menuItem15.Text = "-";
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Index = 2;
			this.aboutMenuItem.Text = "";
			
			this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
			// 
			// statusTimer
			// 
			this.statusTimer.Interval = 2000;
			
			this.statusTimer.Tick += new System.EventHandler(this.statusTimer_Tick);
			// 
			// panel
			// 
			this.panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel.Controls.Add(this.protectDiskLabel);
			this.panel.Controls.Add(this.protectedDiskCombo);
			this.panel.Controls.Add(this.statusPanel);
			this.panel.Controls.Add(this.restorePanel);
			this.panel.Controls.Add(this.schedulePanel);
			this.panel.Location = new System.Drawing.Point(88, 72);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(440, 350);
			this.panel.TabIndex = 18;
			// 
			// policyToolTip
			// 
			this.policyToolTip.AutoPopDelay = 1000;
			this.policyToolTip.InitialDelay = 500;
			this.policyToolTip.ReshowDelay = 100;
			// 
			// ViewForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(538, 427);
			this.Controls.Add(this.panel);
			this.Controls.Add(this.restoreButton);
			this.Controls.Add(this.scheduleButton);
			this.Controls.Add(this.statusButton);
			this.Controls.Add(this.protectedButton);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.Name = "ViewForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.ViewForm_Load);
			this.statusPanel.ResumeLayout(false);
			this.restorePanel.ResumeLayout(false);
			this.schedulePanel.ResumeLayout(false);
			this.groupBox.ResumeLayout(false);
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
