/*
 * Windows Forms front end that drives a LorbeZo.MCDBControl to inspect, erase, burn, verify and
 * eject discs, or to build an ISO image instead of burning. MainForm_Load fills the medium-name
 * table, initializes the control and lists its devices plus one final ISO entry; picking that last
 * combo index switches Burn into image mode. A burn goes from bBurn_Click to AddFiles, which
 * rebuilds the layout from clbFiles, then either straight to BurnFiles or through smart-reference
 * generation, whose done event calls BurnFiles. While the control works, a timer polls its State
 * so UpdateStatus can redraw the progress bars, and done events log each outcome.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualBasic;
using LorbeZo;
namespace FullDemo
{
	public  class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Message-type codes passed as the first argument of AppendLog, one per kind of log entry.
		/// </summary>
		private const int MTNONE = 0;
		private const int MTINFO = 1;
		private const int MTWARNING = 2;
		private const int MTERROR = 3;
        private const int MTDONE = 4;
		/// <summary>
		/// Designer fields follow; the buttons, check boxes and combos that the handlers below read
		/// or enable are wired to their events in InitializeComponent.
		/// </summary>
		internal System.Windows.Forms.ContextMenu ContextMenu1 = null;
		internal System.Windows.Forms.MenuItem MenuItem1;
		internal System.Windows.Forms.Splitter Splitter1;
		internal System.Windows.Forms.Panel Panel2;
		internal System.Windows.Forms.Label Label1;
		internal System.Windows.Forms.ComboBox cbDevices;
		internal System.Windows.Forms.Panel Panel7;
		internal System.Windows.Forms.Button bEject;
		internal System.Windows.Forms.Button bVerify;
		internal System.Windows.Forms.Button bErase;
		internal System.Windows.Forms.Button bBurn;
		internal System.Windows.Forms.Button bLoad;
		internal System.Windows.Forms.Button bBurnISO;
		internal System.Windows.Forms.Panel Panel8;
		internal System.Windows.Forms.Panel Panel1;
		internal System.Windows.Forms.Panel Panel3;
		internal System.Windows.Forms.Panel Panel5;
		internal System.Windows.Forms.Panel Panel9;
        internal System.Windows.Forms.Button bAbort;
        internal System.Windows.Forms.Button bInfo;
        internal System.Windows.Forms.CheckBox cbUDFBridge;
		internal System.Windows.Forms.CheckBox cbTestWrite;
        internal System.Windows.Forms.CheckBox cbImportSession;
        internal System.Windows.Forms.CheckBox cbSavePath;
		internal System.Windows.Forms.RichTextBox eLogs;
		internal System.Windows.Forms.OpenFileDialog ofd;
		internal System.Windows.Forms.FolderBrowserDialog odd;
		internal System.Windows.Forms.Button bSelectFiles;
		internal System.Windows.Forms.Button bSelectFolder;
		internal System.Windows.Forms.MenuItem MenuItem2;
		internal System.Windows.Forms.MenuItem mRemove;
		internal System.Windows.Forms.CheckedListBox clbFiles;
		internal System.Timers.Timer Timer1;
		internal System.Windows.Forms.Panel Panel4;
		internal System.Windows.Forms.ProgressBar pb;
		internal System.Windows.Forms.Label msg;
		internal System.Windows.Forms.Label lSize;
		internal System.Windows.Forms.SaveFileDialog sfd;
		internal System.Windows.Forms.ContextMenu mnuFiles;
		internal System.Windows.Forms.MenuItem MenuItem3;
        internal System.Windows.Forms.CheckBox bSmartReferences;
        internal System.Windows.Forms.ComboBox cbSpeed;
        internal System.Windows.Forms.ProgressBar pbSB;
        internal System.Windows.Forms.ProgressBar pbDB;
        internal System.Windows.Forms.ImageList ImageList1;
		/// <summary>
		/// The burning component; every disc, device and image operation goes through it, and its
		/// four done events are hooked in InitializeComponent.
		/// </summary>
		private LorbeZo.MCDBControl McdbControl1;
        private System.ComponentModel.IContainer components;
		/// <summary>
		/// This array is indexed by the medium code from DiscIs. Slots 0 to 17 are filled in
		/// MainForm_Load.
		/// </summary>
		private string[] Mediums = new string[19];
        /// <summary>
        /// Step added to pb.Value on each erase tick; UpdateStatus flips its sign between 1 and -1
        /// to bounce the bar.
        /// </summary>
        int eraseDirection = 1;
        
        /// <summary>
        /// Target path of the ISO image, set by bBurn_Click from the save dialog before BurnFiles
        /// passes it to BuildISOImage.
        /// </summary>
        private string ISOFileName;
		
	
		public MainForm()
		{
			
			InitializeComponent();
 
		}
 
		
 
 
 
		/// <summary>
		/// Windows Forms and its common dialogs and drag and drop need a single-threaded apartment
		/// on the UI thread.
		/// </summary>
		[STAThread()]
        static void Main()
        {
            Application.Run(new MainForm());
        }

 
 
		protected override void Dispose(bool disposing)
		{
			// Only on an explicit dispose are the designer components released; the finalizer path
			// skips managed objects.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
 
		#region " Windows Form Designer generated code "
 
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.MenuItem1 = new System.Windows.Forms.MenuItem();
            this.MenuItem2 = new System.Windows.Forms.MenuItem();
            this.mRemove = new System.Windows.Forms.MenuItem();
            this.Splitter1 = new System.Windows.Forms.Splitter();
            this.Panel2 = new System.Windows.Forms.Panel();
            this.cbSpeed = new System.Windows.Forms.ComboBox();
            this.Panel7 = new System.Windows.Forms.Panel();
            this.bAbort = new System.Windows.Forms.Button();
            this.bEject = new System.Windows.Forms.Button();
            this.bVerify = new System.Windows.Forms.Button();
            this.bInfo = new System.Windows.Forms.Button();
            this.bErase = new System.Windows.Forms.Button();
            this.bBurn = new System.Windows.Forms.Button();
            this.bLoad = new System.Windows.Forms.Button();
            this.bBurnISO = new System.Windows.Forms.Button();
            this.cbUDFBridge = new System.Windows.Forms.CheckBox();
            this.Label1 = new System.Windows.Forms.Label();
            this.cbDevices = new System.Windows.Forms.ComboBox();
            this.cbTestWrite = new System.Windows.Forms.CheckBox();
            this.cbImportSession = new System.Windows.Forms.CheckBox();
            this.Panel8 = new System.Windows.Forms.Panel();
            this.eLogs = new System.Windows.Forms.RichTextBox();
            this.Panel1 = new System.Windows.Forms.Panel();
            this.Panel3 = new System.Windows.Forms.Panel();
            this.Panel5 = new System.Windows.Forms.Panel();
            this.clbFiles = new System.Windows.Forms.CheckedListBox();
            this.mnuFiles = new System.Windows.Forms.ContextMenu();
            this.MenuItem3 = new System.Windows.Forms.MenuItem();
            this.Panel9 = new System.Windows.Forms.Panel();
            this.bSmartReferences = new System.Windows.Forms.CheckBox();
            this.bSelectFolder = new System.Windows.Forms.Button();
            this.bSelectFiles = new System.Windows.Forms.Button();
            this.cbSavePath = new System.Windows.Forms.CheckBox();
            this.ofd = new System.Windows.Forms.OpenFileDialog();
            this.odd = new System.Windows.Forms.FolderBrowserDialog();
            this.Timer1 = new System.Timers.Timer();
            this.Panel4 = new System.Windows.Forms.Panel();
            this.pb = new System.Windows.Forms.ProgressBar();
            this.lSize = new System.Windows.Forms.Label();
            this.pbSB = new System.Windows.Forms.ProgressBar();
            this.pbDB = new System.Windows.Forms.ProgressBar();
            this.msg = new System.Windows.Forms.Label();
            this.sfd = new System.Windows.Forms.SaveFileDialog();
            this.ImageList1 = new System.Windows.Forms.ImageList(this.components);
            this.McdbControl1 = new LorbeZo.MCDBControl();
            this.Panel2.SuspendLayout();
            this.Panel7.SuspendLayout();
            this.Panel8.SuspendLayout();
            this.Panel1.SuspendLayout();
            this.Panel3.SuspendLayout();
            this.Panel5.SuspendLayout();
            this.Panel9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Timer1)).BeginInit();
            this.Panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // MenuItem1
            // 
            this.MenuItem1.Index = -1;
            this.MenuItem1.Text = "Add Files ...";
            // 
            // MenuItem2
            // 
            this.MenuItem2.Index = -1;
            this.MenuItem2.Text = "Add Folders ...";
            // 
            // mRemove
            // 
            this.mRemove.Index = -1;
            this.mRemove.Text = "Remove Selected";
            // 
            // Splitter1
            // 
            this.Splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Splitter1.Location = new System.Drawing.Point(0, 364);
            this.Splitter1.Name = "Splitter1";
            this.Splitter1.Size = new System.Drawing.Size(618, 3);
            this.Splitter1.TabIndex = 22;
            this.Splitter1.TabStop = false;
            // 
            // Panel2
            // 
            this.Panel2.Controls.Add(this.cbSpeed);
            this.Panel2.Controls.Add(this.Panel7);
            this.Panel2.Controls.Add(this.cbUDFBridge);
            this.Panel2.Controls.Add(this.Label1);
            this.Panel2.Controls.Add(this.cbDevices);
            this.Panel2.Controls.Add(this.cbTestWrite);
            this.Panel2.Controls.Add(this.cbImportSession);
            this.Panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.Panel2.Location = new System.Drawing.Point(0, 0);
            this.Panel2.Name = "Panel2";
            this.Panel2.Size = new System.Drawing.Size(618, 64);
            this.Panel2.TabIndex = 24;
            // 
            // cbSpeed
            // 
            this.cbSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSpeed.Location = new System.Drawing.Point(248, 36);
            this.cbSpeed.Name = "cbSpeed";
            this.cbSpeed.Size = new System.Drawing.Size(112, 21);
            this.cbSpeed.TabIndex = 36;
            this.cbSpeed.DropDown += new System.EventHandler(this.cbSpeed_DropDown);
            // 
            // Panel7
            // 
            this.Panel7.Controls.Add(this.bAbort);
            this.Panel7.Controls.Add(this.bEject);
            this.Panel7.Controls.Add(this.bVerify);
            this.Panel7.Controls.Add(this.bInfo);
            this.Panel7.Controls.Add(this.bErase);
            this.Panel7.Controls.Add(this.bBurn);
            this.Panel7.Controls.Add(this.bLoad);
            this.Panel7.Controls.Add(this.bBurnISO);
            this.Panel7.Dock = System.Windows.Forms.DockStyle.Right;
            this.Panel7.Location = new System.Drawing.Point(362, 0);
            this.Panel7.Name = "Panel7";
            this.Panel7.Size = new System.Drawing.Size(256, 64);
            this.Panel7.TabIndex = 35;
            // 
            // bAbort
            // 
            this.bAbort.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bAbort.ForeColor = System.Drawing.Color.Red;
            this.bAbort.Location = new System.Drawing.Point(8, 35);
            this.bAbort.Name = "bAbort";
            this.bAbort.Size = new System.Drawing.Size(80, 23);
            this.bAbort.TabIndex = 39;
            this.bAbort.Text = "Abort";
            this.bAbort.Click += new System.EventHandler(this.bAbort_Click);
            // 
            // bEject
            // 
            this.bEject.Location = new System.Drawing.Point(93, 35);
            this.bEject.Name = "bEject";
            this.bEject.Size = new System.Drawing.Size(39, 23);
            this.bEject.TabIndex = 40;
            this.bEject.Text = "Eject";
            this.bEject.Click += new System.EventHandler(this.bEject_Click);
            // 
            // bVerify
            // 
            this.bVerify.Enabled = false;
            this.bVerify.ForeColor = System.Drawing.Color.Green;
            this.bVerify.Location = new System.Drawing.Point(48, 7);
            this.bVerify.Name = "bVerify";
            this.bVerify.Size = new System.Drawing.Size(40, 23);
            this.bVerify.TabIndex = 36;
            this.bVerify.Text = "Verify";
            this.bVerify.Click += new System.EventHandler(this.bVerify_Click);
            // 
            // bInfo
            // 
            this.bInfo.Location = new System.Drawing.Point(8, 7);
            this.bInfo.Name = "bInfo";
            this.bInfo.Size = new System.Drawing.Size(38, 23);
            this.bInfo.TabIndex = 35;
            this.bInfo.Text = "Info";
            this.bInfo.Click += new System.EventHandler(this.bInfo_Click);
            // 
            // bErase
            // 
            this.bErase.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
            this.bErase.Location = new System.Drawing.Point(93, 7);
            this.bErase.Name = "bErase";
            this.bErase.Size = new System.Drawing.Size(81, 23);
            this.bErase.TabIndex = 37;
            this.bErase.Text = "Erase";
            this.bErase.Click += new System.EventHandler(this.bErase_Click);
            // 
            // bBurn
            // 
            this.bBurn.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bBurn.Location = new System.Drawing.Point(176, 7);
            this.bBurn.Name = "bBurn";
            this.bBurn.Size = new System.Drawing.Size(75, 23);
            this.bBurn.TabIndex = 38;
            this.bBurn.Text = "Burn";
            this.bBurn.Click += new System.EventHandler(this.bBurn_Click);
            // 
            // bLoad
            // 
            this.bLoad.Location = new System.Drawing.Point(135, 35);
            this.bLoad.Name = "bLoad";
            this.bLoad.Size = new System.Drawing.Size(39, 23);
            this.bLoad.TabIndex = 41;
            this.bLoad.Text = "Load";
            this.bLoad.Click += new System.EventHandler(this.bLoad_Click);
            // 
            // bBurnISO
            // 
            this.bBurnISO.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bBurnISO.Location = new System.Drawing.Point(176, 35);
            this.bBurnISO.Name = "bBurnISO";
            this.bBurnISO.Size = new System.Drawing.Size(75, 23);
            this.bBurnISO.TabIndex = 42;
            this.bBurnISO.Text = "Burn .ISO";
            this.bBurnISO.Click += new System.EventHandler(this.bBurnISO_Click);
            // 
            // cbUDFBridge
            // 
            this.cbUDFBridge.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbUDFBridge.Location = new System.Drawing.Point(88, 36);
            this.cbUDFBridge.Name = "cbUDFBridge";
            this.cbUDFBridge.Size = new System.Drawing.Size(68, 22);
            this.cbUDFBridge.TabIndex = 27;
            this.cbUDFBridge.Text = "UDF Bridge";
            this.cbUDFBridge.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Label1
            // 
            this.Label1.Cursor = System.Windows.Forms.Cursors.Default;
            this.Label1.Location = new System.Drawing.Point(8, 8);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(48, 21);
            this.Label1.TabIndex = 26;
            this.Label1.Text = "Device :";
            this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cbDevices
            // 
            this.cbDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDevices.Font = new System.Drawing.Font("Courier New", 8F);
            this.cbDevices.Location = new System.Drawing.Point(56, 8);
            this.cbDevices.Name = "cbDevices";
            this.cbDevices.Size = new System.Drawing.Size(304, 22);
            this.cbDevices.TabIndex = 25;
            this.cbDevices.SelectedIndexChanged += new System.EventHandler(this.cbDevices_SelectedIndexChanged);
            // 
            // cbTestWrite
            // 
            this.cbTestWrite.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbTestWrite.Location = new System.Drawing.Point(156, 36);
            this.cbTestWrite.Name = "cbTestWrite";
            this.cbTestWrite.Size = new System.Drawing.Size(64, 22);
            this.cbTestWrite.TabIndex = 28;
            this.cbTestWrite.Text = "Test Write";
            this.cbTestWrite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cbImportSession
            // 
            this.cbImportSession.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbImportSession.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbImportSession.Location = new System.Drawing.Point(2, 36);
            this.cbImportSession.Name = "cbImportSession";
            this.cbImportSession.Size = new System.Drawing.Size(86, 22);
            this.cbImportSession.TabIndex = 26;
            this.cbImportSession.Text = "Import Session";
            this.cbImportSession.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Panel8
            // 
            this.Panel8.Controls.Add(this.eLogs);
            this.Panel8.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Panel8.Location = new System.Drawing.Point(0, 367);
            this.Panel8.Name = "Panel8";
            this.Panel8.Size = new System.Drawing.Size(618, 100);
            this.Panel8.TabIndex = 26;
            // 
            // eLogs
            // 
            this.eLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eLogs.Font = new System.Drawing.Font("Tahoma", 9F);
            this.eLogs.Location = new System.Drawing.Point(0, 0);
            this.eLogs.Name = "eLogs";
            this.eLogs.Size = new System.Drawing.Size(618, 100);
            this.eLogs.TabIndex = 49;
            this.eLogs.TabStop = false;
            this.eLogs.Text = "";
            this.eLogs.WordWrap = false;
            // 
            // Panel1
            // 
            this.Panel1.Controls.Add(this.Panel3);
            this.Panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Panel1.Location = new System.Drawing.Point(0, 64);
            this.Panel1.Name = "Panel1";
            this.Panel1.Size = new System.Drawing.Size(618, 300);
            this.Panel1.TabIndex = 27;
            // 
            // Panel3
            // 
            this.Panel3.Controls.Add(this.Panel5);
            this.Panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Panel3.Location = new System.Drawing.Point(0, 0);
            this.Panel3.Name = "Panel3";
            this.Panel3.Size = new System.Drawing.Size(618, 300);
            this.Panel3.TabIndex = 26;
            // 
            // Panel5
            // 
            this.Panel5.Controls.Add(this.clbFiles);
            this.Panel5.Controls.Add(this.Panel9);
            this.Panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Panel5.Location = new System.Drawing.Point(0, 0);
            this.Panel5.Name = "Panel5";
            this.Panel5.Size = new System.Drawing.Size(618, 300);
            this.Panel5.TabIndex = 36;
            // 
            // clbFiles
            // 
            this.clbFiles.AllowDrop = true;
            this.clbFiles.ContextMenu = this.mnuFiles;
            this.clbFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clbFiles.IntegralHeight = false;
            this.clbFiles.Location = new System.Drawing.Point(0, 26);
            this.clbFiles.Name = "clbFiles";
            this.clbFiles.Size = new System.Drawing.Size(618, 274);
            this.clbFiles.TabIndex = 48;
            this.clbFiles.ThreeDCheckBoxes = true;
            this.clbFiles.DragDrop += new System.Windows.Forms.DragEventHandler(this.clbFiles_DragDrop);
            this.clbFiles.DragEnter += new System.Windows.Forms.DragEventHandler(this.clbFiles_DragEnter);
            // 
            // mnuFiles
            // 
            this.mnuFiles.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MenuItem3});
            this.mnuFiles.Popup += new System.EventHandler(this.mnuFiles_Popup);
            // 
            // MenuItem3
            // 
            this.MenuItem3.Index = 0;
            this.MenuItem3.Text = "Remove Selection";
            this.MenuItem3.Click += new System.EventHandler(this.MenuItem3_Click);
            // 
            // Panel9
            // 
            this.Panel9.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Panel9.Controls.Add(this.bSmartReferences);
            this.Panel9.Controls.Add(this.bSelectFolder);
            this.Panel9.Controls.Add(this.bSelectFiles);
            this.Panel9.Controls.Add(this.cbSavePath);
            this.Panel9.Dock = System.Windows.Forms.DockStyle.Top;
            this.Panel9.Location = new System.Drawing.Point(0, 0);
            this.Panel9.Name = "Panel9";
            this.Panel9.Size = new System.Drawing.Size(618, 26);
            this.Panel9.TabIndex = 43;
            // 
            // bSmartReferences
            // 
            this.bSmartReferences.Appearance = System.Windows.Forms.Appearance.Button;
            this.bSmartReferences.Location = new System.Drawing.Point(67, 1);
            this.bSmartReferences.Name = "bSmartReferences";
            this.bSmartReferences.Size = new System.Drawing.Size(152, 22);
            this.bSmartReferences.TabIndex = 45;
            this.bSmartReferences.Text = "Generate Smart References";
            this.bSmartReferences.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bSelectFolder
            // 
            this.bSelectFolder.ForeColor = System.Drawing.Color.Green;
            this.bSelectFolder.Location = new System.Drawing.Point(520, 1);
            this.bSelectFolder.Name = "bSelectFolder";
            this.bSelectFolder.Size = new System.Drawing.Size(92, 23);
            this.bSelectFolder.TabIndex = 47;
            this.bSelectFolder.Text = "Select Folder ...";
            this.bSelectFolder.Click += new System.EventHandler(this.bSelectFolder_Click);
            // 
            // bSelectFiles
            // 
            this.bSelectFiles.ForeColor = System.Drawing.Color.Green;
            this.bSelectFiles.Location = new System.Drawing.Point(428, 1);
            this.bSelectFiles.Name = "bSelectFiles";
            this.bSelectFiles.Size = new System.Drawing.Size(88, 23);
            this.bSelectFiles.TabIndex = 46;
            this.bSelectFiles.Text = "Select Files ...";
            this.bSelectFiles.Click += new System.EventHandler(this.bSelectFiles_Click);
            // 
            // cbSavePath
            // 
            this.cbSavePath.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbSavePath.Checked = true;
            this.cbSavePath.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSavePath.Location = new System.Drawing.Point(1, 1);
            this.cbSavePath.Name = "cbSavePath";
            this.cbSavePath.Size = new System.Drawing.Size(64, 22);
            this.cbSavePath.TabIndex = 44;
            this.cbSavePath.Text = "Save Path";
            this.cbSavePath.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ofd
            // 
            this.ofd.AddExtension = false;
            this.ofd.Filter = "Visual Basic Project files|*.vb*;*.sln;*.suo;*.resx;*.config|Visual C# Project fil" +
                "es|*.cs*;*.sln;*.suo;*.resx;*.config|All Files|*.*";
            this.ofd.Multiselect = true;
            // 
            // odd
            // 
            this.odd.RootFolder = System.Environment.SpecialFolder.MyComputer;
            this.odd.ShowNewFolderButton = false;
            // 
            // Timer1
            // 
            this.Timer1.Enabled = true;
            this.Timer1.SynchronizingObject = this;
            this.Timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer1_Elapsed);
            // 
            // Panel4
            // 
            this.Panel4.Controls.Add(this.pb);
            this.Panel4.Controls.Add(this.lSize);
            this.Panel4.Controls.Add(this.pbSB);
            this.Panel4.Controls.Add(this.pbDB);
            this.Panel4.Controls.Add(this.msg);
            this.Panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Panel4.Location = new System.Drawing.Point(0, 467);
            this.Panel4.Name = "Panel4";
            this.Panel4.Size = new System.Drawing.Size(618, 21);
            this.Panel4.TabIndex = 28;
            // 
            // pb
            // 
            this.pb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pb.Location = new System.Drawing.Point(118, 0);
            this.pb.Name = "pb";
            this.pb.Size = new System.Drawing.Size(142, 21);
            this.pb.Step = 2;
            this.pb.TabIndex = 0;
            // 
            // lSize
            // 
            this.lSize.Dock = System.Windows.Forms.DockStyle.Right;
            this.lSize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSize.Location = new System.Drawing.Point(260, 0);
            this.lSize.Name = "lSize";
            this.lSize.Size = new System.Drawing.Size(163, 21);
            this.lSize.TabIndex = 2;
            this.lSize.Text = "Size,Speed";
            this.lSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pbSB
            // 
            this.pbSB.Dock = System.Windows.Forms.DockStyle.Right;
            this.pbSB.Location = new System.Drawing.Point(423, 0);
            this.pbSB.Name = "pbSB";
            this.pbSB.Size = new System.Drawing.Size(108, 21);
            this.pbSB.TabIndex = 4;
            // 
            // pbDB
            // 
            this.pbDB.Dock = System.Windows.Forms.DockStyle.Right;
            this.pbDB.Location = new System.Drawing.Point(531, 0);
            this.pbDB.Name = "pbDB";
            this.pbDB.Size = new System.Drawing.Size(87, 21);
            this.pbDB.TabIndex = 3;
            // 
            // msg
            // 
            this.msg.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.msg.Dock = System.Windows.Forms.DockStyle.Left;
            this.msg.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.msg.Location = new System.Drawing.Point(0, 0);
            this.msg.Name = "msg";
            this.msg.Size = new System.Drawing.Size(118, 21);
            this.msg.TabIndex = 1;
            this.msg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // sfd
            // 
            this.sfd.DefaultExt = "*.iso";
            this.sfd.Filter = "ISO Files|*.iso|All Files|*.*";
            // 
            // ImageList1
            // 
            this.ImageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageList1.ImageStream")));
            this.ImageList1.TransparentColor = System.Drawing.Color.White;
            this.ImageList1.Images.SetKeyName(0, "");
            this.ImageList1.Images.SetKeyName(1, "");
            this.ImageList1.Images.SetKeyName(2, "");
            this.ImageList1.Images.SetKeyName(3, "");
            // 
            // McdbControl1
            // 
            this.McdbControl1.OnWriteDone += new LorbeZo.DoneEvent(this.McdbControl1_OnWriteDone);
            this.McdbControl1.OnSmartReferencesGenDone += new LorbeZo.SmartReferencesGenDoneEvent(this.McdbControl1_OnSmartReferencesGenDone);
            this.McdbControl1.OnEraseDone += new LorbeZo.DoneEvent(this.McdbControl1_OnEraseDone);
            this.McdbControl1.OnVerifyDone += new LorbeZo.VerifyDoneEvent(this.McdbControl1_OnVerifyDone);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(618, 488);
            this.Controls.Add(this.Panel1);
            this.Controls.Add(this.Splitter1);
            this.Controls.Add(this.Panel8);
            this.Controls.Add(this.Panel2);
            this.Controls.Add(this.Panel4);
            this.Font = new System.Drawing.Font("Tahoma", 8F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Magic CD/DVD Burner (.NET) Demo";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Panel2.ResumeLayout(false);
            this.Panel7.ResumeLayout(false);
            this.Panel8.ResumeLayout(false);
            this.Panel1.ResumeLayout(false);
            this.Panel3.ResumeLayout(false);
            this.Panel5.ResumeLayout(false);
            this.Panel9.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Timer1)).EndInit();
            this.Panel4.ResumeLayout(false);
            this.ResumeLayout(false);

        }
 
		#endregion

        /// <summary>
        /// Runs once when the form loads: fills the medium names, mirrors the control's defaults
        /// into the check boxes, initializes the control, then lists its devices.
        /// </summary>
        private void MainForm_Load(System.Object sender, System.EventArgs e)
        {
            
            Mediums[0] = "UNKNOWN";
            Mediums[1] = "CD-ROM";
            Mediums[2] = "CD-R";
            Mediums[3] = "CD-RW";
            Mediums[4] = "DVD-ROM";
            Mediums[5] = "DVD-R";
            Mediums[6] = "DVD-RAM";
            Mediums[7] = "DVD-RW";
            Mediums[8] = "DVD-RW";
            Mediums[9] = "DVD-RW";
            Mediums[10] = "DVD+RW";
            Mediums[11] = "DVD+R";
            Mediums[12] = "DVD+R (Dual Layer)";
            Mediums[13] = "DVD+RW (Dual Layer)";
            Mediums[14] = "DVD-R (Dual Layer)";
            Mediums[15] = "Double Density CD-ROM";
            Mediums[16] = "Double Density CD-R";
            Mediums[17] = "Double Density CD-RW";

            AppendLog(MTINFO, "Magic CD/DVD Burner (.NET 1.x/2.x) - [" + McdbControl1.MCDBVersion + "]");
            cbUDFBridge.Checked = McdbControl1.UDFBridge;
            cbTestWrite.Checked = McdbControl1.TestWrite;
            clbFiles.AllowDrop = true;

            int ii;

            // The control is initialized before DeviceCount and DeviceName are read, so the device
            // list reflects this call.
            McdbControl1.InitializeASPI(false, "", 0, "");
            cbDevices.Items.Clear();
            // Devices go in the order of their index, so combo index N stays the same as device
            // index N for SelectDevice.
            for (ii = 0; ii <= McdbControl1.DeviceCount() - 1; ii++)
            {
                cbDevices.Items.Add(McdbControl1.DeviceName(ii));
            }

            // This entry is always last; cbDevices_SelectedIndexChanged, BurnFiles and bBurn_Click
            // treat index Count - 1 as image mode rather than a drive.
            cbDevices.Items.Add("ISOFile: Don't burn, Save as ISO Image ...");
            // Setting the index raises cbDevices_SelectedIndexChanged, which sets the button
            // states and the Burn caption.
            cbDevices.SelectedIndex = 0;
            McdbControl1.SelectDevice(cbDevices.SelectedIndex);
            
        }

        /// <summary>
        /// Writes one "&gt;&gt;&gt; " entry to eLogs and keeps the newest entry in view by
        /// scrolling to the caret and repainting right away.
        /// </summary>
        private void AppendLog(int msgType, string str)
        {
            // Each entry ends in a line break.
            eLogs.AppendText(">>> " + str + Environment.NewLine);
         
            eLogs.ScrollToCaret();
            eLogs.Refresh();
            eLogs.Focus();
            
        }

        private void CheckedListBox1_DragOver(System.Object sender, System.Windows.Forms.DragEventArgs e)
        {
            this.Text = sender.GetType().Name;
        }

        /// <summary>
        /// The last item is the ISO entry: it relabels Burn as "Build .ISO" and disables every
        /// action that needs a physical drive. Any other index selects that drive in the control.
        /// </summary>
        private void cbDevices_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            bool dvState;
            if (cbDevices.SelectedIndex == cbDevices.Items.Count - 1)
            {
                dvState = false;
                bBurn.Text = "Build .ISO";
            }
            else
            {
            
                dvState = true;
                bBurn.Text = "Burn";
                McdbControl1.SelectDevice(cbDevices.SelectedIndex);
            }


            cbImportSession.Enabled = dvState;
            cbTestWrite.Enabled = dvState;
            bInfo.Enabled = dvState;
            bErase.Enabled = dvState;
            bEject.Enabled = dvState;
            bLoad.Enabled = dvState;
            bBurnISO.Enabled = dvState;
        }
        
        private void bEject_Click(object sender, System.EventArgs e)
        {
            
        McdbControl1.EjectMedium();
        }

        private void bLoad_Click(object sender, System.EventArgs e)
        {
            McdbControl1.LoadMedium();
        }

        private void bErase_Click(object sender, System.EventArgs e)
        {
            // Erasing starts only when the control reports the disc erasable; otherwise only an
            // error is logged.
            if (McdbControl1.Erasable())
            {
                McdbControl1.EraseDisc(true);
                // Starting at 1 with eraseDirection 1 makes the first erase tick 2; a start of 0
                // would flip the direction on the first tick.
                pb.Value = 1;
                AppendLog(MTINFO, "Erasing Disc .... ");
            }
            else
            {
                AppendLog(MTERROR, "Disc is not Erasable .... " + (char)13);
            }

        }

        /// <summary>
        /// Logs a snapshot of the drive and disc, each value read straight from the control when
        /// clicked.
        /// </summary>
        private void bInfo_Click(object sender, System.EventArgs e)
        {
            double Blf;
            double Blt;

            AppendLog(MTNONE, " ");
            AppendLog(MTINFO, "Drive is Ready? " + McdbControl1.TestUnitReady());
            AppendLog(MTINFO, "Drive is Burner? " + McdbControl1.DeviceIsBurner());
            // DiscIs returns the index into Mediums, so its medium code picks the text shown.
            AppendLog(MTINFO, "Disc in Drive is " + Mediums[McdbControl1.DiscIs()]);
            Blf = McdbControl1.FreeBlocksOnDisc();
            Blt = McdbControl1.TotalBlocksOnDisc();
            // Block counts are turned into MB at 2048 bytes a block: 359,847 blocks * 2048 / 1024
            // / 1024 gives "702.83" MB.
            AppendLog(MTINFO, "Total Capacity of Disc is " + Strings.Format(Blt * 2048 / 1024 / 1024, "#,##0.00") + " MB");
            AppendLog(MTINFO, "Free Space available on Disc is " + Strings.Format(Blf * 2048 / 1024 / 1024, "#,##0.00") + " MB");

            AppendLog(MTINFO, "Volume Label of Disc is " + (char)34 + McdbControl1.ReadVolumeLabelOfDisc(0) + (char)34);
            AppendLog(MTINFO, "Number of sessions on disc are " + McdbControl1.SessionsOnDisc());
            AppendLog(MTINFO, "Disc is Erasable? " + McdbControl1.Erasable());
            AppendLog(MTINFO, "Disc is Writable? " + McdbControl1.Writable());
            AppendLog(MTINFO, "Drive can Write on CD-R ? " + McdbControl1.DeviceCan(DeviceCanTypes.Write_CDR));
            AppendLog(MTINFO, "Drive can Write on DVD-R ? " + McdbControl1.DeviceCan(DeviceCanTypes.Write_DVDR));

        }
        
        /// <summary>
        /// Adds each chosen path to clbFiles and disables Verify, since the list no longer matches
        /// what was last burned.
        /// </summary>
        private void bSelectFiles_Click(object sender, System.EventArgs e)
        {
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string sFileName in ofd.FileNames)
                {
                    clbFiles.Items.Add(sFileName);
                }
                bVerify.Enabled = false;
            }
        }

        private void bSelectFolder_Click(object sender, System.EventArgs e)
        {
            if (odd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string sFolder = odd.SelectedPath;
                clbFiles.Items.Add(sFolder);
                bVerify.Enabled = false;
            }

        }
        
        /// <summary>
        /// Remove Selection is enabled only while an item is selected, which keeps MenuItem3_Click
        /// from passing -1 to RemoveAt.
        /// </summary>
        private void mnuFiles_Popup(object sender, System.EventArgs e)
        {
            if (clbFiles.SelectedIndex == -1)
                MenuItem3.Enabled = false;
            else
                MenuItem3.Enabled = true;
        }

        private void MenuItem3_Click(object sender, System.EventArgs e)
        {
            clbFiles.Items.RemoveAt(clbFiles.SelectedIndex);
        }

        /// <summary>
        /// Rebuilds the control's file layout from clbFiles: ClearAll drops the previous layout, so
        /// each burn reflects only the current list and check box states.
        /// </summary>
        public void AddFiles()
        {
            McdbControl1.ClearAll();
            McdbControl1.UDFBridge = cbUDFBridge.Checked;
            McdbControl1.TestWrite = cbTestWrite.Checked;

            // With Import Session checked, the existing session is imported before new entries are
            // added.
            if (cbImportSession.Checked)
                McdbControl1.ImportSession(0, "\\");


            foreach (string sFileName in clbFiles.Items)
            {
                // Each entry is tested against the file system; folders go in through InsertDir
                // with cbSavePath.Checked as an argument, files through InsertFile, all under the
                // root.
                if ((Microsoft.VisualBasic.FileSystem.GetAttr(sFileName) & Microsoft.VisualBasic.FileAttribute.Directory) == Microsoft.VisualBasic.FileAttribute.Directory)
                {
                    System.Diagnostics.Debug.WriteLine(sFileName + " is <dir>");
                    McdbControl1.InsertDir("\\", sFileName, "*.*", true, cbSavePath.Checked);
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine(sFileName + " is <file>");
                    McdbControl1.InsertFile("\\", sFileName);
                }
            }

 


         
        }

        /// <summary>
        /// Prepare runs first; then the last combo index writes an image to ISOFileName and any
        /// other index burns to the selected drive. A log entry is written only when the start call
        /// returns true.
        /// </summary>
        public void BurnFiles()
        {
            McdbControl1.Prepare();
            if (cbDevices.SelectedIndex == cbDevices.Items.Count - 1)
            {
                if (McdbControl1.BuildISOImage(ISOFileName))
                {
                    AppendLog(MTNONE, "Now Building ISO Image .... " + ISOFileName);

                }

            }
            else
            {
                if (McdbControl1.Burn())
                {
                    AppendLog(MTINFO, "Now Burning ....");
                }

            }

        }

        /// <summary>
        /// Order matters: AddFiles builds the layout, the save dialog sets ISOFileName in image
        /// mode, then the burn starts either now or after smart references finish.
        /// </summary>
        private void bBurn_Click(object sender, System.EventArgs e)
        {
            AddFiles();

            if (cbDevices.SelectedIndex == cbDevices.Items.Count - 1)
            {
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ISOFileName = sfd.FileName;
                }
                else
                {
                    // A cancelled save dialog ends here; the layout AddFiles built stays in the
                    // control but nothing is written.
                    return;
                }
            }
            if (bSmartReferences.Checked)
            {
                AppendLog(MTINFO, "Generating Smart References");
                // Generation continues in the background; McdbControl1_OnSmartReferencesGenDone
                // calls BurnFiles when it ends.
                McdbControl1.GenerateSmartReferences();


            }
            else
            {
                BurnFiles();
            }
            bVerify.Enabled = true;
        }

        /// <summary>
        /// Logs the erase result, refreshes the status once more, and returns pb to its minimum
        /// with a maximum of 100.
        /// </summary>
        private void McdbControl1_OnEraseDone(int DeviceId, bool Failed)
        {
            if (Failed == true)
            {
                AppendLog(MTERROR, "EraseDisc Failed!!" + (char)13);
            }
            else
            {
                AppendLog(MTDONE, "EraseDisc Done !!!" + (char)13);
            }
            UpdateStatus(ComponentStates.Writing);
            pb.Value = pb.Minimum;
            pb.Maximum = 100;
        }

        /// <summary>
        /// On failure the user is asked whether to go on; answering No returns without burning,
        /// while Yes and success both fall through to BurnFiles.
        /// </summary>
        private void McdbControl1_OnSmartReferencesGenDone(bool Failed, long SavedBytes)
        {
            if (Failed == true)
            {
                AppendLog(MTERROR, "SmartReferences Failed");
                if (Interaction.MsgBox("GenerateSmartReferences  failed, Still want to continue?", Microsoft.VisualBasic.MsgBoxStyle.YesNo) == Microsoft.VisualBasic.MsgBoxResult.No)
                    return;
            }
            AppendLog(MTDONE, "Smart Reference Generation Done,  will save " + SavedBytes + " Bytes");
            UpdateStatus(ComponentStates.Gen_Sm_References);
            BurnFiles();
        }

        /// <summary>
        /// Logs the write result and refreshes the status a final time.
        /// </summary>
        private void McdbControl1_OnWriteDone(int DeviceId, bool Failed)
        {
            if (Failed == true)
            {
                AppendLog(MTERROR, "Write Done, Failed !!!" + (char)13);
            }
            else
            {
                AppendLog(MTDONE, "Write Done, Success!!!" + (char)13);
            }
            UpdateStatus(ComponentStates.Writing);
        }

        /// <summary>
        /// A FileId other than -1 reports one file, named through FileName; -1 reports the end of
        /// the whole verify.
        /// </summary>
        private void McdbControl1_OnVerifyDone(int DeviceId, int FileId, bool Failed)
        {
            if (FileId != -1)
            {
                if (Failed == true)
                {
                    AppendLog(MTERROR, "File " + McdbControl1.FileName(FileId) + " Failed!!!");
                }
                else
                {
                    AppendLog(MTDONE, "File " + McdbControl1.FileName(FileId) + " Verified!");
                }

            }
            else
            {
                if (Failed == true)
                {
                    AppendLog(MTERROR, "Verify Done Failed !!!" + (char)13);
                }
                else
                {
                    AppendLog(MTDONE, "Verify Done, No error found!" + (char)13);
                }
            }
            UpdateStatus(ComponentStates.Verifying);
        }

        private void bVerify_Click(object sender, System.EventArgs e)
        {
            McdbControl1.VerifyDisc(false,true);
            AppendLog(MTINFO, "Verifying written data....");
        }

        /// <summary>
        /// Maps the control's state to the status label and progress bars; it is called from the
        /// timer and from the done events.
        /// </summary>
        private void UpdateStatus(LorbeZo.ComponentStates State)
        {
            if (State == ComponentStates.Idle)
                msg.Text = "Idle";
            else if (State == ComponentStates.Erasing)
            {
                pb.Maximum = 100;
                // Erasing reports no progress, so the bar bounces back and forth. eraseDirection
                // flips sign once Value passes 99 or drops below 1, which keeps Value between 0
                // and 100.
                if (pb.Value > 99 || pb.Value < 1)
                {
                    eraseDirection *= -1;
                }
                pb.Value = pb.Value + eraseDirection;
                msg.Text = "Erasing ...";
            }
            else if (State == ComponentStates.ClosingTrack)
            {
                msg.Text = "Closing Track ...";
                this.pbDB.Maximum = McdbControl1.DeviceBufferSize();
                this.pbDB.Value = McdbControl1.DeviceBufferPosition();
            }
            else if (State == ComponentStates.Preparing)
            {
                msg.Text = "Preparing ...";
            }
            else if (State == ComponentStates.Aborting)
            {
                msg.Text = "Aborting ...";
            }
            else if (State == ComponentStates.BurnError_Aborting)
            {
                msg.Text = "Aborting ...";
            }
            else if (State == ComponentStates.Gen_Sm_References)
            {
                // Progress bar units are the control's own counts; the text shows each times
                // 0.002, so 1,500 of 3,000 reads "3/6".
                pb.Maximum = McdbControl1.SmartReferencesSize();
                pb.Value = McdbControl1.SmartReferencesProgress();
                lSize.Text = Conversion.Str(pb.Value * 0.002).Trim() + "/" + Conversion.Str(pb.Maximum * 0.002).Trim();
                msg.Text = "Gen Sm References ...";
            }
            else if (State == ComponentStates.Writing)
            {
                // Writing shows blocks written against ImageSize, plus the device buffer in pbDB
                // and the cache in pbSB. For example, 150,000 of 300,000 reads "300.00/600.00"
                // followed by the speed.
                pb.Maximum = McdbControl1.ImageSize();
                pb.Value = McdbControl1.BlocksWritten();
                lSize.Text = Strings.Format(pb.Value * 0.002, "#,##0.00") + "/" + Strings.Format(pb.Maximum * 0.002, "#,##0.00") + " " + McdbControl1.DeviceOperationSpeed() + " KB/s";
                this.pbDB.Maximum = McdbControl1.DeviceBufferSize();
                this.pbDB.Value = McdbControl1.DeviceBufferPosition();
                this.pbSB.Maximum = McdbControl1.CacheSize;
                this.pbSB.Value = McdbControl1.CachePosition();
                msg.Text = "Writing ...";
            }
            else if (State == ComponentStates.Verifying)
            {
                // Verify progress uses the same 0.002 scaling as writing, over VerifyDataSize.
                pb.Maximum = McdbControl1.VerifyDataSize();
                pb.Value = McdbControl1.VerifyProgress();
                lSize.Text = Strings.Format(pb.Value * 0.002, "#,##0.00") + "/" + Strings.Format(pb.Maximum * 0.002, "#,##0.00") + " " + McdbControl1.DeviceOperationSpeed() + " KB/s";
                msg.Text = "Verifying ...";
            }
        }

        /// <summary>
        /// Timer1 has SynchronizingObject set to the form, so this runs on the UI thread and
        /// UpdateStatus can touch controls; it polls at the timer's default 100 ms interval.
        /// </summary>
        private void Timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateStatus(McdbControl1.State());
        }

        /// <summary>
        /// Drag and drop only adds entries to the list; AddFiles decides later whether each one is
        /// a file or a folder.
        /// </summary>
        private void clbFiles_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Dropped files and folders join the list as Select Files and Select Folder add them.
            foreach (string sFileName in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                clbFiles.Items.Add(sFileName);
            }
            bVerify.Enabled = false;
        }

        /// <summary>
        /// Only file drops show the copy effect; any other data keeps the default, so DragDrop is
        /// not raised for it.
        /// </summary>
        private void clbFiles_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Rebuilt on every drop-down: each speed from the drive's maximum down to 1x is requested,
        /// then read back. Medium codes 4 and above use the larger divisor for the "x" factor.
        /// </summary>
        private void cbSpeed_DropDown(System.Object sender, System.EventArgs e)
        {
            string sOption;
            string sCurrentOption = "";
            int nCurWriteSpeed;
            int Speeds, nCounter;
            double cd;
            if (McdbControl1.DiscIs() >= 4)
            {
                cd = 1385.0;
            }
            else
            {
                cd = 176.46;
            }
            cbSpeed.Items.Clear();
            cbSpeed.Items.Add("Max");
            // Convert.ToInt32 rounds to nearest: a MaxWriteSpeed of 7056 over 176.46 gives 39.99,
            // so Speeds is 40 and the loop runs from 41 down to 1.
            Speeds = Convert.ToInt32(McdbControl1.MaxWriteSpeed() / cd);

            for (nCounter = Speeds + 1; nCounter >= 1; nCounter += -1)
            {
                // Each factor is requested as both arguments of DeviceSpeed, and the speed the
                // control then reports is what the label shows.
                McdbControl1.DeviceSpeed(Convert.ToInt32(nCounter * cd), Convert.ToInt32(nCounter * cd));
                nCurWriteSpeed = McdbControl1.WriteSpeed();

                sOption = Convert.ToInt32(nCurWriteSpeed / cd) + "x (" + nCurWriteSpeed + " KB/s)";
                // Only a label that differs from the one just added is kept, so consecutive
                // requests that read back the same speed add one entry.
                if (sCurrentOption != sOption)
                {
                    cbSpeed.Items.Add(sOption);
                    sCurrentOption = sOption;
                }

            }
            // Index 0 is "Max", so the list always opens on it.
            cbSpeed.SelectedIndex = 0;
        }

        private void bAbort_Click(object sender, System.EventArgs e)
        {
            McdbControl1.AbortOperation();
        }

        private void bBurnISO_Click(object sender, System.EventArgs e)
        {
            // The image is written as it is; completion arrives in McdbControl1_OnWriteDone.
            OpenFileDialog oid = new OpenFileDialog();
            oid.Filter = sfd.Filter;
            // BurnISOImage is called only after the dialog returns OK; the log entry is written
            // only when the call returns true.
            if (oid.ShowDialog() == System.Windows.Forms.DialogResult.OK && McdbControl1.BurnISOImage(oid.FileName))
            {
                AppendLog(MTINFO, "Now Burning ISO Image .... " + oid.FileName);
            }
        }
    }

}
