using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;

namespace AutoWakeUp
{
	/// <summary>
	/// Main form. It arms a waitable timer that wakes the PC, and after it fires it optionally
	/// dials a RAS entry, starts the listed programs and downloads one file. The timer and RAS
	/// callbacks run on thread-pool threads and update the controls directly; the WebClient events
	/// run on the UI thread.
	/// </summary>
	public class AutoWakeUp : System.Windows.Forms.Form
	{
		// Thread Execution State (To Prevent Sleep Mode before Timer Fired)
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
		static extern uint SetThreadExecutionState(uint esFlags);
		const uint ES_CONTINUOUS = 0x80000000;
		const uint ES_SYSTEM_REQUIRED =	1;

		// API Class Structure
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]	
		private class RASDIALPARAMS
		{
			/// <summary>
			/// RAS uses dwSize to check the structure version, so it must match the marshaled size
			/// for the chosen character set.
			/// </summary>
			public int dwSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(RASDIALPARAMS));
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=RAS_MaxEntryName + 1)]
			public string szEntryName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=RAS_MaxPhoneNumber + 1)]
			public string szPhoneNumber = "";
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=RAS_MaxCallbackNumber + 1)]
			public string szCallbackNumber = "";
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=UNLEN + 1)]
			public string szUserName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=PWLEN + 1)]
			public string szPassword;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=DNLEN + 1)]
			public string szDomain = "";
			public int dwSubEntry;
			public System.IntPtr dwCallbackId = System.IntPtr.Zero;
		}
		// RasEntryName
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct RASENTRYNAME
		{
			public int dwSize;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=RAS_MaxEntryName+1)]
			public string szEntryName;
		}
		// Const
		const int RAS_MaxEntryName = 256;
		const int RAS_MaxPhoneNumber = 128;
		const int RAS_MaxCallbackNumber = 128;
		const int UNLEN = 256;
		const int PWLEN = 256;
		const int DNLEN = 15;

		//Api declarations
		[DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
		static extern RasReturn RasEnumEntries(
			string reserved, //Reserved, must be NULL 
			string lpszPhonebook,//pointer to full path and filename of phonebook file 
			[In, Out]RASENTRYNAME[] lprasentryname, //buffer to receive entries
			ref int lpcb,//size in bytes of buffer
			out int lpcEntries//number of entries written to buffer
		);	

		[DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
		static extern RasReturn RasGetEntryDialParams(
			string lpszPhonebook,//pointer to full path and filename of phonebook file
			[In, Out]RASDIALPARAMS lprasdialparams,//value for this depends on operation
			out bool lpfPassword//Set to a non-NULL value except in one scenario
		);
	
		[DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
		static extern int RasDial(
			IntPtr lpRasDialExtensions,// pointer to the extensions
			string lpszPhonebook,// pointer to the full path and filename of the phonebook file
			RASDIALPARAMS lpRasDialParams,// pointer to connection parameters
			int dwNotifierType,// 0, a window handle, or a pointer to a callback function
			Delegate lpvNotifier,// window handle or callback function, or NULL
			ref IntPtr lphRasConn// handle to the RAS connection
		);

		[DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
		static extern int RasHangUp(IntPtr hrasconn);
		
		[DllImport("rasapi32.dll", CharSet=CharSet.Auto)]
		static extern int RasGetErrorString(
			uint uErrorValue,//error number
			[In, Out]StringBuilder lpszErrorString,// pointer to buffer that receives the text for uErrorValue
			int cBufSize// size of buffer to receive string
		);
		
		[DllImport("rasapi32.dll", CharSet=CharSet.Auto)]
		static extern int RasConnectionNotification(
			IntPtr hrasconn,//connection
			IntPtr hEvent,//event to signal on state change
			int dwFlags//options
		);
		/* constants for RasConnectionNotification */
		const int RASCN_Disconnection    = 0x00000002;
		//
		//callback function prototype for RasDial
		//
		private delegate void RasDialFunc1(
			IntPtr hrasconn, // handle to the RAS connection
			uint unMsg, // RAS message
			RASCONNSTATE rascs, // RAS connection state
			RasReturn dwError, // error that may have occurred
			RasReturn dwExtendedError// extended error information for certain errors
		);
		//
		//CallBack Delegates For Wait Timer
		//
		private delegate void WaitOrTimerCallback(IntPtr lpParameter, bool TimerOrWaitFired);
		
		//Waitable Timers Functions
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		static extern IntPtr CreateWaitableTimer
		(
			IntPtr lpTimerAttributes, //SECURITY_ATTRIBUTES
			bool bManualReset, //manual- or auto-reset timer
			string lpTimerName //name of the timer
		);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		static extern bool SetWaitableTimer
		(
			IntPtr hTimer, //A Timer Handle
			ref long pDueTime, //Time before timer expires (when to start)
			int lPeriod, //Zero For No Periodic Timer
			Delegate pfnCompletionRoutine, //CallBack Function
			IntPtr lpArgToCompletionRoutine, //CallBack Parameter
			bool fResume //resume state != sleep state
		);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		static extern bool CancelWaitableTimer(IntPtr hTimer);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		static extern bool RegisterWaitForSingleObject
		(
			out IntPtr phNewWaitObject, //Returned Wait Handle
			IntPtr hObject, //Handle To The Object To Wait
			Delegate Callback, // Function To Execute
			IntPtr Context, //Parameter For The Callback Function
			uint dwMilliseconds, //When To Wait (-1 For Infinite)
			uint dwFlags // Wait Flag(WT_EXECUTEONLYONCE 0x00000008)
		);

		const uint INFINITE = 0xFFFFFFFF;  // Wait Without Time-out
		const int WT_EXECUTEONLYONCE	= 	0x00000008;

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		static extern bool UnregisterWait(IntPtr WaitHandle);//Stop Waiting

		//Event Api
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		static extern IntPtr CreateEvent(
			IntPtr lpEventAttributes,//pointer to security attributes
			bool bManualReset,//flag for manual-reset event
			bool bInitialState,//flag for initial state
			string lpName//pointer to event-object name
		);

		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		static extern bool SetEvent(IntPtr hEvent);

		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		static extern int WaitForSingleObject(
			IntPtr hHandle,//handle to event object
			uint dwMilliseconds//How long to wait
			//:if dwMilliseconds is INFINITE, the function will return only when the object is signaled.
		);

		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		static extern int SleepEx(
			int dwMilliseconds,//sleep time
			bool bAlertable//run as a result of an I/O completion, a user-mode APC, or POSIX
			//:If true, the thread is put into the waiting state only if an APC is queued or a "waiter" ends
			//:A “waiter” is a synchronization object that can be passed to the WaitForMultipleObjectsEx function. 
		);

		//Recourses Used
		IntPtr h_ras;//RAS Connection Handle
		RasReturn dial_ex_error;//Dial extended Error
		RasReturn dial_res;//Dialing Result
		IntPtr wt_handle;//Wait Timer Api Handle
		IntPtr rwt_handle;//RegisterWaitForSingleObject Api Handle
		bool is_raise_event;//To Filter SelectedIndexChanged Event
		string conn_user;//Stroe Username
		string conn_pass;//Store Password
		AutoResetEvent dial_end_arevent;//AutoResetEvent Object, To Block Dialing Proccess
		bool butt_exit_clicked;//to check if exit is clicked or not
		WaitOrTimerCallback cb_wot;//To Set CallBack Function at Run-Time		
		WebClient download_client;
		#region Windows Form Designer generated code
		private System.Windows.Forms.DateTimePicker DTPICKER;
		private System.Windows.Forms.CheckBox CHKBOX_SETTIMER;
		private System.Windows.Forms.ListBox LBOX_APPS;
		private System.Windows.Forms.TextBox TBOX_APPS;
		private System.Windows.Forms.Button BUTT_ADD;
		private System.Windows.Forms.Button BUTT_DEL;
		private System.Windows.Forms.ComboBox CBOX_CONNS;
		private System.Windows.Forms.TextBox TBOX_USER;
		private System.Windows.Forms.TextBox TBOX_PASS;
		private System.Windows.Forms.Button BUTT_EXIT;
		private System.Windows.Forms.TextBox TBOX_STATUS;
		private System.Windows.Forms.GroupBox GBOX_DIAL;
		private System.Windows.Forms.GroupBox GBOX_APPS;
		private System.Windows.Forms.GroupBox GBOX_WAKEUP;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox TBOX_DOWNLOAD;
		private System.Windows.Forms.GroupBox GBOX_DOWNLOAD;
		private System.Windows.Forms.GroupBox GBOX_ALL;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox TBOX_SAVEIN;
		private System.Windows.Forms.GroupBox GBOX_WAIT;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.CheckBox CHKBOX_HIBERNATE;
		private System.Windows.Forms.NumericUpDown NUPDOWN_UPINVALID;
		private System.Windows.Forms.NumericUpDown NUPDOWN_PLBUSY;
		private System.Windows.Forms.GroupBox GBOX_AFTERDOWNLOAD;
		private System.Windows.Forms.CheckBox CHKBOX_DISCONNECT;
		private System.Windows.Forms.CheckBox CHKBOX_DIAL;
		private System.Windows.Forms.NumericUpDown NUPDOWN_NRESPONSE;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox txtAboutEmail;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.LinkLabel lnkCredits1;
		private System.Windows.Forms.ToolTip ttCreditsInfo;
		private System.ComponentModel.IContainer components;
		
		//Protected Dispose methode
		protected override void Dispose(bool disposing)
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		//Windows Form Designer Generated Code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Label label1;
			System.Windows.Forms.Label label3;
			System.Windows.Forms.Label label4;
			System.Windows.Forms.Label label5;
			System.Windows.Forms.Label label2;
			System.Windows.Forms.GroupBox GBOX_STATUS;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoWakeUp));
			this.TBOX_STATUS = new System.Windows.Forms.TextBox();
			this.GBOX_DIAL = new System.Windows.Forms.GroupBox();
			this.CBOX_CONNS = new System.Windows.Forms.ComboBox();
			this.TBOX_PASS = new System.Windows.Forms.TextBox();
			this.TBOX_USER = new System.Windows.Forms.TextBox();
			this.GBOX_APPS = new System.Windows.Forms.GroupBox();
			this.BUTT_ADD = new System.Windows.Forms.Button();
			this.BUTT_DEL = new System.Windows.Forms.Button();
			this.TBOX_APPS = new System.Windows.Forms.TextBox();
			this.LBOX_APPS = new System.Windows.Forms.ListBox();
			this.GBOX_AFTERDOWNLOAD = new System.Windows.Forms.GroupBox();
			this.CHKBOX_DISCONNECT = new System.Windows.Forms.CheckBox();
			this.CHKBOX_HIBERNATE = new System.Windows.Forms.CheckBox();
			this.DTPICKER = new System.Windows.Forms.DateTimePicker();
			this.CHKBOX_SETTIMER = new System.Windows.Forms.CheckBox();
			this.BUTT_EXIT = new System.Windows.Forms.Button();
			this.GBOX_WAKEUP = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.TBOX_DOWNLOAD = new System.Windows.Forms.TextBox();
			this.GBOX_DOWNLOAD = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this.TBOX_SAVEIN = new System.Windows.Forms.TextBox();
			this.GBOX_ALL = new System.Windows.Forms.GroupBox();
			this.NUPDOWN_NRESPONSE = new System.Windows.Forms.NumericUpDown();
			this.CHKBOX_DIAL = new System.Windows.Forms.CheckBox();
			this.label10 = new System.Windows.Forms.Label();
			this.GBOX_WAIT = new System.Windows.Forms.GroupBox();
			this.NUPDOWN_UPINVALID = new System.Windows.Forms.NumericUpDown();
			this.NUPDOWN_PLBUSY = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.txtAboutEmail = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lnkCredits1 = new System.Windows.Forms.LinkLabel();
			this.ttCreditsInfo = new System.Windows.Forms.ToolTip(this.components);
			label1 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			label5 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			GBOX_STATUS = new System.Windows.Forms.GroupBox();
			GBOX_STATUS.SuspendLayout();
			this.GBOX_DIAL.SuspendLayout();
			this.GBOX_APPS.SuspendLayout();
			this.GBOX_AFTERDOWNLOAD.SuspendLayout();
			this.GBOX_WAKEUP.SuspendLayout();
			this.GBOX_DOWNLOAD.SuspendLayout();
			this.GBOX_ALL.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.NUPDOWN_NRESPONSE)).BeginInit();
			this.GBOX_WAIT.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.NUPDOWN_UPINVALID)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.NUPDOWN_PLBUSY)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";
			resources.ApplyResources(label5, "label5");
			label5.Name = "label5";
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			GBOX_STATUS.Controls.Add(this.TBOX_STATUS);
			GBOX_STATUS.Controls.Add(label2);
			resources.ApplyResources(GBOX_STATUS, "GBOX_STATUS");
			GBOX_STATUS.Name = "GBOX_STATUS";
			GBOX_STATUS.TabStop = false;
			this.TBOX_STATUS.BackColor = System.Drawing.SystemColors.Info;
			resources.ApplyResources(this.TBOX_STATUS, "TBOX_STATUS");
			this.TBOX_STATUS.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.TBOX_STATUS.Name = "TBOX_STATUS";
			this.TBOX_STATUS.ReadOnly = true;
			this.GBOX_DIAL.Controls.Add(label5);
			this.GBOX_DIAL.Controls.Add(this.CBOX_CONNS);
			this.GBOX_DIAL.Controls.Add(this.TBOX_PASS);
			this.GBOX_DIAL.Controls.Add(label4);
			this.GBOX_DIAL.Controls.Add(this.TBOX_USER);
			this.GBOX_DIAL.Controls.Add(label3);
			resources.ApplyResources(this.GBOX_DIAL, "GBOX_DIAL");
			this.GBOX_DIAL.Name = "GBOX_DIAL";
			this.GBOX_DIAL.TabStop = false;
			this.CBOX_CONNS.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CBOX_CONNS.FormattingEnabled = true;
			resources.ApplyResources(this.CBOX_CONNS, "CBOX_CONNS");
			this.CBOX_CONNS.Name = "CBOX_CONNS";
			this.CBOX_CONNS.SelectedIndexChanged += new System.EventHandler(this.CBOX_CONNS_SelectedIndexChanged);
			resources.ApplyResources(this.TBOX_PASS, "TBOX_PASS");
			this.TBOX_PASS.Name = "TBOX_PASS";
			this.TBOX_PASS.UseSystemPasswordChar = true;
			resources.ApplyResources(this.TBOX_USER, "TBOX_USER");
			this.TBOX_USER.Name = "TBOX_USER";
			this.GBOX_APPS.Controls.Add(this.BUTT_ADD);
			this.GBOX_APPS.Controls.Add(this.BUTT_DEL);
			this.GBOX_APPS.Controls.Add(this.TBOX_APPS);
			this.GBOX_APPS.Controls.Add(this.LBOX_APPS);
			resources.ApplyResources(this.GBOX_APPS, "GBOX_APPS");
			this.GBOX_APPS.Name = "GBOX_APPS";
			this.GBOX_APPS.TabStop = false;
			resources.ApplyResources(this.BUTT_ADD, "BUTT_ADD");
			this.BUTT_ADD.Name = "BUTT_ADD";
			this.BUTT_ADD.UseVisualStyleBackColor = true;
			this.BUTT_ADD.Click += new System.EventHandler(this.BUTT_ADD_Click);
			resources.ApplyResources(this.BUTT_DEL, "BUTT_DEL");
			this.BUTT_DEL.Name = "BUTT_DEL";
			this.BUTT_DEL.UseVisualStyleBackColor = true;
			this.BUTT_DEL.Click += new System.EventHandler(this.BUTT_DEL_Click);
			resources.ApplyResources(this.TBOX_APPS, "TBOX_APPS");
			this.TBOX_APPS.Name = "TBOX_APPS";
			this.TBOX_APPS.TextChanged += new System.EventHandler(this.TBOX_APPS_TextChanged);
			this.LBOX_APPS.FormattingEnabled = true;
			resources.ApplyResources(this.LBOX_APPS, "LBOX_APPS");
			this.LBOX_APPS.Name = "LBOX_APPS";
			this.LBOX_APPS.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.LBOX_APPS.SelectedIndexChanged += new System.EventHandler(this.LBOX_APPS_SelectedIndexChanged);
			this.GBOX_AFTERDOWNLOAD.Controls.Add(this.CHKBOX_DISCONNECT);
			this.GBOX_AFTERDOWNLOAD.Controls.Add(this.CHKBOX_HIBERNATE);
			resources.ApplyResources(this.GBOX_AFTERDOWNLOAD, "GBOX_AFTERDOWNLOAD");
			this.GBOX_AFTERDOWNLOAD.Name = "GBOX_AFTERDOWNLOAD";
			this.GBOX_AFTERDOWNLOAD.TabStop = false;
			resources.ApplyResources(this.CHKBOX_DISCONNECT, "CHKBOX_DISCONNECT");
			this.CHKBOX_DISCONNECT.Name = "CHKBOX_DISCONNECT";
			this.CHKBOX_DISCONNECT.UseVisualStyleBackColor = true;
			resources.ApplyResources(this.CHKBOX_HIBERNATE, "CHKBOX_HIBERNATE");
			this.CHKBOX_HIBERNATE.Name = "CHKBOX_HIBERNATE";
			this.CHKBOX_HIBERNATE.UseVisualStyleBackColor = true;
			this.DTPICKER.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			resources.ApplyResources(this.DTPICKER, "DTPICKER");
			this.DTPICKER.Name = "DTPICKER";
			this.DTPICKER.Value = new System.DateTime(2008, 8, 4, 1, 15, 0, 0);
			resources.ApplyResources(this.CHKBOX_SETTIMER, "CHKBOX_SETTIMER");
			this.CHKBOX_SETTIMER.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))));
			this.CHKBOX_SETTIMER.ForeColor = System.Drawing.Color.Green;
			this.CHKBOX_SETTIMER.Name = "CHKBOX_SETTIMER";
			this.CHKBOX_SETTIMER.UseVisualStyleBackColor = false;
			this.CHKBOX_SETTIMER.CheckedChanged += new System.EventHandler(this.CHKBOX_SETTIMER_CheckedChanged);
			resources.ApplyResources(this.BUTT_EXIT, "BUTT_EXIT");
			this.BUTT_EXIT.ForeColor = System.Drawing.Color.Red;
			this.BUTT_EXIT.Name = "BUTT_EXIT";
			this.BUTT_EXIT.UseVisualStyleBackColor = false;
			this.BUTT_EXIT.Click += new System.EventHandler(this.BUTT_EXIT_Click);
			this.GBOX_WAKEUP.Controls.Add(this.DTPICKER);
			this.GBOX_WAKEUP.Controls.Add(label1);
			resources.ApplyResources(this.GBOX_WAKEUP, "GBOX_WAKEUP");
			this.GBOX_WAKEUP.Name = "GBOX_WAKEUP";
			this.GBOX_WAKEUP.TabStop = false;
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			resources.ApplyResources(this.TBOX_DOWNLOAD, "TBOX_DOWNLOAD");
			this.TBOX_DOWNLOAD.Name = "TBOX_DOWNLOAD";
			this.GBOX_DOWNLOAD.Controls.Add(this.label7);
			this.GBOX_DOWNLOAD.Controls.Add(this.TBOX_SAVEIN);
			this.GBOX_DOWNLOAD.Controls.Add(this.TBOX_DOWNLOAD);
			this.GBOX_DOWNLOAD.Controls.Add(this.label6);
			resources.ApplyResources(this.GBOX_DOWNLOAD, "GBOX_DOWNLOAD");
			this.GBOX_DOWNLOAD.Name = "GBOX_DOWNLOAD";
			this.GBOX_DOWNLOAD.TabStop = false;
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			resources.ApplyResources(this.TBOX_SAVEIN, "TBOX_SAVEIN");
			this.TBOX_SAVEIN.Name = "TBOX_SAVEIN";
			this.GBOX_ALL.Controls.Add(this.NUPDOWN_NRESPONSE);
			this.GBOX_ALL.Controls.Add(this.CHKBOX_DIAL);
			this.GBOX_ALL.Controls.Add(this.label10);
			this.GBOX_ALL.Controls.Add(this.GBOX_WAIT);
			this.GBOX_ALL.Controls.Add(this.GBOX_WAKEUP);
			this.GBOX_ALL.Controls.Add(this.GBOX_DOWNLOAD);
			this.GBOX_ALL.Controls.Add(this.GBOX_DIAL);
			this.GBOX_ALL.Controls.Add(this.GBOX_APPS);
			this.GBOX_ALL.Controls.Add(this.GBOX_AFTERDOWNLOAD);
			resources.ApplyResources(this.GBOX_ALL, "GBOX_ALL");
			this.GBOX_ALL.Name = "GBOX_ALL";
			this.GBOX_ALL.TabStop = false;
			resources.ApplyResources(this.NUPDOWN_NRESPONSE, "NUPDOWN_NRESPONSE");
			this.NUPDOWN_NRESPONSE.Name = "NUPDOWN_NRESPONSE";
			this.NUPDOWN_NRESPONSE.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
			resources.ApplyResources(this.CHKBOX_DIAL, "CHKBOX_DIAL");
			this.CHKBOX_DIAL.Name = "CHKBOX_DIAL";
			this.CHKBOX_DIAL.UseVisualStyleBackColor = true;
			this.CHKBOX_DIAL.CheckedChanged += new System.EventHandler(this.CHKBOX_DIAL_CheckedChanged);
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			this.GBOX_WAIT.Controls.Add(this.NUPDOWN_UPINVALID);
			this.GBOX_WAIT.Controls.Add(this.NUPDOWN_PLBUSY);
			this.GBOX_WAIT.Controls.Add(this.label9);
			this.GBOX_WAIT.Controls.Add(this.label8);
			resources.ApplyResources(this.GBOX_WAIT, "GBOX_WAIT");
			this.GBOX_WAIT.Name = "GBOX_WAIT";
			this.GBOX_WAIT.TabStop = false;
			resources.ApplyResources(this.NUPDOWN_UPINVALID, "NUPDOWN_UPINVALID");
			this.NUPDOWN_UPINVALID.Maximum = new decimal(new int[] {
            86400,
            0,
            0,
            0});
			this.NUPDOWN_UPINVALID.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
			this.NUPDOWN_UPINVALID.Name = "NUPDOWN_UPINVALID";
			this.NUPDOWN_UPINVALID.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			resources.ApplyResources(this.NUPDOWN_PLBUSY, "NUPDOWN_PLBUSY");
			this.NUPDOWN_PLBUSY.Maximum = new decimal(new int[] {
            86400,
            0,
            0,
            0});
			this.NUPDOWN_PLBUSY.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
			this.NUPDOWN_PLBUSY.Name = "NUPDOWN_PLBUSY";
			this.NUPDOWN_PLBUSY.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			resources.ApplyResources(this.label11, "label11");
			this.label11.ForeColor = System.Drawing.SystemColors.MenuHighlight;
			this.label11.Name = "label11";
			this.txtAboutEmail.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.txtAboutEmail, "txtAboutEmail");
			this.txtAboutEmail.Name = "txtAboutEmail";
			this.txtAboutEmail.ReadOnly = true;
			this.groupBox1.Controls.Add(this.lnkCredits1);
			this.groupBox1.Controls.Add(this.txtAboutEmail);
			this.groupBox1.Controls.Add(this.label11);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			resources.ApplyResources(this.lnkCredits1, "lnkCredits1");
			this.lnkCredits1.ActiveLinkColor = System.Drawing.SystemColors.Highlight;
			this.lnkCredits1.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lnkCredits1.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
			this.lnkCredits1.LinkColor = System.Drawing.SystemColors.Highlight;
			this.lnkCredits1.Name = "lnkCredits1";
			this.lnkCredits1.TabStop = true;
			this.ttCreditsInfo.SetToolTip(this.lnkCredits1, resources.GetString("lnkCredits1.ToolTip"));
			this.lnkCredits1.VisitedLinkColor = System.Drawing.SystemColors.Highlight;
			this.lnkCredits1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkCredits1_LinkClicked);
			this.ttCreditsInfo.AutoPopDelay = 30000;
			this.ttCreditsInfo.InitialDelay = 1;
			this.ttCreditsInfo.ReshowDelay = 1;
			this.ttCreditsInfo.UseAnimation = false;
			this.ttCreditsInfo.UseFading = false;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ControlBox = false;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.BUTT_EXIT);
			this.Controls.Add(this.CHKBOX_SETTIMER);
			this.Controls.Add(GBOX_STATUS);
			this.Controls.Add(this.GBOX_ALL);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "AutoWakeUp";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AutoWakeUp_FormClosing);
			GBOX_STATUS.ResumeLayout(false);
			GBOX_STATUS.PerformLayout();
			this.GBOX_DIAL.ResumeLayout(false);
			this.GBOX_DIAL.PerformLayout();
			this.GBOX_APPS.ResumeLayout(false);
			this.GBOX_APPS.PerformLayout();
			this.GBOX_AFTERDOWNLOAD.ResumeLayout(false);
			this.GBOX_AFTERDOWNLOAD.PerformLayout();
			this.GBOX_WAKEUP.ResumeLayout(false);
			this.GBOX_WAKEUP.PerformLayout();
			this.GBOX_DOWNLOAD.ResumeLayout(false);
			this.GBOX_DOWNLOAD.PerformLayout();
			this.GBOX_ALL.ResumeLayout(false);
			this.GBOX_ALL.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.NUPDOWN_NRESPONSE)).EndInit();
			this.GBOX_WAIT.ResumeLayout(false);
			this.GBOX_WAIT.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.NUPDOWN_UPINVALID)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.NUPDOWN_PLBUSY)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}		
		#endregion
		
		[STAThread]
		static void Main()
		{
			Application.Run(new AutoWakeUp());
		}

		//Constructor
		public AutoWakeUp()
		{
			InitializeComponent();
			// The timer and RAS callbacks write to controls from threads other than the UI thread.
			// Turning this check off stops those writes from throwing InvalidOperationException.
			Control.CheckForIllegalCrossThreadCalls = false;
			
			//Initialize nauturals
			this.h_ras = IntPtr.Zero;
			this.dial_ex_error = RasReturn.SUCCESS;
			this.is_raise_event = true;
			this.dial_end_arevent = new AutoResetEvent(false);
			this.butt_exit_clicked = false;
			// The delegate is kept in a field because native code holds a pointer to it. A
			// delegate that is only a local could be garbage-collected while the wait is still
			// registered.
			cb_wot = new WaitOrTimerCallback(this.rwt_afterWakeUp);
			download_client = new WebClient();
			download_client.DownloadProgressChanged +=new DownloadProgressChangedEventHandler(this.download_client_DownloadProgressChanged);
			download_client.DownloadFileCompleted+=new AsyncCompletedEventHandler(this.download_client_DownloadFileCompleted);
			
           //Buffer
			RASENTRYNAME[] buff = new RASENTRYNAME[1];
			buff[0].dwSize = Marshal.SizeOf(typeof(RASENTRYNAME));			
			int size = Marshal.SizeOf(typeof(RASENTRYNAME));
			int entries_num;
			
            //Call and check the size first then take the actual size and call the api
			RasReturn enum_res = RasEnumEntries(null, null, buff, ref size, out entries_num);
			// The first call uses a one-entry buffer. When it is too small, size comes back as the
			// bytes needed and entries_num as the count, e.g. 3 entries gives an array of 3. With
			// one or zero entries the first call is enough.
			if ( enum_res == RasReturn.ERROR_BUFFER_TOO_SMALL )
			{
				buff = new RASENTRYNAME[entries_num];
				// RAS reads the version from dwSize of the first element, so it must be set on
				// every new buffer.
				buff[0].dwSize = Marshal.SizeOf(typeof(RASENTRYNAME));
				RasEnumEntries(null, null, buff, ref size, out entries_num);
			}
			
            //Shown it to user
			if ( entries_num > 0 )
			{
				foreach ( RASENTRYNAME entry in buff )
				{
					this.CBOX_CONNS.Items.Add(entry.szEntryName);
				}
				// Setting the index raises SelectedIndexChanged, which fills the user name box
				// with the stored name for that entry.
				this.CBOX_CONNS.SelectedIndex = 0;
			}
			this.DTPICKER.Value = System.DateTime.Now;
			this.TBOX_SAVEIN.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			this.NUPDOWN_PLBUSY.Value = this.NUPDOWN_UPINVALID.Value = new decimal(5);
			this.CHKBOX_DIAL.Checked = true;
		}

		/// <summary>
		/// Stops the registered wait first and then the timer. rwt_handle and wt_handle must be set
		/// before this runs.
		/// </summary>
		private void cancelTimer()
		// Unregist wait for single object  and waitable timer
		{
			UnregisterWait(rwt_handle);
			CancelWaitableTimer(wt_handle);
			CloseHandle(wt_handle);
		}

		//CallBack Function For RAS Dial
		private void rasDialCallBack(IntPtr hrasconn, uint unMsg, RASCONNSTATE rascs
		                             , RasReturn dwError, RasReturn dwExtendedError)
		{
			dial_res = dwError;
			dial_ex_error = dwExtendedError;
			// The event is set only on a final outcome, either connected or an error. Intermediate
			// states only record the error codes.
			if ( rascs == RASCONNSTATE.RASCS_Connected || dwError != RasReturn.SUCCESS ) dial_end_arevent.Set();
		}

		//CallBack Function For Waitable Timer
		private void rwt_afterWakeUp(IntPtr lpParameter, Boolean TimerOrWaitFired)
		{
			// A disabled timer checkbox is how FormClosing tells that the timer has already fired.
			this.CHKBOX_SETTIMER.Enabled = false;
			// This keeps the system from sleeping again while dialing, running programs and
			// downloading. The flag stays set until the call with ES_CONTINUOUS alone in
			// rwt_checkDisconnection. The flag belongs to the thread that sets it, so both calls
			// run on the UI thread.
			this.BeginInvoke((MethodInvoker)delegate
			{
				SetThreadExecutionState( ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
			});
			this.TBOX_STATUS.Text = "Starting after wake up...";
			this.cancelTimer();
			if ( this.CHKBOX_DIAL.Checked )
			{
				StringBuilder rasErr = new StringBuilder(512);
				RASDIALPARAMS rdp = new RASDIALPARAMS();
				// Text is "" when the phonebook has no entries, and dialing it fails.
				rdp.szEntryName = CBOX_CONNS.Text;
				rdp.szPassword = this.conn_pass;
				rdp.szUserName = this.conn_user;
				RasDialFunc1 cbrun = new RasDialFunc1(rasDialCallBack);
				int retry_count = (int)this.NUPDOWN_NRESPONSE.Value;
				do
				{
					// Exit during a retry pause ends the run before another dial.
					if ( butt_exit_clicked ) return;
					this.TBOX_STATUS.Text = "Dialing...";
					//Reset Event
					dial_res = RasReturn.SUCCESS;
					h_ras = IntPtr.Zero;
					//Dial
					int dial_ret = RasDial(IntPtr.Zero, null, rdp, 1, cbrun, ref h_ras);
					// An error that RasDial returns itself comes with no callback. Otherwise this
					// blocks until rasDialCallBack signals a connection or an error.
					// FormClosing also sets the event, so closing the form releases this wait.
					if ( dial_ret != 0 ) dial_res = (RasReturn)dial_ret;
					else dial_end_arevent.WaitOne();
					// When the wait ended because of Exit, the run stops without retrying,
					// hanging up or starting the programs here.
					if ( butt_exit_clicked ) return;
					//if dialing failed then hang up
					if ( dial_res != RasReturn.SUCCESS )
					{
						RasHangUp(h_ras);
						h_ras = IntPtr.Zero;
					}
					if ( dial_res == RasReturn.SUCCESS )
					{
						break;
					}
					else
					{
						if ( dial_res == RasReturn.ERROR_LINE_BUSY )
						{
							this.TBOX_STATUS.Text = "Phone line is busy; dialing " + this.NUPDOWN_PLBUSY.Value + " seconds later."; 
						    // The spin boxes hold 3 to 86400 seconds, so the delay is 3000 to
						    // 86,400,000 ms, which fits in an int. Busy and authentication
						    // failures are retried with no limit.
						    Thread.Sleep((int)this.NUPDOWN_PLBUSY.Value * 1000);
						}
						else if ( dial_res == RasReturn.ERROR_AUTHENTICATION_FAILURE )
					 	{
					 		this.TBOX_STATUS.Text = "Invalid username/password; dialing " + this.NUPDOWN_UPINVALID.Value + " seconds later."; 
					 		Thread.Sleep((int)this.NUPDOWN_UPINVALID.Value * 1000);
					 	} 
						else if ( ( dial_res == RasReturn.ERROR_NO_ANSWER || dial_res == RasReturn.ERROR_PPP_TIMEOUT ||
						           dial_res == RasReturn.ERROR_PPP_NO_RESPONSE ) && retry_count > 0 )
						{
							// The postfix decrement shows the count before it drops. With the
							// default of 4 the messages read 4, 3, 2, 1, and the fifth no-answer
							// failure falls through to the final error branch.
							this.TBOX_STATUS.Text = "No response from remote computer, remaining number of retries : " + retry_count--;
							Thread.Sleep(5000);
						}
						else
						{
							string res = "";
							//Get Dialing Error
							RasGetErrorString((uint)dial_res, rasErr, 512);
							res += rasErr;
							//Extended Error
							if ( dial_ex_error != RasReturn.SUCCESS )
							{
								RasGetErrorString((uint)dial_ex_error, rasErr, 512);
							    res += "; " + rasErr;
							}
							//Set Status
							this.TBOX_STATUS.Text = "Operations canceled, dialing error :" + "\n" + res;
							// Returning here leaves the programs unstarted, the form open and the
							// execution state still set.
							return;
						}
					}
				} while ( true );
			}
			this.TBOX_STATUS.Text = "Running Apps...";
			//Run Apps
			foreach ( string strPE in this.LBOX_APPS.Items )
			{
				try
				{
					Process.Start(strPE);
				}
				catch ( Exception ex )
				{
					MessageBox.Show("Error while running this app: " + strPE + "\nError : " + ex.Message
					                , "Running Apps Error",MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			//Start download
			if ( this.TBOX_DOWNLOAD.Text != "" )
			{
				this.TBOX_STATUS.Text = "Start downloading file...";
				try
				{
					rwt_handle = IntPtr.Zero;
					cb_wot = new WaitOrTimerCallback(this.rwt_checkDisconnection);
					// wt_handle is reused for an auto-reset event that RAS signals when the
					// connection drops. cb_wot is replaced first so the new wait calls
					// rwt_checkDisconnection.
					wt_handle = CreateEvent(IntPtr.Zero,false,false,null);
					//Register Event
					RegisterWaitForSingleObject(out rwt_handle, wt_handle, cb_wot, IntPtr.Zero, INFINITE, WT_EXECUTEONLYONCE);
					RasConnectionNotification(h_ras, wt_handle, RASCN_Disconnection);
					//Extract File Name
					HttpWebRequest httpWR = (HttpWebRequest)WebRequest.Create(TBOX_DOWNLOAD.Text);
					string file = httpWR.Address.LocalPath;
					// This keeps the last path segment, e.g. "/files/a.zip" gives "a.zip". A URL
					// ending in "/" gives an empty name.
					file = file.Split('/')[file.Split('/').Length - 1];
					// WebClient raises its events through the synchronization context of the thread
					// that starts the download. Starting it on the UI thread keeps the progress events
					// from writing to the status box from several thread-pool threads at once, which
					// Mono's controls do not survive.
					this.Invoke((MethodInvoker)delegate
					{
						download_client.DownloadFileAsync(new Uri(TBOX_DOWNLOAD.Text), TBOX_SAVEIN.Text + @"\" + file);
					});
				}
				catch ( Exception ex )
				{
					this.TBOX_STATUS.Text = "Error downloading file : " + ex.Message;
					RasHangUp(h_ras);
				}
			}
			else this.Close();
		}

		private void download_client_DownloadProgressChanged(
			object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			// The division is integer KB, e.g. 1,536,000 bytes shows 1500KB. When the server gives
			// no length, TotalBytesToReceive is -1 and shows as 0KB.
			this.TBOX_STATUS.Text = "Downloading file : " + e.BytesReceived/1024 + "KB/" + e.TotalBytesToReceive/1024 + 
				"KB - " + e.ProgressPercentage + "%";
		}

		private void download_client_DownloadFileCompleted(
			object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			if ( !e.Cancelled && e.Error == null ) this.TBOX_STATUS.Text += " - Download completed on " + System.DateTime.Now.ToString();
			else if ( !this.butt_exit_clicked )
				this.TBOX_STATUS.Text += " - Download aborted on " + System.DateTime.Now.ToString() + ", Error : "
					+ e.Error.Message;
			// After Exit, FormClosing decides whether to hang up, so nothing is done here.
			if ( !this.butt_exit_clicked && this.CHKBOX_DISCONNECT.Checked ) RasHangUp(h_ras);
		}

		//Callback for rwt to check disconnection during downloading
		private void rwt_checkDisconnection(IntPtr lpParameter, Boolean TimerOrWaitFired)
		{
			UnregisterWait(rwt_handle);
			//Cancel Download
			// This runs on the UI thread, after the progress events queued there, so that they
			// and this message do not write to the status box at once.
			this.BeginInvoke((MethodInvoker)delegate
			{
				if ( download_client.IsBusy )
				{
					this.TBOX_STATUS.Text += " - Download canceled, Connection disconnected on : " 
					+ System.DateTime.Now.ToString();
					// The completion and progress handlers are detached before cancelling. That stops
					// the cancelled download from appending an abort message, calling RasHangUp on a
					// connection that is already gone, or writing a late progress over this message.
					download_client.DownloadFileCompleted-=new AsyncCompletedEventHandler(this.download_client_DownloadFileCompleted);
					download_client.DownloadProgressChanged-=new DownloadProgressChangedEventHandler(this.download_client_DownloadProgressChanged);
					download_client.CancelAsync();
				}
			});
			//Check for exit state
			if ( !this.butt_exit_clicked )
			{
				// Clearing ES_SYSTEM_REQUIRED while keeping ES_CONTINUOUS lets the system sleep
				// again before the optional hibernate.
				Thread.Sleep(3000);
				h_ras = IntPtr.Zero;
				this.BeginInvoke((MethodInvoker)delegate
				{
					SetThreadExecutionState(ES_CONTINUOUS);
				});
				//Hibernate
				if ( this.CHKBOX_HIBERNATE.Checked )
					Application.SetSuspendState(PowerState.Hibernate,false,false);
			}
		}

		private void CHKBOX_SETTIMER_CheckedChanged(object sender, System.EventArgs e)
		{
			// is_raise_event stops the programmatic uncheck below from re-entering this handler.
			// Without it, that uncheck would run cancelTimer on a timer that was never created.
			if ( this.is_raise_event )
			{
				if ( this.CHKBOX_SETTIMER.Checked )
				{//Checked
					// Only a future time is accepted, because the timer is set as an absolute time
					// taken from the picker.
					if ( this.DTPICKER.Value > System.DateTime.Now )
					{
						//Store username and password
						this.conn_user = this.TBOX_USER.Text;
						this.conn_pass = this.TBOX_PASS.Text;
						if ( conn_user == null ) conn_user = "";
						if ( conn_pass == null ) conn_pass = "";
						// The credentials live only in the fields from here until the dial. The
						// boxes are cleared while the form waits.
						this.TBOX_PASS.Clear();
						this.TBOX_USER.Clear();
						//Create waitable timer
						this.wt_handle = CreateWaitableTimer(IntPtr.Zero, false, null);
						long fileTime = DTPICKER.Value.ToFileTime();
						// A positive due time is an absolute FILETIME in UTC; ToFileTime converts
						// the local picker value to that. fResume = true is what makes the timer
						// wake the machine from sleep. A null completion routine means the firing
						// is seen only through the registered wait.
						SetWaitableTimer(wt_handle, ref fileTime, 0, null, IntPtr.Zero, true);
						//Register Event
						RegisterWaitForSingleObject(out rwt_handle, wt_handle, cb_wot, IntPtr.Zero, INFINITE, WT_EXECUTEONLYONCE);					    
					    // Disabling the settings stops edits between arming the timer and its
					    // firing, since the callback reads these controls then.
					    this.GBOX_ALL.Enabled = false;
					    this.TBOX_STATUS.Text = "Waiting for wakeup timer to fire.";
				   }
				    else
				    {
				    	MessageBox.Show("Specify a date/time greater than current date/time."
				    	                , "Can't set wake up timer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				    	this.is_raise_event = false;
				    	this.CHKBOX_SETTIMER.Checked = false;
				    	this.is_raise_event = true;
				    }
				}
				else // Unchecked
				{
					this.cancelTimer();
					// The stored credentials go back into the boxes, so arming again keeps them.
					this.TBOX_USER.Text = this.conn_user;
					this.TBOX_PASS.Text = this.conn_pass;
					this.GBOX_ALL.Enabled = true;
					this.TBOX_STATUS.Text = "Idle";
				}
			}
		}

		private void CBOX_CONNS_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.TBOX_USER.Text = "Please Wait...";
			this.TBOX_USER.Update();
			RASDIALPARAMS rasdp = new RASDIALPARAMS();
			rasdp.szEntryName = CBOX_CONNS.SelectedItem.ToString();
			bool has_password;
			RasGetEntryDialParams(null, rasdp, out has_password);
			this.TBOX_USER.Text = rasdp.szUserName;
		}

		private void BUTT_ADD_Click(object sender, System.EventArgs e)
		{
			this.LBOX_APPS.Items.Add(this.TBOX_APPS.Text);
			this.TBOX_APPS.Clear();
		}

		private void BUTT_DEL_Click(object sender, System.EventArgs e)
		{
			// The last selected index is removed again and again, so no removal shifts a row that
			// is still selected (Mono does not shift the remaining selected indices).
			while ( this.LBOX_APPS.SelectedIndices.Count > 0 )
				this.LBOX_APPS.Items.RemoveAt(this.LBOX_APPS.SelectedIndices[this.LBOX_APPS.SelectedIndices.Count - 1]);
		}

		private void TBOX_APPS_TextChanged(object sender, System.EventArgs e)
		{
			// An empty path cannot be added to the program list.
			if ( this.TBOX_APPS.Text == "" ) this.BUTT_ADD.Enabled = false;
			else this.BUTT_ADD.Enabled = true;
		}

		private void LBOX_APPS_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.BUTT_DEL.Enabled = this.LBOX_APPS.SelectedIndices.Count > 0;
		}

		private void BUTT_EXIT_Click(object sender, System.EventArgs e)
		{
			this.butt_exit_clicked = true;
			this.Close();
		}

		private void AutoWakeUp_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// The status text is the only sign that dialing is in progress. It must be read before
			// the next line overwrites it.
			bool isDialProc = this.TBOX_STATUS.Text == "Dialing...";
			this.BUTT_EXIT.Enabled = false;
			this.TBOX_STATUS.Text = "Please wait, closing the program...";
			this.TBOX_STATUS.Update();
			// The timer is cancelled here only while it is armed and has not fired.
			if ( this.CHKBOX_SETTIMER.Checked && this.CHKBOX_SETTIMER.Enabled )
			{
				this.cancelTimer();
			}
			// This branch runs only after the timer fired and only on Exit. Hanging up is asked
			// about only while a download is running, and is forced while dialing.
			if ( !this.CHKBOX_SETTIMER.Enabled && this.butt_exit_clicked )
			{
				DialogResult res = DialogResult.No;
				if ( this.download_client.IsBusy )
				{
				    res = MessageBox.Show("Disconnect connection ?", "Exit",
				                      MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				}
			    if ( res == DialogResult.Yes || isDialProc )
			    {//Disconnect
					RasHangUp(h_ras);
					// The pause gives RAS time to finish tearing down the connection before the
					// process exits.
					Thread.Sleep(4000);
			    }
			     //Otherwise, Cancel Waiting For RasConnectionNotification
			    else if ( download_client.IsBusy )
			    {
			    	UnregisterWait(rwt_handle);
			    	download_client.CancelAsync();
			    }
			}
			//Signal AutoResetEvent
			this.dial_end_arevent.Set();
		}

		private void CHKBOX_DIAL_CheckedChanged(object sender, System.EventArgs e)
		{
			this.GBOX_DIAL.Enabled = this.CHKBOX_DIAL.Checked;
		}

		private void lnkCredits1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("http://www.glyfx.com");
		}
	}

	//RAS return and error codes
	public enum RasReturn
	{
		SUCCESS = 0,
		ERROR_BUFFER_TOO_SMALL = 603,
		ERROR_LINE_BUSY = 676,
		ERROR_NO_ANSWER = 678,
		ERROR_AUTHENTICATION_FAILURE = 691,
		ERROR_PPP_TIMEOUT = 718,
		ERROR_PPP_NO_RESPONSE = 721
	}

	//RAS connection states
	public enum RASCONNSTATE
	{
		RASCS_Connected = 0x2000
	}
}
