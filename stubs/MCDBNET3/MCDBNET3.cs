// Stand-in for the native MCDBNET3 burning engine, not the real engine (see README.md): the
// functions that LorbeZo calls, each handing on to the burner object (Burner.cs) and the drives
// (Drive.cs) behind a CMCDBurner pointer.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MCDBNET3
{
	/// <summary>The engine's burner object: an id, and at byte offset 4 the drive count of the last scan.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CMCDBurner
	{
		public int Id;
		public int DeviceCount;
	}
	public struct HWND__
	{
		public int unused;
	}
	/// <summary>The verify event's WParam: the failure flag, then the device id.</summary>
	public struct VERIFYEVENTWORD
	{
		public byte Failed;
		public byte DeviceId;
	}

	public static unsafe class MCDBNET3
	{
		private static readonly Dictionary<int, Burner> burners = new Dictionary<int, Burner>();
		private static readonly Dictionary<string, IntPtr> strings = new Dictionary<string, IntPtr>();
		private static int lastId;

		private static Burner B(CMCDBurner* b)
		{
			lock (burners)
			{
				return burners[b->Id];
			}
		}
		private static Drive D(CMCDBurner* b)
		{
			return B(b).Device;
		}
		private static string S(char* text)
		{
			return text == null ? null : new string(text);
		}
		private static string S(sbyte* text)
		{
			return text == null ? null : new string(text);
		}
		/// <summary>Returned strings stay valid until the next call that returns the same kind.</summary>
		private static IntPtr Keep(CMCDBurner* b, string kind, IntPtr text)
		{
			lock (strings)
			{
				IntPtr old;
				string key = b->Id + kind;
				if (strings.TryGetValue(key, out old))
				{
					Marshal.FreeHGlobal(old);
				}
				return strings[key] = text;
			}
		}
		private static void Scan(CMCDBurner* b)
		{
			Burner burner = B(b);
			burner.Drives = Drive.Scan();
			b->DeviceCount = burner.Drives.Count;
			if (!burner.Drives.Contains(burner.Device))
			{
				burner.Device = null;
			}
			if (!burner.Drives.Contains(burner.Source))
			{
				burner.Source = null;
			}
		}

		// The burner object and its events.
		public static CMCDBurner* create_burner()
		{
			CMCDBurner* b = (CMCDBurner*)Marshal.AllocHGlobal(sizeof(CMCDBurner));
			lock (burners)
			{
				b->Id = ++lastId;
				burners[b->Id] = new Burner();
			}
			Scan(b);
			return b;
		}
		public static void release_burner(CMCDBurner* b)
		{
			B(b).Abort();
			lock (burners)
			{
				burners.Remove(b->Id);
			}
			Marshal.FreeHGlobal((IntPtr)b);
		}
		public static void set_event_messages(CMCDBurner* b, HWND__* window, int messageBase)
		{
			B(b).Window = (IntPtr)window;
			B(b).MessageBase = messageBase;
		}
		/// <summary>callback takes (int DeviceId, bool Failed, void* ptr).</summary>
		public static void set_write_done(CMCDBurner* b, Delegate callback)
		{
			B(b).WriteDone = callback;
		}
		public static void redir_console(CMCDBurner* b)
		{
			B(b).ConsoleEvents = true;
		}
		public static uint ErrorNumber(CMCDBurner* b)
		{
			return B(b).ErrorNumber;
		}
		public static sbyte* ErrorString(CMCDBurner* b)
		{
			return (sbyte*)Keep(b, "error", Marshal.StringToHGlobalAnsi(B(b).ErrorString));
		}
		public static sbyte* get_MCDBVersion(CMCDBurner* b)
		{
			// A fixed text in this stub, where a real engine reports its own version.
			return (sbyte*)Keep(b, "version", Marshal.StringToHGlobalAnsi("3.0 (stand-in engine)"));
		}

		// Devices.
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool InitializeASPI(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool NoInternalASPI, sbyte* ASPIDLLPath, uint Reserved1, sbyte* Reserved2)
		{
			// This stub ignores the ASPI choice, the DLL path and both reserved values, rescans
			// the drive files and always returns true, where a real engine loads an ASPI layer and
			// can fail.
			Scan(b);
			return true;
		}
		public static void RescanBus(CMCDBurner* b, int Reserved)
		{
			Scan(b);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool VerifyDevices(int DeviceCount)
		{
			return Drive.Scan().Count == DeviceCount;
		}
		public static short DeviceCount(CMCDBurner* b)
		{
			return (short)B(b).Drives.Count;
		}
		public static sbyte* DeviceName(CMCDBurner* b, byte Id)
		{
			List<Drive> drives = B(b).Drives;
			return (sbyte*)Keep(b, "device", Marshal.StringToHGlobalAnsi(Id < drives.Count ? drives[Id].Name : ""));
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool SelectDevice(CMCDBurner* b, byte Id)
		{
			return B(b).Select(Id, false);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool SelectSourceDevice(CMCDBurner* b, byte Id)
		{
			return B(b).Select(Id, true);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool SelectDeviceByLetter(CMCDBurner* b, byte DriveLetter)
		{
			Burner burner = B(b);
			int id = burner.Drives.FindIndex(d => d.Letter == char.ToUpperInvariant((char)DriveLetter));
			return id >= 0 ? burner.Select(id, false) : burner.Fail(Burner.NoDevice, "There is no drive " + (char)DriveLetter + ":");
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool DeviceCan(CMCDBurner* b, byte Capability)
		{
			// Every selected drive answers from the same fixed capability set here, whatever its
			// medium, where a real engine asks the drive itself.
			return D(b) != null && Drive.Can(Capability);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool DeviceIsBurner(CMCDBurner* b)
		{
			return D(b) != null;
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool TestUnitReady(CMCDBurner* b)
		{
			return D(b) != null && D(b).Ready;
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool EjectMedium(CMCDBurner* b)
		{
			Drive drive = D(b);
			if (drive != null && drive.Locked)
			{
				return B(b).Fail(Burner.TrayLocked, "The tray of drive " + drive.Letter + ": is locked");
			}
			return drive != null && (drive.TrayOpen = true);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool LoadMedium(CMCDBurner* b)
		{
			return D(b) != null && !(D(b).TrayOpen = false);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool LockMedium(CMCDBurner* b)
		{
			return D(b) != null && (D(b).Locked = true);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool UnlockMedium(CMCDBurner* b)
		{
			return D(b) != null && !(D(b).Locked = false);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool UnlockDrive(CMCDBurner* b)
		{
			return UnlockMedium(b);
		}
		public static void DeviceSpeed(CMCDBurner* b, ushort ReadSpeed, ushort WriteSpeed)
		{
			if (D(b) != null)
			{
				D(b).ReadRequest = ReadSpeed;
				D(b).WriteRequest = WriteSpeed;
			}
		}
		public static int ReadSpeed(CMCDBurner* b)
		{
			return D(b) == null ? 0 : D(b).Speed(D(b).ReadRequest);
		}
		public static int WriteSpeed(CMCDBurner* b)
		{
			return D(b) == null ? 0 : D(b).Speed(D(b).WriteRequest);
		}
		public static int MaxWriteSpeed(CMCDBurner* b)
		{
			return D(b) == null ? 0 : D(b).MaxSpeed;
		}
		public static int DeviceMaxReadSpeed(CMCDBurner* b)
		{
			// This stub reports the top write speed as the top read speed, where a real drive
			// reports its read speeds apart from its write speeds.
			return MaxWriteSpeed(b);
		}
		public static int DeviceMaxWriteSpeed(CMCDBurner* b)
		{
			return MaxWriteSpeed(b);
		}

		// The disc.
		public static byte DiscIs(CMCDBurner* b)
		{
			return (byte)(D(b) == null ? 0 : D(b).DiscIs);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool Erasable(CMCDBurner* b)
		{
			return D(b) != null && D(b).Erasable;
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool Writable(CMCDBurner* b)
		{
			return D(b) != null && D(b).Writable;
		}
		public static int TotalBlocksOnDisc(CMCDBurner* b)
		{
			return D(b) == null ? 0 : D(b).TotalBlocks;
		}
		public static int FreeBlocksOnDisc(CMCDBurner* b)
		{
			return D(b) == null ? 0 : D(b).TotalBlocks - D(b).UsedBlocks;
		}
		public static short SessionsOnDisc(CMCDBurner* b)
		{
			// A drive file holds one image, so this stub reports one session at most. SessionNo is
			// ignored here and in ImportSession, where a multisession disc can hold more than one.
			return (short)(D(b) != null && D(b).UsedBlocks > 0 ? 1 : 0);
		}
		public static char* ReadVolumeLabelOfDisc(CMCDBurner* b, byte SessionNo)
		{
			return (char*)Keep(b, "label", Marshal.StringToHGlobalUni(D(b) == null ? "" : D(b).VolumeLabel()));
		}

		// The disc project.
		public static void clear_all(CMCDBurner* b)
		{
			B(b).Entries.Clear();
			B(b).BootImage = null;
		}
		public static void clear_all_ex(CMCDBurner* b, uint Reserved1, sbyte* Reserved2)
		{
			clear_all(b);
		}
		public static int InsertFile(CMCDBurner* b, char* Path, char* FileName)
		{
			return B(b).InsertFile(S(Path), S(FileName), null);
		}
		public static int InsertFileWithName(CMCDBurner* b, char* Path, char* FileName, char* LongNameOnDisc, char* ShortNameOnDisc)
		{
			return B(b).InsertFile(S(Path), S(FileName), S(LongNameOnDisc));
		}
		public static int InsertDir(CMCDBurner* b, char* DestinationPath, char* FilesPath, char* FilesSpecs, [MarshalAs(UnmanagedType.I1)] bool Recursive, [MarshalAs(UnmanagedType.I1)] bool SavePath)
		{
			return B(b).InsertDir(S(DestinationPath), S(FilesPath), S(FilesSpecs), Recursive, SavePath);
		}
		public static int CreateDir(CMCDBurner* b, char* Path, char* DirName)
		{
			return B(b).AddDirectory(Burner.DiscPath(S(Path), S(DirName)));
		}
		public static int CreateSmartReference(CMCDBurner* b, char* ReferenceToFile, char* DestinationDir, char* LongFileName, char* ShortFileName)
		{
			return B(b).CreateSmartReference(S(ReferenceToFile), S(DestinationDir), S(LongFileName));
		}
		public static int ImportSession(CMCDBurner* b, byte SessionNo, char* DestinationDir)
		{
			return B(b).ImportSession(S(DestinationDir));
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool BootImage(CMCDBurner* b, sbyte* Path)
		{
			return B(b).SetBootImage(S(Path));
		}
		public static uint FilesCount(CMCDBurner* b)
		{
			return (uint)B(b).Entries.FindAll(e => !e.IsDirectory).Count;
		}
		public static uint DirsCount(CMCDBurner* b)
		{
			return (uint)B(b).Entries.FindAll(e => e.IsDirectory).Count;
		}
		public static char* FileName(CMCDBurner* b, int FileId)
		{
			List<Entry> entries = B(b).Entries;
			return (char*)Keep(b, "file", Marshal.StringToHGlobalUni(FileId >= 0 && FileId < entries.Count ? entries[FileId].DiscPath : ""));
		}
		public static long FileSize(CMCDBurner* b, int FileId)
		{
			List<Entry> entries = B(b).Entries;
			return FileId >= 0 && FileId < entries.Count ? entries[FileId].Size : -1;
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool IsDirectory(CMCDBurner* b, int FileId)
		{
			List<Entry> entries = B(b).Entries;
			return FileId >= 0 && FileId < entries.Count && entries[FileId].IsDirectory;
		}
		public static int Prepare(CMCDBurner* b)
		{
			return B(b).Prepare();
		}
		public static int ImageSize(CMCDBurner* b)
		{
			return B(b).ImageSize;
		}

		// The jobs.
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool Burn(CMCDBurner* b)
		{
			return B(b).Write(null, null);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool BuildISOImage(CMCDBurner* b, char* FileName)
		{
			return B(b).Write(S(FileName), null);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool BurnISOImage(CMCDBurner* b, char* FileName)
		{
			return B(b).Write(null, S(FileName));
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool EraseDisc(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool Quick, int Reserved1, int Reserved2)
		{
			return B(b).Erase(Quick);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool GenerateSmartReferences(CMCDBurner* b, int Reserved1, int Reserved2)
		{
			return B(b).GenerateSmartReferences();
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool VerifyDisc(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool StopOnMismatch, [MarshalAs(UnmanagedType.I1)] bool FireVerifyEventOnAllFiles, int Reserved1, int Reserved2)
		{
			return B(b).Verify(StopOnMismatch, FireVerifyEventOnAllFiles);
		}
		public static void AbortOperation(CMCDBurner* b)
		{
			B(b).Abort();
		}
		public static int State(CMCDBurner* b)
		{
			return B(b).State;
		}
		public static int BlocksWritten(CMCDBurner* b)
		{
			return B(b).BlocksWritten;
		}
		public static int DeviceOperationSpeed(CMCDBurner* b)
		{
			return B(b).Speed;
		}
		public static int DeviceBufferSize(CMCDBurner* b)
		{
			return Burner.BufferSize;
		}
		public static int DeviceBufferPosition(CMCDBurner* b)
		{
			return B(b).BufferPosition;
		}
		public static int CachePosition(CMCDBurner* b)
		{
			return B(b).CachePosition;
		}
		public static int ReadingFile(CMCDBurner* b)
		{
			return B(b).ReadingFile;
		}
		public static int WritingFile(CMCDBurner* b)
		{
			return B(b).WritingFile;
		}
		public static int SmartReferencesSize(CMCDBurner* b)
		{
			return B(b).SmartSize;
		}
		public static int SmartReferencesProgress(CMCDBurner* b)
		{
			return B(b).SmartProgress;
		}
		public static int VerifyDataSize(CMCDBurner* b)
		{
			return B(b).VerifySize;
		}
		public static int VerifyProgress(CMCDBurner* b)
		{
			return B(b).VerifyProgress;
		}

		// Settings, kept and read back.
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool get_BurnProof(CMCDBurner* b) { return B(b).BurnProof; }
		public static void put_BurnProof(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool value) { B(b).BurnProof = value; }
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool get_PerformCloseTrackOnly(CMCDBurner* b) { return B(b).PerformCloseTrackOnly; }
		public static void put_PerformCloseTrackOnly(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool value) { B(b).PerformCloseTrackOnly = value; }
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool get_FinalizeDisc(CMCDBurner* b) { return B(b).FinalizeDisc; }
		public static void put_FinalizeDisc(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool value) { B(b).FinalizeDisc = value; }
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool get_PerformOPC(CMCDBurner* b) { return B(b).PerformOPC; }
		public static void put_PerformOPC(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool value) { B(b).PerformOPC = value; }
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool get_JolietFS(CMCDBurner* b) { return B(b).JolietFS; }
		public static void put_JolietFS(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool value) { B(b).JolietFS = value; }
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool get_ReplaceFileW(CMCDBurner* b) { return B(b).ReplaceFileW; }
		public static void put_ReplaceFileW(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool value) { B(b).ReplaceFileW = value; }
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool get_UDFBridge(CMCDBurner* b) { return B(b).UDFBridge; }
		/// <summary>
		/// UDFBridge is only stored. The stub's Layout builds ISO 9660 with Joliet at most and adds
		/// no UDF file system beside it, as a bridge setting would in a real engine.
		/// </summary>
		public static void put_UDFBridge(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool value) { B(b).UDFBridge = value; }
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool get_TestWrite(CMCDBurner* b) { return B(b).TestWrite; }
		public static void put_TestWrite(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool value) { B(b).TestWrite = value; }
		public static void put_DisableSmartReferences(CMCDBurner* b, [MarshalAs(UnmanagedType.I1)] bool value) { B(b).DisableSmartReferences = value; }
		public static int get_PostGapSize(CMCDBurner* b) { return B(b).PostGapSize; }
		public static void put_PostGapSize(CMCDBurner* b, int value) { B(b).PostGapSize = value; }
		public static uint get_CacheSize(CMCDBurner* b) { return B(b).CacheSize; }
		public static void put_CacheSize(CMCDBurner* b, uint value) { B(b).CacheSize = value; }
		public static char* get_VolumeID(CMCDBurner* b) { return (char*)Keep(b, "volume", Marshal.StringToHGlobalUni(B(b).VolumeID)); }
		public static void put_VolumeID(CMCDBurner* b, char* value) { B(b).VolumeID = S(value); }
		public static void put_AuthorizationName(CMCDBurner* b, sbyte* value) { B(b).AuthorizationName = S(value); }
		public static void put_AuthorizationKey(CMCDBurner* b, sbyte* value) { B(b).AuthorizationKey = S(value); }
		/// <summary>
		/// The sorting method is only stored here. Layout always adds entries in project order,
		/// where a real engine would order the files on the disc by it.
		/// </summary>
		public static void EnableSorting(CMCDBurner* b, int SortingMethod) { B(b).SortingMethod = SortingMethod; }
		public static void DisableSorting(CMCDBurner* b) { B(b).SortingMethod = -1; }
	}
}
