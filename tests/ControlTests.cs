/*
 * Works each library job of MCDBControl against a temporary drive folder: inserting files,
 * burning, building an image, verifying, erasing, disc queries, speeds, abort and sessions. The
 * Write helper subscribes to OnWriteDone, starts the job, pumps window messages through
 * Drives.Until until the done event arrives, then unsubscribes, so every write finishes before the
 * next one starts. Results are checked by reading back the .iso files that back each drive with
 * Drives.Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorbeZo;
using Xunit;

namespace Tests
{
	/// <summary>The library's jobs, through MCDBControl and the engine stand-in.</summary>
	public class ControlTests
	{
		/// <summary>Starts a write and waits for its done event; returns whether it failed.</summary>
		private static bool Write(MCDBControl control, Func<bool> start)
		{
			// Nullable so that "not reported yet" differs from success (false) and failure (true);
			// the wait below tests HasValue.
			bool? failed = null;
			DoneEvent done = (id, f) => failed = f;
			control.OnWriteDone += done;
			// start returns false when the job is refused; ErrorString is passed as the assertion
			// message so the reason shows in the test output.
			Assert.True(start(), control.ErrorString());
			Drives.Until(() => failed.HasValue);
			// Unsubscribing keeps handlers from piling up when one control runs several writes, as
			// the session test does three times.
			control.OnWriteDone -= done;
			// Once the done event has fired the control must be back to Idle, which the next job
			// on the same control relies on.
			Assert.Equal(ComponentStates.Idle, control.State());
			return failed.Value;
		}

		[Fact]
		public void BurnPutsTheChosenFilesOnTheDisc()
		{
			using (Drives drives = new Drives("E-CDR"))
			using (MCDBControl control = new MCDBControl())
			{
				string a = drives.Source("a.txt", "alpha");
				// The backslash is swapped for the platform separator so the nested source path is
				// built correctly on Linux as well.
				drives.Source("tree\\b.txt".Replace('\\', Path.DirectorySeparatorChar), "beta");
				drives.Source(Path.Combine("tree", "sub", "c.txt"), "gamma");
				Assert.True(control.SelectDevice(0));
				control.VolumeID = "BACKUP";
				Assert.Equal(0, control.InsertFile("\\", a));
				Assert.Equal(2, control.InsertDir("\\", Path.Combine(drives.Folder, "src", "tree"), "*.*", true, true));
				// Puts a second copy of a.txt under \docs with a new name; it is read back below
				// as \docs\renamed.txt.
				control.InsertFileWithName("\\docs", a, "renamed.txt", "RENAMED.TXT");
				// Prepare runs before Burn, and this test requires it to return a positive value.
				Assert.True(control.Prepare() > 0);

				// Write returns the failed flag, so Assert.False means the burn succeeded.
				Assert.False(Write(control, control.Burn));
				Assert.Equal(control.ImageSize(), control.BlocksWritten());
				Dictionary<string, string> disc = Drives.Read(drives.Disc("E-CDR"));
				Assert.Equal("alpha", disc["\\a.txt"]);
				Assert.Equal("beta", disc["\\tree\\b.txt"]);
				Assert.Equal("gamma", disc["\\tree\\sub\\c.txt"]);
				Assert.Equal("alpha", disc["\\docs\\renamed.txt"]);
				Assert.Equal("BACKUP", control.ReadVolumeLabelOfDisc(0));
				Assert.Equal(1, control.SessionsOnDisc());
			}
		}

		[Fact]
		public void BuildISOImageWritesTheImageFile()
		{
			using (Drives drives = new Drives())
			using (MCDBControl control = new MCDBControl())
			{
				// No device is selected and the drive folder holds no discs: building an image
				// needs no drive.
				control.InsertFile("\\data", drives.Source("a.txt", "alpha"));
				string image = Path.Combine(drives.Folder, "out.iso");
				// A lambda wraps BuildISOImage because it takes the image path as an argument.
				Assert.False(Write(control, () => control.BuildISOImage(image)));
				Assert.Equal("alpha", Drives.Read(image)["\\data\\a.txt"]);
			}
		}

		[Fact]
		public void VerifyReportsEachFileAndAMismatchOnceASourceChanged()
		{
			using (Drives drives = new Drives("E-DVDR"))
			using (MCDBControl control = new MCDBControl())
			{
				control.SelectDevice(0);
				control.InsertFile("\\", drives.Source("a.txt", "alpha"));
				string b = drives.Source("b.txt", "beta");
				control.InsertFile("\\", b);
				Assert.False(Write(control, control.Burn));
				List<string> events = new List<string>();
				// Each event is recorded as "file:failed"; files 0 and 1 are the entries in
				// insertion order, and -1 is the closing event for the whole run.
				control.OnVerifyDone += (device, file, failed) => events.Add(file + ":" + failed);

				// With the second argument true every file is reported before the closing -1; with
				// false only the mismatched file 1 and the closing event appear, as the second run
				// shows.
				Assert.True(control.VerifyDisc(false, true));
				Drives.Until(() => events.Contains("-1:False"));
				Assert.Equal(new[] { "0:False", "1:False", "-1:False" }, events);
				Assert.Equal(control.VerifyDataSize(), control.VerifyProgress());

				events.Clear();
				// Changing b.txt after the burn makes file 1 compare unequal to the disc, and the
				// closing event then reports failure too.
				File.WriteAllText(b, "BETA");
				Assert.True(control.VerifyDisc(false, false));
				Drives.Until(() => events.Contains("-1:True"));
				Assert.Equal(new[] { "1:True", "-1:True" }, events);
			}
		}

		[Fact]
		public void EraseEmptiesACDRWAndIsRefusedForACDR()
		{
			using (Drives drives = new Drives("E-CDRW", "F-CDR"))
			using (MCDBControl control = new MCDBControl())
			{
				// 4096 zero bytes give each disc a non-empty image, so an erase is seen as the
				// file shrinking to 0 bytes.
				File.WriteAllBytes(drives.Disc("E-CDRW"), new byte[4096]);
				File.WriteAllBytes(drives.Disc("F-CDR"), new byte[4096]);
				bool? failed = null;
				control.OnEraseDone += (id, f) => failed = f;
				// Quick and full erase run in turn on the same disc; failed is reset each pass so
				// the wait does not see the previous result, and the second pass must succeed on
				// an already empty disc.
				foreach (bool quick in new[] { true, false })
				{
					failed = null;
					control.SelectDevice(0);
					Assert.True(control.Erasable());
					Assert.True(control.EraseDisc(quick));
					// EraseDisc returns at once with the state Erasing; the outcome arrives later
					// through OnEraseDone while Until pumps messages.
					Assert.Equal(ComponentStates.Erasing, control.State());
					Drives.Until(() => failed.HasValue);
					Assert.False(failed.Value);
					Assert.Equal(0, new FileInfo(drives.Disc("E-CDRW")).Length);
				}

				// Index 1 is the F: drive holding a CD-R: EraseDisc refuses it, sets an error
				// number and leaves the 4096-byte file as it was.
				control.SelectDevice(1);
				Assert.False(control.Erasable());
				Assert.False(control.EraseDisc(true));
				Assert.NotEqual(0, control.ErrorNumber());
				Assert.Equal(4096, new FileInfo(drives.Disc("F-CDR")).Length);
			}
		}

		[Fact]
		public void InfoQueriesAnswerFromTheDisc()
		{
			using (Drives drives = new Drives("E-DVDPLUSRDL", "F-CDR", "G-CDROM"))
			using (MCDBControl control = new MCDBControl())
			{
				control.InsertFile("\\", drives.Source("a.txt", new string('x', 5000)));
				control.VolumeID = "LABEL";
				// Building the image straight into F-CDR's backing file gives that drive a written
				// disc labelled LABEL without any burn.
				Write(control, () => control.BuildISOImage(drives.Disc("F-CDR")));

				Assert.Equal(3, control.DeviceCount());
				// Device names are the drive letter, a colon, a space and the medium type taken
				// from the disc file name.
				Assert.Equal("E: DVDPLUSRDL", control.DeviceName(0));
				control.SelectDevice(0);
				Assert.Equal((byte)MediumTypes.DVDPLUSRDL, control.DiscIs());
				Assert.Equal(4173824, control.TotalBlocksOnDisc());
				// A blank disc has every block free and no sessions.
				Assert.Equal(control.TotalBlocksOnDisc(), control.FreeBlocksOnDisc());
				Assert.Equal(0, control.SessionsOnDisc());
				Assert.True(control.Writable());

				control.SelectDevice(1);
				Assert.True(control.TestUnitReady() && control.DeviceIsBurner());
				Assert.Equal((byte)MediumTypes.CDR, control.DiscIs());
				Assert.Equal(359847, control.TotalBlocksOnDisc());
				// Free blocks are the total minus the image length in whole 2048-byte blocks
				// (integer division): an image of 2048 × N bytes leaves 359847 − N.
				Assert.Equal(359847 - new FileInfo(drives.Disc("F-CDR")).Length / 2048, control.FreeBlocksOnDisc());
				Assert.Equal("LABEL", control.ReadVolumeLabelOfDisc(0));
				Assert.False(control.Erasable());
				Assert.True(control.DeviceCan(DeviceCanTypes.Write_DVDPLUSRDL) && control.DeviceCan(DeviceCanTypes.UnderrunProtection));
				Assert.False(control.DeviceCan(DeviceCanTypes.Write_BDR) || control.DeviceCan(DeviceCanTypes.Read_HDDVDROM));

				control.SelectDevice(2);
				Assert.False(control.Writable());
			}
		}

		[Fact]
		public void DoneEventsReachAFormsSubscriberOnItsThread()
		{
			using (Drives drives = new Drives("E-CDRW"))
			using (MCDBControl control = new MCDBControl())
			{
				// seen stays 0 until the handler runs; the handler must run on the test thread
				// because Until delivers events through Application.DoEvents.
				int thread = Environment.CurrentManagedThreadId, seen = 0;
				control.OnEraseDone += (id, failed) => seen = Environment.CurrentManagedThreadId;
				control.SelectDevice(0);
				control.EraseDisc(true);
				Drives.Until(() => seen != 0);
				Assert.Equal(thread, seen);
			}
		}

		[Fact]
		public void BurnRefusesWithoutDriveDiscWritableMediumOrRoom()
		{
			using (Drives drives = new Drives("E-CDR", "F-CDROM", "G-DVDR"))
			using (MCDBControl control = new MCDBControl())
			{
				control.InsertFile("\\", drives.Source("a.txt", "alpha"));
				// Each refusal returns false at once with its own error text: first no device
				// selected, then an ejected tray.
				Assert.False(control.Burn());
				Assert.Contains("No device", control.ErrorString());

				control.SelectDevice(0);
				control.EjectMedium();
				Assert.False(control.Burn());
				Assert.Contains("no disc", control.ErrorString());
				control.LoadMedium();

				// FinalizeDisc closes the disc after this burn, so Writable turns false and a
				// second Burn reports "can't be written".
				control.FinalizeDisc = true;
				Assert.False(Write(control, control.Burn));
				Assert.False(control.Writable());
				Assert.False(control.Burn());
				Assert.Contains("can't be written", control.ErrorString());

				// Index 1 is the F: drive holding a CD-ROM, which Burn refuses.
				control.SelectDevice(1);
				Assert.False(control.Burn());

				using (FileStream full = File.OpenWrite(drives.Disc("G-DVDR")))
				{
					// The backing file is grown to 2295100 blocks of 2048 bytes, which leaves the
					// DVD-R no room for a.txt.
					full.SetLength(2295100L * 2048);
				}
				control.SelectDevice(2);
				Assert.False(control.Burn());
				Assert.Contains("no room", control.ErrorString());
				// None of the refusals started a job, so the state is still Idle.
				Assert.Equal(ComponentStates.Idle, control.State());
			}
		}

		[Fact]
		public void ProjectRulesForMissingSourcesSamePathsAndSavePath()
		{
			using (Drives drives = new Drives())
			using (MCDBControl control = new MCDBControl())
			{
				// A missing source gives -1 and an error naming the file; a missing folder also
				// gives -1.
				Assert.Equal(-1, control.InsertFile("\\", Path.Combine(drives.Folder, "missing.txt")));
				Assert.Contains("missing.txt", control.ErrorString());
				Assert.Equal(-1, control.InsertDir("\\", Path.Combine(drives.Folder, "nowhere"), "*.*", true, false));

				string a = drives.Source(Path.Combine("tree", "a.txt"), "alpha");
				drives.Source(Path.Combine("tree", "b.log"), "beta");
				// Only a.txt matches *.txt, so it becomes entry 0 as \a.txt, and with both flags
				// false no directory entry is added (DirsCount 0).
				Assert.Equal(1, control.InsertDir("\\", Path.Combine(drives.Folder, "src", "tree"), "*.txt", false, false));
				Assert.Equal("\\a.txt", control.FileName(0));
				Assert.Equal(0, control.DirsCount());

				// With ReplaceFileW set, a second \a.txt replaces entry 0: its size becomes 12,
				// the length of "longer alpha".
				control.ReplaceFileW = true;
				Assert.Equal(0, control.InsertFile("\\", drives.Source("a.txt", "longer alpha")));
				Assert.Equal(12, control.FileSize(0));
				// With it cleared, the same target name is refused with -1 and the count stays at
				// 1.
				control.ReplaceFileW = false;
				Assert.Equal(-1, control.InsertFile("\\", a));
				Assert.Equal(1, control.FilesCount());

				// CreateDir makes both \x and \x\y, taking indexes 1 and 2 after the file at 0.
				Assert.Equal(2, control.CreateDir("\\x", "y"));
				Assert.True(control.IsDirectory(1) && control.IsDirectory(2));
				Assert.Equal("\\x\\y", control.FileName(2));
			}
		}

		[Fact]
		public void DeviceSpeedTakesTheHighestSupportedSpeedNotAboveTheRequest()
		{
			using (Drives drives = new Drives("E-CDR", "F-DVDPLUSR"))
			using (MCDBControl control = new MCDBControl())
			{
				control.SelectDevice(0);
				Assert.Equal(7056, control.MaxWriteSpeed());
				// The supported speeds include 7056, 5645 and 4234: a read request of 7235 gets
				// 7056, and a write request of 5000 gets 4234 because 5645 is above it.
				control.DeviceSpeed(7235, 5000);
				Assert.Equal(7056, control.ReadSpeed());
				Assert.Equal(4234, control.WriteSpeed());
				// 100 is below every listed speed; the test expects the lowest write speed, 706.
				control.DeviceSpeed(100, 100);
				Assert.Equal(706, control.WriteSpeed());
				control.SelectDevice(1);
				Assert.Equal(11080, control.MaxWriteSpeed());
			}
		}

		[Fact]
		public void AbortStopsARunningBurnAndLeavesTheDisc()
		{
			using (Drives drives = new Drives("E-CDR"))
			using (MCDBControl control = new MCDBControl())
			{
				control.SelectDevice(0);
				// DeviceSpeed(0, 0) leaves the burn at 706, as asserted inside the delegate, so
				// the 4 MiB file (4 << 20 characters) is still being written when the abort comes.
				control.DeviceSpeed(0, 0);
				control.InsertFile("\\", drives.Source("big.bin", new string('x', 4 << 20)));
				// The delegate starts the burn, waits for written blocks, aborts and returns true,
				// so Write goes on to wait for the done event, which reports failure.
				bool failed = Write(control, delegate
				{
					Assert.True(control.Burn());
					Drives.Until(() => control.State() == ComponentStates.Writing && control.BlocksWritten() > 0);
					Assert.True(control.DeviceOperationSpeed() == 706 && control.CachePosition() <= control.CacheSize);
					// AbortOperation returns while the state is Aborting; the done event follows
					// later.
					control.AbortOperation();
					Assert.Equal(ComponentStates.Aborting, control.State());
					return true;
				});
				Assert.True(failed);
				Assert.Equal(0, new FileInfo(drives.Disc("E-CDR")).Length);
			}
		}

		[Fact]
		public void TestWriteLeavesTheDiscAndImportSessionKeepsItsFiles()
		{
			using (Drives drives = new Drives("E-CDRW"))
			using (MCDBControl control = new MCDBControl())
			{
				control.SelectDevice(0);
				control.InsertFile("\\", drives.Source("a.txt", "alpha"));
				// A test write completes without failure but leaves the disc file at 0 bytes.
				control.TestWrite = true;
				Assert.False(Write(control, control.Burn));
				Assert.Equal(0, new FileInfo(drives.Disc("E-CDRW")).Length);

				control.TestWrite = false;
				Assert.False(Write(control, control.Burn));
				// ClearAll empties the list; importing session 0 at the root brings a.txt back, so
				// the next burn writes it again alongside b.txt.
				control.ClearAll();
				Assert.Equal(1, control.ImportSession(0, "\\"));
				control.InsertFile("\\", drives.Source("b.txt", "beta"));
				Assert.False(Write(control, control.Burn));
				Assert.Equal(new[] { "\\a.txt", "\\b.txt" }, Drives.Read(drives.Disc("E-CDRW")).Keys);
			}
		}

		[Fact]
		public void SmartReferencesReportTheBytesOfRepeatedContent()
		{
			using (Drives drives = new Drives())
			using (MCDBControl control = new MCDBControl())
			{
				control.InsertFile("\\", drives.Source("a.txt", "same content"));
				control.InsertFile("\\copy", drives.Source("b.txt", "same content"));
				control.InsertFile("\\", drives.Source("c.txt", "other content"));
				long? saved = null;
				// A failure maps to -1 so it shows as a mismatch; 12 is the length of "same
				// content", the text stored twice.
				control.OnSmartReferencesGenDone += (failed, bytes) => saved = failed ? -1 : bytes;
				Assert.True(control.GenerateSmartReferences());
				Drives.Until(() => saved.HasValue);
				Assert.Equal(12, saved);
			}
		}

		[Fact]
		public void TrayAndLetterSelectionFollowTheDrives()
		{
			using (Drives drives = new Drives("E-CDR"))
			using (MCDBControl control = new MCDBControl())
			{
				// G: is added as a file after the control was created, and selecting it by letter
				// still finds it with its DVD-RW medium.
				File.WriteAllBytes(drives.Disc("G-DVDRW"), new byte[0]);
				Assert.True(control.SelectDeviceByLetter((byte)'G'));
				Assert.Equal((byte)MediumTypes.DVDRW, control.DiscIs());
				Assert.False(control.SelectDeviceByLetter((byte)'Z'));

				// A locked tray refuses to eject; once unlocked and ejected the drive is not ready
				// and DiscIs reports 0.
				control.LockMedium();
				Assert.False(control.EjectMedium());
				control.UnlockMedium();
				Assert.True(control.EjectMedium());
				Assert.False(control.TestUnitReady());
				Assert.Equal(0, control.DiscIs());
				control.LoadMedium();
				Assert.True(control.TestUnitReady());
			}
		}
	}
}
