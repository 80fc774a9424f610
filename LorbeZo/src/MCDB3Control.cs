/*
 * Wraps a native disc-burning engine, held as an unmanaged burner pointer, in a Windows Forms
 * component. Nearly every method and property forwards to a static MCDBNET3 function with that
 * pointer first. Managed strings are copied into temporary unmanaged ANSI or UTF-16 buffers that
 * are freed as soon as the call returns. A nested hidden control decodes a small range of window
 * messages in its WndProc and calls the Fire methods, which raise the erase, write, verify and
 * smart-reference events to subscribers. Dispose releases the native burner before disposing the
 * component and that message window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MCDBNET3;
using Microsoft.VisualC;
using System.ComponentModel;
using System.Windows.Forms;

namespace LorbeZo
{
	/// <summary>
	/// Members take implicit values from UNKNOWN = 0 up to DDCDRW = 24, so inserting or reordering
	/// a member renumbers every member after it.
	/// </summary>
	public enum MediumTypes
	{
		UNKNOWN,
		CDROM,
		CDR,
		CDRW,
		DVDROM,
		DVDR,
		DVDRAM,
		DVDRW,
		DVDRWRO,
		DVDRWSR,
		DVDPLUSRW,
		DVDPLUSR,
		DVDPLUSRDL,
		DVDPLUSRWDL,
		DVDRDL,
		BDROM,
		BDRSR,
		BDRRR,
		BDRE,
		HDDVDROM,
		HDDVDR,
		HDDVDRAM,
		DDCDROM,
		DDCDR,
		DDCDRW
	}
	/// <summary>
	/// Explicit codes handed to DeviceCan: read capabilities use 1–14, write capabilities 21–32,
	/// and the last two features 41 and 42, with no members in the gaps.
	/// </summary>
	public enum DeviceCanTypes
	{
		UnderrunProtection = 42,
		Test_Write = 41,
		Write_BDRE = 32,
		Write_BDR = 31,
		Write_HDDVDRAM = 30,
		Write_HDDVDR = 29,
		Write_DVDPLUSRDL = 28,
		Write_DVDPLUSRW = 27,
		Write_DVDPLUSR = 26,
		Write_DVDRW = 25,
		Write_DVDR = 24,
		Write_DVDRAM = 23,
		Write_CDRW = 22,
		Write_CDR = 21,
		Read_HDDVDRAM = 14,
		Read_HDDVDR = 13,
		Read_HDDVDROM = 12,
		Read_BDRE = 11,
		Read_BDR = 10,
		Read_BDROM = 9,
		Read_DVDPLUSRDL = 8,
		Read_DVDPLUSRW = 7,
		Read_DVDPLUSR = 6,
		Read_DVDRW = 5,
		Read_DVDR = 4,
		Read_DVDRAM = 3,
		Read_CDRW = 2,
		Read_CDR = 1
	}
	/// <summary>
	/// Values follow declaration order, from Idle = 0 to Gen_Sm_References = 11, and State() casts
	/// the native number straight onto them, so reordering members changes what each native state
	/// means.
	/// </summary>
	public enum ComponentStates
	{
		Idle,
		Writing,
		Erasing,
		BackgroundFormat,
		ClosingTrack,
		Preparing,
		Aborting,
		ImportingSession,
		BurnError_Aborting,
		Verifying,
		ClosingDisc,
		Gen_Sm_References
	}

	public unsafe partial class MCDBControl : Component
	{
		// Methods
		[return: MarshalAs(UnmanagedType.I1)]
		public bool InitializeASPI([MarshalAs(UnmanagedType.I1)] bool NoInternalASPI, string wnASPIDLLPath, int Reserved1, string Reserved2)
		{
			// The native entry takes narrow char pointers, so both strings go through ANSI
			// buffers; they are freed right after the call and are valid only while it runs.
			IntPtr nativeDLLPath = Marshal.StringToHGlobalAnsi(wnASPIDLLPath);
			IntPtr nativeReserved2 = Marshal.StringToHGlobalAnsi(Reserved2);
			// Reserved1 is reinterpreted as unsigned in the default unchecked context, so -1
			// reaches native code as 4294967295.
			bool result = MCDBNET3.MCDBNET3.InitializeASPI(this.mcdb, NoInternalASPI, (sbyte*)nativeDLLPath, (uint)Reserved1, (sbyte*)nativeReserved2);
			Marshal.FreeHGlobal(nativeDLLPath);
			Marshal.FreeHGlobal(nativeReserved2);
			return result;
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool InitializeASPI()
		{
			// Default form: no flag, empty DLL path and reserved string, and a zero reserved
			// number.
			return this.InitializeASPI(false, "", 0, "");
		}

		public void ClearAll()
		{
			MCDBNET3.MCDBNET3.clear_all(this.mcdb);
		}

		public void ClearAllEx(int Reserved1, string Reserved2)
		{
			// Same temporary-buffer pattern as InitializeASPI: allocate, pass, then free once
			// clear_all_ex returns.
			IntPtr nativeReserved2 = Marshal.StringToHGlobalAnsi(Reserved2);
			MCDBNET3.MCDBNET3.clear_all_ex(this.mcdb, (uint)Reserved1, (sbyte*)nativeReserved2);
			Marshal.FreeHGlobal(nativeReserved2);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool EraseDisc([MarshalAs(UnmanagedType.I1)] bool Quick)
		{
			// The two trailing zeros fill extra native arguments that this wrapper does not
			// expose; GenerateSmartReferences and VerifyDisc do the same.
			return MCDBNET3.MCDBNET3.EraseDisc(this.mcdb, Quick, 0, 0);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool GenerateSmartReferences()
		{
			return MCDBNET3.MCDBNET3.GenerateSmartReferences(this.mcdb, 0, 0);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool VerifyDisc([MarshalAs(UnmanagedType.I1)] bool StopOnMismatch, [MarshalAs(UnmanagedType.I1)] bool FireVerifyEventOnAllFiles)
		{
			return MCDBNET3.MCDBNET3.VerifyDisc(this.mcdb, StopOnMismatch, FireVerifyEventOnAllFiles, 0, 0);
		}

		// Properties
		public bool BurnProof
		{
			// No managed copy is kept: both accessors go straight to the native burner, and the I1
			// attributes marshal the bool as one byte, the pattern every bool property in this
			// class follows.
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return MCDBNET3.MCDBNET3.get_BurnProof(this.mcdb);
			}
			[param: MarshalAs(UnmanagedType.I1)]
			set
			{
				MCDBNET3.MCDBNET3.put_BurnProof(this.mcdb, value);
			}
		}

		public bool PerformCloseTrackOnly
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return MCDBNET3.MCDBNET3.get_PerformCloseTrackOnly(this.mcdb);
			}
			[param: MarshalAs(UnmanagedType.I1)]
			set
			{
				MCDBNET3.MCDBNET3.put_PerformCloseTrackOnly(this.mcdb, value);
			}
		}
		public string VolumeID
		{
			get
			{
				// The returned wide-string pointer is only read and copied into a managed string,
				// not freed here.
				return Marshal.PtrToStringUni((IntPtr)MCDBNET3.MCDBNET3.get_VolumeID(this.mcdb));
			}
			set
			{
				// Unlike the ASPI paths, the volume ID goes through a UTF-16 buffer because
				// put_VolumeID takes a wide char pointer.
				IntPtr nativeVolumeID = Marshal.StringToHGlobalUni(value);
				MCDBNET3.MCDBNET3.put_VolumeID(this.mcdb, (char*)nativeVolumeID);
				Marshal.FreeHGlobal(nativeVolumeID);
			}
		}
		public bool FinalizeDisc
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return MCDBNET3.MCDBNET3.get_FinalizeDisc(this.mcdb);
			}
			[param: MarshalAs(UnmanagedType.I1)]
			set
			{
				MCDBNET3.MCDBNET3.put_FinalizeDisc(this.mcdb, value);
			}
		}
		public bool PerformOPC
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return MCDBNET3.MCDBNET3.get_PerformOPC(this.mcdb);
			}
			[param: MarshalAs(UnmanagedType.I1)]
			set
			{
				MCDBNET3.MCDBNET3.put_PerformOPC(this.mcdb, value);
			}
		}
		public bool JolietFS
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return MCDBNET3.MCDBNET3.get_JolietFS(this.mcdb);
			}
			[param: MarshalAs(UnmanagedType.I1)]
			set
			{
				MCDBNET3.MCDBNET3.put_JolietFS(this.mcdb, value);
			}
		}
		public bool ReplaceFileW
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return MCDBNET3.MCDBNET3.get_ReplaceFileW(this.mcdb);
			}
			[param: MarshalAs(UnmanagedType.I1)]
			set
			{
				MCDBNET3.MCDBNET3.put_ReplaceFileW(this.mcdb, value);
			}
		}
		public bool UDFBridge
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return MCDBNET3.MCDBNET3.get_UDFBridge(this.mcdb);
			}
			[param: MarshalAs(UnmanagedType.I1)]
			set
			{
				MCDBNET3.MCDBNET3.put_UDFBridge(this.mcdb, value);
			}
		}
		public string MCDBVersion
		{
			get
			{
				// Version text arrives as an ANSI pointer and is copied; the setter ignores any
				// assignment, so the property is read-only in effect.
				return Marshal.PtrToStringAnsi((IntPtr)MCDBNET3.MCDBNET3.get_MCDBVersion(this.mcdb));
			}
			set
			{
			}
		}
			
		public void DisableSmartReference([MarshalAs(UnmanagedType.I1)] bool SmartReferences)
		{
			// The flag is forwarded unchanged to put_DisableSmartReferences; no inversion happens
			// here.
			MCDBNET3.MCDBNET3.put_DisableSmartReferences(this.mcdb, SmartReferences);
		}

		public int ImportSession(int SessionNo, string DestinationDir)
		{
			IntPtr nativeDestinationDir = Marshal.StringToHGlobalUni(DestinationDir);
			// SessionNo is narrowed to a byte, so only its low 8 bits survive: 3 stays 3 but 257
			// becomes 1.
			int result = MCDBNET3.MCDBNET3.ImportSession(this.mcdb, (byte)SessionNo, (char*)nativeDestinationDir);
			Marshal.FreeHGlobal(nativeDestinationDir);
			return result;
		}
		public int Prepare()
		{
			return MCDBNET3.MCDBNET3.Prepare(this.mcdb);
		}
		public byte DiscIs()
		{
			return MCDBNET3.MCDBNET3.DiscIs(this.mcdb);
		}
		public int FreeBlocksOnDisc()
		{
			return MCDBNET3.MCDBNET3.FreeBlocksOnDisc(this.mcdb);
		}
		public int TotalBlocksOnDisc()
		{
			return MCDBNET3.MCDBNET3.TotalBlocksOnDisc(this.mcdb);
		}
		public void AbortOperation()
		{
			MCDBNET3.MCDBNET3.AbortOperation(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool BootImage(string Path)
		{
			IntPtr nativePath = Marshal.StringToHGlobalAnsi(Path);
			bool result = MCDBNET3.MCDBNET3.BootImage(this.mcdb, (sbyte*)nativePath);
			Marshal.FreeHGlobal(nativePath);
			return result;
		}
		public int CreateSmartReference(string ReferenceToFile, string DestinationDir, string LongFileName, string ShortFileName)
		{
			// All four names are marshalled as UTF-16 buffers and freed after the native call
			// returns, whatever its result.
			IntPtr nativeReferenceToFile = Marshal.StringToHGlobalUni(ReferenceToFile);
			IntPtr nativeDestinationDir = Marshal.StringToHGlobalUni(DestinationDir);
			IntPtr nativeLongFileName = Marshal.StringToHGlobalUni(LongFileName);
			IntPtr nativeShortFileName = Marshal.StringToHGlobalUni(ShortFileName);
			int result = MCDBNET3.MCDBNET3.CreateSmartReference(this.mcdb, (char*)nativeReferenceToFile, (char*)nativeDestinationDir, (char*)nativeLongFileName, (char*)nativeShortFileName);
			Marshal.FreeHGlobal(nativeReferenceToFile);
			Marshal.FreeHGlobal(nativeDestinationDir);
			Marshal.FreeHGlobal(nativeLongFileName);
			Marshal.FreeHGlobal(nativeShortFileName);
			return result;
		}
		public int InsertFile(string Path, string FileName)
		{
			IntPtr nativeFileName = Marshal.StringToHGlobalUni(FileName);
			IntPtr nativePath = Marshal.StringToHGlobalUni(Path);
			// Path is passed before FileName, matching the parameter order; the order in which the
			// buffers are allocated and freed has no effect on the call.
			int result = MCDBNET3.MCDBNET3.InsertFile(this.mcdb, (char*)nativePath, (char*)nativeFileName);
			Marshal.FreeHGlobal(nativeFileName);
			Marshal.FreeHGlobal(nativePath);
			return result;
		}
		public int CreateDir(string Path, string DirName)
		{
			IntPtr nativeDirName = Marshal.StringToHGlobalUni(DirName);
			IntPtr nativePath = Marshal.StringToHGlobalUni(Path);
			int result = MCDBNET3.MCDBNET3.CreateDir(this.mcdb, (char*)nativePath, (char*)nativeDirName);
			Marshal.FreeHGlobal(nativeDirName);
			Marshal.FreeHGlobal(nativePath);
			return result;
		}
		public int InsertFileWithName(string Path, string FileName, string LongNameOnDisc, string ShortNameOnDisc)
		{
			IntPtr nativeFileName = Marshal.StringToHGlobalUni(FileName);
			IntPtr nativePath = Marshal.StringToHGlobalUni(Path);
			IntPtr nativeLongName = Marshal.StringToHGlobalUni(LongNameOnDisc);
			IntPtr nativeShortName = Marshal.StringToHGlobalUni(ShortNameOnDisc);
			int result = MCDBNET3.MCDBNET3.InsertFileWithName(this.mcdb, (char*)nativePath, (char*)nativeFileName, (char*)nativeLongName, (char*)nativeShortName);
			Marshal.FreeHGlobal(nativeFileName);
			Marshal.FreeHGlobal(nativePath);
			Marshal.FreeHGlobal(nativeLongName);
			Marshal.FreeHGlobal(nativeShortName);
			return result;
		}
		public int InsertDir(string DestinationPath, string FilesPath, string FilesSpecs, [MarshalAs(UnmanagedType.I1)] bool Recursive, [MarshalAs(UnmanagedType.I1)] bool SavePath)
		{
			IntPtr nativeDestinationPath = Marshal.StringToHGlobalUni(DestinationPath);
			IntPtr nativeFilesPath = Marshal.StringToHGlobalUni(FilesPath);
			IntPtr nativeFilesSpecs = Marshal.StringToHGlobalUni(FilesSpecs);
			// Recursive and SavePath travel as one-byte bools; FilesSpecs is handed over as text
			// and interpreted only by the native InsertDir.
			int result = MCDBNET3.MCDBNET3.InsertDir(this.mcdb, (char*)nativeDestinationPath, (char*)nativeFilesPath, (char*)nativeFilesSpecs, Recursive, SavePath);
			Marshal.FreeHGlobal(nativeDestinationPath);
			Marshal.FreeHGlobal(nativeFilesPath);
			Marshal.FreeHGlobal(nativeFilesSpecs);
			return result;
		}
		public int CachePosition()
		{
			return MCDBNET3.MCDBNET3.CachePosition(this.mcdb);
		}
		public int ImageSize()
		{
			return MCDBNET3.MCDBNET3.ImageSize(this.mcdb);
		}
		public int BlocksWritten()
		{
			return MCDBNET3.MCDBNET3.BlocksWritten(this.mcdb);
		}
		public int DeviceOperationSpeed()
		{
			return MCDBNET3.MCDBNET3.DeviceOperationSpeed(this.mcdb);
		}
		public int WriteSpeed()
		{
			return MCDBNET3.MCDBNET3.WriteSpeed(this.mcdb);
		}
		public int ReadSpeed()
		{
			return MCDBNET3.MCDBNET3.ReadSpeed(this.mcdb);
		}
		public void DeviceSpeed(int ReadSpeed, int WriteSpeed)
		{
			// Both speeds are narrowed to ushort, so values above 65535 wrap: 70000 arrives as
			// 4464 and -1 as 65535.
			MCDBNET3.MCDBNET3.DeviceSpeed(this.mcdb, (ushort)ReadSpeed, (ushort)WriteSpeed);
		}
		public int SmartReferencesSize()
		{
			return MCDBNET3.MCDBNET3.SmartReferencesSize(this.mcdb);
		}
		public int SmartReferencesProgress()
		{
			return MCDBNET3.MCDBNET3.SmartReferencesProgress(this.mcdb);
		}
		public int VerifyDataSize()
		{
			return MCDBNET3.MCDBNET3.VerifyDataSize(this.mcdb);
		}
		public void EnableConsoleEvents()
		{
			MCDBNET3.MCDBNET3.redir_console(this.mcdb);
		}
		public int VerifyProgress()
		{
			return MCDBNET3.MCDBNET3.VerifyProgress(this.mcdb);
		}
		public int DeviceBufferSize()
		{
			return MCDBNET3.MCDBNET3.DeviceBufferSize(this.mcdb);
		}
		public int DeviceBufferPosition()
		{
			return MCDBNET3.MCDBNET3.DeviceBufferPosition(this.mcdb);
		}
		public string AuthorizationName
		{
			get
			{
				// Returns the value last assigned, cached in m_AuthName, rather than reading it
				// back from the burner.
				return this.m_AuthName;
			}
			set
			{
				IntPtr ptr = Marshal.StringToHGlobalAnsi(value);
				// StringToHGlobalAnsi returns IntPtr.Zero for null, so assigning null skips the
				// native call but still caches null.
				if (ptr != IntPtr.Zero)
				{
					MCDBNET3.MCDBNET3.put_AuthorizationName(this.mcdb, (sbyte*)((void*)ptr));
				}
				this.m_AuthName = value;
			}
		}
		public string AuthorizationKey
		{
			get
			{
				return this.m_AuthKey;
			}
			set
			{
				// Same null handling as AuthorizationName: a null key is cached but never sent.
				IntPtr ptr = Marshal.StringToHGlobalAnsi(value);
				if (ptr != IntPtr.Zero)
				{
					MCDBNET3.MCDBNET3.put_AuthorizationKey(this.mcdb, (sbyte*)((void*)ptr));
				}
				this.m_AuthKey = value;
			}
		}

		public bool TestWrite
        {
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return MCDBNET3.MCDBNET3.get_TestWrite(this.mcdb);
			}
			[param: MarshalAs(UnmanagedType.I1)]
			set
            {
				MCDBNET3.MCDBNET3.put_TestWrite(this.mcdb, value);
            }
        }

		public int PostGapSize
		{
			get
			{
				return MCDBNET3.MCDBNET3.get_PostGapSize(this.mcdb);
			}
			set
			{
				// Out-of-range values are replaced by 0 rather than rejected: -5 and 2097153 both
				// store 0, while 2097152 is kept.
				if (value < 0 || value > 2097152)
				{
					value = 0;
				}
				MCDBNET3.MCDBNET3.put_PostGapSize(this.mcdb, value);
			}
		}
		public int CacheSize
		{
			get
			{
				// The native size is unsigned: values above 2147483647 read back negative, and the
				// setter's uint cast turns -1 into 4294967295.
				return (int)MCDBNET3.MCDBNET3.get_CacheSize(this.mcdb);
			}
			set
			{
				MCDBNET3.MCDBNET3.put_CacheSize(this.mcdb, (uint)value);
			}
		}

		protected override void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			// Managed disposal releases the native burner, then the base component, then the
			// message window; the nested finally blocks make each later step run even if an
			// earlier one throws.
			if (disposing)
			{
				try
				{
					this.dtor_MCDBControl();
				}
				finally
				{
					try
					{
						base.Dispose(true);
					}
					finally
					{
						this.msgControl.Dispose();
					}
				}
			}
			else
			{
				// On the finalizer path only the base is called, so the native burner and the
				// message window are not touched.
				base.Dispose(false);
			}
		}

		// Fields
		private string m_AuthName;
		private string m_AuthKey;
		/// <summary>
		/// Native burner instance passed first to the MCDBNET3 calls and released by
		/// dtor_MCDBControl.
		/// </summary>
		private CMCDBurner* mcdb;
		/// <summary>
		/// Hidden window whose WndProc turns incoming messages into this component's events;
		/// disposed last in Dispose.
		/// </summary>
		private readonly MCDBControl.MsgControl msgControl;
		/// <summary>
		/// Window handle written by MsgControl.SetMCDBControl.
		/// </summary>
		private HWND__* Handle;
		private uint CtrlThreadId;
		/// <summary>
		/// Backing delegates for the four events: the add and remove accessors rebuild them and the
		/// raise methods read them.
		/// </summary>
		private DoneEvent eraseDoneHandler;
		private DoneEvent writeDoneHandler;
		private SmartReferencesGenDoneEvent smartReferencesGenDoneHandler;
		private VerifyDoneEvent verifyDoneHandler;

		// Methods
		public event DoneEvent OnEraseDone
		{
			// Synchronized locks on this instance, so concurrent subscribers cannot lose each
			// other's handlers while the combined delegate is rebuilt; all four events use this
			// pattern.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eraseDoneHandler = (DoneEvent)Delegate.Combine(this.eraseDoneHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eraseDoneHandler = (DoneEvent)Delegate.Remove(this.eraseDoneHandler, value);
			}
		}
		[SpecialName]
		protected void raise_OnEraseDone(int DeviceId, [MarshalAs(UnmanagedType.I1)] bool Failed)
		{
			// Copying the field to a local first means a handler removed on another thread between
			// the null check and the call cannot cause a NullReferenceException; the other raise
			// methods do the same.
			DoneEvent onEraseDone = this.eraseDoneHandler;
			if (onEraseDone != null)
			{
				onEraseDone(DeviceId, Failed);
			}
		}
		public event DoneEvent OnWriteDone
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.writeDoneHandler = (DoneEvent)Delegate.Combine(this.writeDoneHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.writeDoneHandler = (DoneEvent)Delegate.Remove(this.writeDoneHandler, value);
			}
		}
		[SpecialName]
		protected void raise_OnWriteDone(int DeviceId, [MarshalAs(UnmanagedType.I1)] bool Failed)
		{
			DoneEvent onWriteDone = this.writeDoneHandler;
			if (onWriteDone != null)
			{
				onWriteDone(DeviceId, Failed);
			}
		}
		public event SmartReferencesGenDoneEvent OnSmartReferencesGenDone
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.smartReferencesGenDoneHandler = (SmartReferencesGenDoneEvent)Delegate.Combine(this.smartReferencesGenDoneHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.smartReferencesGenDoneHandler = (SmartReferencesGenDoneEvent)Delegate.Remove(this.smartReferencesGenDoneHandler, value);
			}
		}
		[SpecialName]
		protected void raise_OnSmartReferencesGenDone([MarshalAs(UnmanagedType.I1)] bool Failed, long SavedBytes)
		{
			SmartReferencesGenDoneEvent onSmartReferencesGenDone = this.smartReferencesGenDoneHandler;
			if (onSmartReferencesGenDone != null)
			{
				onSmartReferencesGenDone(Failed, SavedBytes);
			}
		}
		public event VerifyDoneEvent OnVerifyDone
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.verifyDoneHandler = (VerifyDoneEvent)Delegate.Combine(this.verifyDoneHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.verifyDoneHandler = (VerifyDoneEvent)Delegate.Remove(this.verifyDoneHandler, value);
			}
		}
		[SpecialName]
		protected void raise_OnVerifyDone(int DeviceId, int FileId, [MarshalAs(UnmanagedType.I1)] bool Failed)
		{
			VerifyDoneEvent onVerifyDone = this.verifyDoneHandler;
			if (onVerifyDone != null)
			{
				onVerifyDone(DeviceId, FileId, Failed);
			}
		}
		/// <summary>
		/// Public wrappers around the protected raise methods; MsgControl's WndProc calls them when
		/// a matching message arrives.
		/// </summary>
		public void FireEraseDone(int DeviceId, [MarshalAs(UnmanagedType.I1)] bool Failed)
		{
			this.raise_OnEraseDone(DeviceId, Failed);
		}
		public void FireWriteDone(int DeviceId, [MarshalAs(UnmanagedType.I1)] bool Failed)
		{
			this.raise_OnWriteDone(DeviceId, Failed);
		}
		public void FireVerifyDone(int DeviceId, int FileId, [MarshalAs(UnmanagedType.I1)] bool Failed)
		{
			this.raise_OnVerifyDone(DeviceId, FileId, Failed);
		}
		public void FireOnSmartReferencesGenDone([MarshalAs(UnmanagedType.I1)] bool Failed, long SavedBytes)
		{
			this.raise_OnSmartReferencesGenDone(Failed, SavedBytes);
		}
		

		private void dtor_MCDBControl()
		{
			// Called only from Dispose(true); mcdb keeps its old value afterwards, so nothing may
			// call into the burner after disposal.
			MCDBNET3.MCDBNET3.release_burner(this.mcdb);
		}

		public unsafe void cbFireWriteDone(int DeviceId, [MarshalAs(UnmanagedType.I1)] bool error, void* ptr)
		{
			// Signature matches the WriteDone delegate; the pointer argument is ignored and only
			// the device id and error flag are forwarded.
			this.FireWriteDone(DeviceId, error);
		}

		public short DeviceCount()
		{
			return MCDBNET3.MCDBNET3.DeviceCount(this.mcdb);
		}
		public int ErrorNumber()
		{
			return (int)MCDBNET3.MCDBNET3.ErrorNumber(this.mcdb);
		}
		public long FileSize(int FileId)
		{
			return MCDBNET3.MCDBNET3.FileSize(this.mcdb, FileId);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool IsDirectory(int FileId)
		{
			return MCDBNET3.MCDBNET3.IsDirectory(this.mcdb, FileId);
		}
		public int ReadingFile()
		{
			return MCDBNET3.MCDBNET3.ReadingFile(this.mcdb);
		}
		public int WritingFile()
		{
			return MCDBNET3.MCDBNET3.WritingFile(this.mcdb);
		}
		public int FilesCount()
		{
			return (int)MCDBNET3.MCDBNET3.FilesCount(this.mcdb);
		}
		public int DirsCount()
		{
			return (int)MCDBNET3.MCDBNET3.DirsCount(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool SelectDevice(int Id)
		{
			// Id is narrowed to a byte, so 256 selects device 0; SelectSourceDevice narrows the
			// same way.
			return MCDBNET3.MCDBNET3.SelectDevice(this.mcdb, (byte)Id);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool SelectSourceDevice(int Id)
		{
			return MCDBNET3.MCDBNET3.SelectSourceDevice(this.mcdb, (byte)Id);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool SelectDeviceByLetter(byte DriveLetter)
		{
			// If VerifyDevices returns false for the 32-bit value at byte offset 4 of the native
			// burner, RescanBus runs first, so the letter lookup only happens after that rescan.
			if (!MCDBNET3.MCDBNET3.VerifyDevices(*(int*)((byte*)this.mcdb + 4)))
			{
				MCDBNET3.MCDBNET3.RescanBus(this.mcdb, 77);
			}
			return MCDBNET3.MCDBNET3.SelectDeviceByLetter(this.mcdb, DriveLetter);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool DeviceCan(DeviceCanTypes cId)
		{
			// Every DeviceCanTypes member is at most 42, so the byte cast keeps its value.
			return MCDBNET3.MCDBNET3.DeviceCan(this.mcdb, (byte)cId);
		}
		public void EnableSorting(int SortingMethod)
		{
			MCDBNET3.MCDBNET3.EnableSorting(this.mcdb, SortingMethod);
		}
		public void DisableSorting()
		{
			MCDBNET3.MCDBNET3.DisableSorting(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool LockMedium()
		{
			return MCDBNET3.MCDBNET3.LockMedium(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool UnlockMedium()
		{
			return MCDBNET3.MCDBNET3.UnlockMedium(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool UnlockDrive()
		{
			return MCDBNET3.MCDBNET3.UnlockDrive(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool LoadMedium()
		{
			return MCDBNET3.MCDBNET3.LoadMedium(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool EjectMedium()
		{
			return MCDBNET3.MCDBNET3.EjectMedium(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool Erasable()
		{
			return MCDBNET3.MCDBNET3.Erasable(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool Writable()
		{
			return MCDBNET3.MCDBNET3.Writable(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool TestUnitReady()
		{
			return MCDBNET3.MCDBNET3.TestUnitReady(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool DeviceIsBurner()
		{
			return MCDBNET3.MCDBNET3.DeviceIsBurner(this.mcdb);
		}
		public int DeviceMaxReadSpeed()
		{
			return MCDBNET3.MCDBNET3.DeviceMaxReadSpeed(this.mcdb);
		}
		public int DeviceMaxWriteSpeed()
		{
			return MCDBNET3.MCDBNET3.DeviceMaxWriteSpeed(this.mcdb);
		}
		public int MaxWriteSpeed()
		{
			return MCDBNET3.MCDBNET3.MaxWriteSpeed(this.mcdb);
		}
		public short SessionsOnDisc()
		{
			return MCDBNET3.MCDBNET3.SessionsOnDisc(this.mcdb);
		}
		public ComponentStates State()
		{
			// A native number outside 0..11 has no named member and is returned as a bare numeric
			// enum value.
			return (ComponentStates)MCDBNET3.MCDBNET3.State(this.mcdb);
		}

		/// <summary>
		/// Hidden Windows Forms control whose WndProc turns five window messages into the owning
		/// MCDBControl's events.
		/// </summary>
		private class MsgControl : UserControl
		{
			private unsafe void dtor_MsgControl()
			{
				// vew stays null until SetMCDBControl allocates it, so disposing before that frees
				// nothing.
				if (this.vew != null)
				{
					Marshal.FreeHGlobal((IntPtr)this.vew);
				}
			}

			public unsafe void SetMCDBControl(MCDBControl TheMCDB)
			{
				this.mcdb = TheMCDB;
				// Publishes this control's window handle into the owner's Handle field; reading
				// Handle creates the window if it does not exist yet.
				this.mcdb.Handle = (HWND__*)this.Handle.ToInt32();
				// Two-byte unmanaged scratch buffer that WndProc uses to split a verify message's
				// WParam into bytes; freed in dtor_MsgControl.
				this.vew = (VERIFYEVENTWORD*)Marshal.AllocHGlobal(2);
			}

			
			protected unsafe override void WndProc(ref Message m)
			{
				// Subtracting the base message number maps the five handled messages to cases 0–4;
				// any other message matches no case and only reaches base.WndProc.
				switch (m.Msg - 32869)
				{
					case 0:
						{
							// WParam carries the device id and any nonzero LParam means failure,
							// so WParam 2 with LParam 1 raises OnWriteDone(2, true).
							this.mcdb.FireWriteDone(m.WParam.ToInt32(), m.LParam.ToInt32() != 0);
							break;
						}
					case 1:
						{
							// Same layout as the write case, raised as OnEraseDone.
							this.mcdb.FireEraseDone(m.WParam.ToInt32(), m.LParam.ToInt32() != 0);
							break;
						}
					case 2:
						{
							// The parameters are swapped compared with the write and erase cases:
							// here WParam carries the failure flag and LParam the number of saved
							// bytes.
							// LParam is read with ToInt32, so the saved-byte count reaching the
							// long parameter never exceeds the int range.
							this.mcdb.FireOnSmartReferencesGenDone(m.WParam.ToInt32() != 0, m.LParam.ToInt32());
							break;
						}
					// The low 16 bits of WParam go into the two-byte buffer; on little-endian
					// Windows byte 0 is the failure flag and byte 1 the device id, so WParam
					// 0x0201 gives device 2 with Failed true, while LParam is the file id.
					case 3:
						{
							*(short*)this.vew = (short)m.WParam.ToInt32();
							this.mcdb.FireVerifyDone(*((byte*)this.vew + 1), m.LParam.ToInt32(), *(sbyte*)this.vew != 0);
							break;
						}
					case 4:
						// Delegates to the owner's SetEventMessages; nothing from the message
						// itself is used.
						this.mcdb.SetEventMessages();
						break;
				}
				// Runs for every message, handled or not, so default control processing still sees
				// the five notification messages.
				base.WndProc(ref m);
			}

			protected override void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
			{
				// The verify buffer is freed before base disposal, and the finally makes
				// base.Dispose(true) run even if freeing throws.
				if (disposing)
				{
					try
					{
						this.dtor_MsgControl();
					}
					finally
					{
						base.Dispose(true);
					}
				}
				else
				{
					base.Dispose(false);
				}
			}

			// Fields
			private MCDBControl mcdb;
			private VERIFYEVENTWORD* vew;
		}
	}

	// Delegates
	public unsafe delegate void WriteDone(int DeviceId, [MarshalAs(UnmanagedType.I1)] bool FAILED, void* ptr);
	/// <summary>
	/// Shared by OnEraseDone and OnWriteDone; Failed is marshalled as one byte.
	/// </summary>
	public delegate void DoneEvent(int DeviceId, [MarshalAs(UnmanagedType.I1)] bool Failed);
	public delegate void SmartReferencesGenDoneEvent([MarshalAs(UnmanagedType.I1)] bool Failed, long SavedBytes);
	public delegate void VerifyDoneEvent(int DeviceId, int FileId, [MarshalAs(UnmanagedType.I1)] bool Failed);
}

/// <summary>
/// Same signature as WriteDone, declared outside the namespace.
/// </summary>
public unsafe delegate void delWriteDone(int DeviceId, [MarshalAs(UnmanagedType.I1)] bool Failed, void* ptr);
