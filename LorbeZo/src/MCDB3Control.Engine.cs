/*
 * Wraps the engine's flat functions in MCDBControl. The constructor creates the engine's burner
 * object and gives it the control's window and a write-done callback, and every later call passes
 * that burner pointer on. File names go out as UTF-16 copies in unmanaged memory that last only
 * for the call. Strings the engine returns are copied into managed strings: ANSI for errors and
 * device names, UTF-16 for file names and volume labels.
 */
using System;
using System.Runtime.InteropServices;
using MCDBNET3;

namespace LorbeZo
{
	public unsafe partial class MCDBControl
	{
		public MCDBControl()
		{
			this.mcdb = MCDBNET3.MCDBNET3.create_burner();
			this.msgControl = new MCDBControl.MsgControl();
			this.msgControl.SetMCDBControl(this);
			this.SetEventMessages();
			// After EnableConsoleEvents the engine calls this instead of posting write done, since
			// a console program has no message loop.
			MCDBNET3.MCDBNET3.set_write_done(this.mcdb, new delWriteDone(this.cbFireWriteDone));
		}

		/// <summary>
		/// Gives the engine the hidden window and the first of the numbered messages that
		/// MsgControl.WndProc decodes.
		/// </summary>
		private void SetEventMessages()
		{
			MCDBNET3.MCDBNET3.set_event_messages(this.mcdb, this.Handle, 32869);
		}

		[return: MarshalAs(UnmanagedType.I1)]
		public bool Burn()
		{
			return MCDBNET3.MCDBNET3.Burn(this.mcdb);
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool BuildISOImage(string FileName)
		{
			IntPtr nativeFileName = Marshal.StringToHGlobalUni(FileName);
			bool result = MCDBNET3.MCDBNET3.BuildISOImage(this.mcdb, (char*)nativeFileName);
			// Freed as soon as the call returns, so the engine may use the pointer only during the
			// call.
			Marshal.FreeHGlobal(nativeFileName);
			return result;
		}
		[return: MarshalAs(UnmanagedType.I1)]
		public bool BurnISOImage(string FileName)
		{
			IntPtr nativeFileName = Marshal.StringToHGlobalUni(FileName);
			bool result = MCDBNET3.MCDBNET3.BurnISOImage(this.mcdb, (char*)nativeFileName);
			Marshal.FreeHGlobal(nativeFileName);
			return result;
		}
		public string ErrorString()
		{
			return Marshal.PtrToStringAnsi((IntPtr)MCDBNET3.MCDBNET3.ErrorString(this.mcdb));
		}
		public string DeviceName(int Id)
		{
			// The id is cut to a byte, so 256 asks for device 0, 300 for device 44, and -1 for
			// device 255.
			return Marshal.PtrToStringAnsi((IntPtr)MCDBNET3.MCDBNET3.DeviceName(this.mcdb, (byte)Id));
		}
		public string FileName(int FileId)
		{
			// Unlike ErrorString and DeviceName, the engine's file name is read as UTF-16.
			return Marshal.PtrToStringUni((IntPtr)MCDBNET3.MCDBNET3.FileName(this.mcdb, FileId));
		}
		public string ReadVolumeLabelOfDisc(int SessionNo)
		{
			return Marshal.PtrToStringUni((IntPtr)MCDBNET3.MCDBNET3.ReadVolumeLabelOfDisc(this.mcdb, (byte)SessionNo));
		}
	}
}
