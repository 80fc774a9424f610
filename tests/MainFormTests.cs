/*
 * Opens FullDemo's MainForm and works it through its buttons, check boxes and file list, reading
 * results from the log box eLogs, the status label msg, the progress bar pb and the disc image
 * files. Open shows the form and waits for the device list; Close stops Timer1 before disposing.
 * Reflection reaches the private McdbControl1 field and protected On* handlers that clicks cannot
 * reach. Logged pumps messages until a text appears in the log enough times, collecting every
 * status text meanwhile, and Burn clicks bBurn and then waits for the nth success line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FullDemo;
using LorbeZo;
using Xunit;

namespace Tests
{
	/// <summary>FullDemo's window under Xvfb, its controls clicked as a user clicks them.</summary>
	public class MainFormTests
	{
		private static MainForm Open()
		{
			MainForm form = new MainForm();
			form.Show();
			// Tests touch cbDevices right away, so they wait until it has items.
			Drives.Until(() => form.cbDevices.Items.Count > 0);
			return form;
		}
		private static void Close(MainForm form)
		{
			// Timer1 is stopped first so no tick runs while the form is being disposed.
			form.Timer1.Stop();
			form.Dispose();
		}
		private static MCDBControl Engine(MainForm form)
		{
			// McdbControl1 is non-public; reading it by reflection lets tests set the engine's
			// speed, call it directly and check its flags.
			return (MCDBControl)typeof(MainForm).GetField("McdbControl1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}
		private static void Raise(object target, string method, EventArgs e)
		{
			// Invokes protected handlers such as OnDragDrop or OnPopup with their single EventArgs
			// argument, since tests cannot call them directly.
			target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
		}
		/// <summary>Waits until the log holds text count times; returns the status texts seen meanwhile.</summary>
		private static HashSet<string> Logged(MainForm form, string text, int count = 1)
		{
			HashSet<string> status = new HashSet<string>();
			// | binds tighter than &&, so "status.Add(...) | true" is always true and records the
			// status on every poll before the log is checked; Regex.Escape makes characters like
			// "." and "!" match literally, and count lets a later burn wait past the success lines
			// earlier burns left in the log.
			Drives.Until(() => status.Add(form.msg.Text) | true && Regex.Matches(form.eLogs.Text, Regex.Escape(text)).Count >= count);
			return status;
		}
		/// <summary>Burns what the list holds and waits for the done line.</summary>
		private static HashSet<string> Burn(MainForm form, int count = 1)
		{
			form.bBurn.PerformClick();
			return Logged(form, "Write Done, Success!!!", count);
		}

		[Fact]
		public void WindowOpensWithTheVersionTheDrivesAndTheISOEntry()
		{
			using (Drives drives = new Drives("E-CDRW", "F-CDR"))
			{
				MainForm form = Open();
				Assert.Contains("[3.0 (stand-in engine)]", form.eLogs.Text);
				Assert.Equal(new object[] { "E: CDRW", "F: CDR", "ISOFile: Don't burn, Save as ISO Image ..." }, form.cbDevices.Items.Cast<object>());
				Assert.Equal(4, form.ImageList1.Images.Count);

				// Index 2 is the ISO entry: the button reads Build .ISO and every control that
				// needs a drive is disabled.
				form.cbDevices.SelectedIndex = 2;
				Assert.Equal("Build .ISO", form.bBurn.Text);
				Assert.False(form.bErase.Enabled || form.bInfo.Enabled || form.bBurnISO.Enabled || form.cbTestWrite.Enabled || form.bEject.Enabled);
				form.cbDevices.SelectedIndex = 1;
				Assert.Equal("Burn", form.bBurn.Text);
				Assert.True(form.bErase.Enabled && form.bBurnISO.Enabled);
				Close(form);
			}
		}

		[Fact]
		public void SelectFilesSelectFolderDropAndRemoveChangeTheList()
		{
			using (Drives drives = new Drives())
			{
				MainForm form = Open();
				string a = drives.Source("a.txt", "alpha"), b = drives.Source("b.txt", "beta");
				// PerformClick blocks inside the modal dialog, so the answer is queued first and
				// its timer types the path and accepts once the dialog opens.
				Drives.Answer(a);
				form.bSelectFiles.PerformClick();
				// The folder dialog gets its path beforehand, so Answer(null) only accepts it.
				form.odd.SelectedPath = drives.Folder;
				Drives.Answer(null);
				form.bSelectFolder.PerformClick();
				DataObject data = new DataObject(DataFormats.FileDrop, new[] { b });
				DragEventArgs drop = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
				// Drag-enter must report Copy for a file drop; the drop then adds b after a and
				// the folder.
				Raise(form.clbFiles, "OnDragEnter", drop);
				Assert.Equal(DragDropEffects.Copy, drop.Effect);
				Raise(form.clbFiles, "OnDragDrop", drop);
				Assert.Equal(new object[] { a, drives.Folder, b }, form.clbFiles.Items.Cast<object>());

				// With nothing selected the popup disables MenuItem3; once index 1 is selected it
				// is enabled, and clicking it removes the folder entry.
				Raise(form.mnuFiles, "OnPopup", EventArgs.Empty);
				Assert.False(form.MenuItem3.Enabled);
				form.clbFiles.SelectedIndex = 1;
				Raise(form.mnuFiles, "OnPopup", EventArgs.Empty);
				Assert.True(form.MenuItem3.Enabled);
				form.MenuItem3.PerformClick();
				Assert.Equal(new object[] { a, b }, form.clbFiles.Items.Cast<object>());
				Close(form);
			}
		}

		[Fact]
		public void BurnWritesTheListToTheDiscWithTheStatusBarMoving()
		{
			using (Drives drives = new Drives("E-CDR"))
			{
				MainForm form = Open();
				// The slowest speed keeps "Writing ..." on the status bar long enough for Logged's
				// polling to see it.
				Engine(form).DeviceSpeed(0, 0);
				form.clbFiles.Items.Add(drives.Source("a.txt", new string('a', 300000)));
				drives.Source(Path.Combine("tree", "b.txt"), "beta");
				// A folder entry is burned as a directory, so tree\b.txt ends up as \tree\b.txt.
				form.clbFiles.Items.Add(Path.Combine(drives.Folder, "src", "tree"));
				HashSet<string> status = Burn(form);
				Assert.Contains("Writing ...", status);
				Assert.Equal(Engine(form).ImageSize(), form.pb.Maximum);
				Dictionary<string, string> disc = Drives.Read(drives.Disc("E-CDR"));
				Assert.Equal(300000, disc["\\a.txt"].Length);
				Assert.Equal("beta", disc["\\tree\\b.txt"]);
				Close(form);
			}
		}

		[Fact]
		public void BurnPassesTestWriteImportSessionSavePathAndUDFBridge()
		{
			using (Drives drives = new Drives("E-CDRW"))
			{
				MainForm form = Open();
				form.clbFiles.Items.Add(drives.Source("a.txt", "alpha"));
				Burn(form);
				form.clbFiles.Items.Clear();
				drives.Source(Path.Combine("tree", "b.txt"), "beta");
				form.clbFiles.Items.Add(Path.Combine(drives.Folder, "src", "tree"));
				// Importing the session keeps the first burn's a.txt; with cbSavePath cleared
				// b.txt lands at the root instead of under \tree.
				form.cbImportSession.Checked = true;
				form.cbSavePath.Checked = false;
				form.cbUDFBridge.Checked = true;
				Burn(form, 2);
				Assert.True(Engine(form).UDFBridge);
				Assert.Equal(new[] { "\\a.txt", "\\b.txt" }, Drives.Read(drives.Disc("E-CDRW")).Keys);

				// The third burn is a test write: it logs success, yet the disc still holds only
				// the two earlier files.
				form.cbTestWrite.Checked = true;
				form.clbFiles.Items.Add(drives.Source("c.txt", "gamma"));
				Burn(form, 3);
				Assert.True(Engine(form).TestWrite);
				Assert.Equal(2, Drives.Read(drives.Disc("E-CDRW")).Count);
				Close(form);
			}
		}

		[Fact]
		public void BuildISOWritesTheImageFile()
		{
			using (Drives drives = new Drives())
			{
				MainForm form = Open();
				form.clbFiles.Items.Add(drives.Source("a.txt", "alpha"));
				string image = Path.Combine(drives.Folder, "out.iso");
				// With no drives the list holds only the ISO entry, so Burn builds an image and
				// Answer supplies its save-file name.
				Drives.Answer(image);
				Burn(form);
				Assert.Contains("Now Building ISO Image .... " + image, form.eLogs.Text);
				Assert.Equal("alpha", Drives.Read(image)["\\a.txt"]);
				Close(form);
			}
		}

		[Fact]
		public void SmartReferencesLogTheBytesSavedThenBurn()
		{
			using (Drives drives = new Drives("E-DVDRW"))
			{
				MainForm form = Open();
				form.clbFiles.Items.Add(drives.Source("a.txt", "same content"));
				form.clbFiles.Items.Add(drives.Source("b.txt", "same content"));
				form.bSmartReferences.Checked = true;
				Burn(form);
				// 12 is the length of "same content", the text both files hold; both files still
				// reach the disc.
				Assert.Contains("will save 12 Bytes", form.eLogs.Text);
				Assert.Equal(2, Drives.Read(drives.Disc("E-DVDRW")).Count);
				Close(form);
			}
		}

		[Fact]
		public void VerifyLogsEachFileAndTheResult()
		{
			using (Drives drives = new Drives("E-CDR"))
			{
				MainForm form = Open();
				form.clbFiles.Items.Add(drives.Source("a.txt", "alpha"));
				Burn(form);
				Assert.True(form.bVerify.Enabled);
				form.bVerify.PerformClick();
				Logged(form, "Verify Done, No error found!");
				Assert.Contains("File \\a.txt Verified!", form.eLogs.Text);
				Close(form);
			}
		}

		[Fact]
		public void EraseBouncesTheBarOnACDRWAndIsRefusedOnACDR()
		{
			using (Drives drives = new Drives("E-CDRW", "F-CDR"))
			{
				File.WriteAllBytes(drives.Disc("E-CDRW"), new byte[4096]);
				MainForm form = Open();
				HashSet<int> bar = new HashSet<int>();
				form.bErase.PerformClick();
				// The same "| true" form collects every progress bar value; more than two distinct
				// values show the bar moving during the erase.
				Drives.Until(() => bar.Add(form.pb.Value) | true && form.eLogs.Text.Contains("EraseDisc Done !!!"));
				Assert.True(bar.Count > 2);
				Assert.Equal(0, new FileInfo(drives.Disc("E-CDRW")).Length);

				// Index 1 is the CD-R, which is refused at once with a log line, so no wait is
				// needed.
				form.cbDevices.SelectedIndex = 1;
				form.bErase.PerformClick();
				Assert.Contains("Disc is not Erasable", form.eLogs.Text);
				Close(form);
			}
		}

		[Fact]
		public void InfoLogsEveryLineFromTheDisc()
		{
			using (Drives drives = new Drives("E-CDR"))
			{
				MainForm form = Open();
				form.clbFiles.Items.Add(drives.Source("a.txt", "alpha"));
				Burn(form);
				form.bInfo.PerformClick();
				foreach (string line in new[] { "Drive is Ready? True", "Drive is Burner? True", "Disc in Drive is CD-R", "Total Capacity of Disc is 702.83 MB", "Free Space available on Disc is 702.78 MB", "Volume Label of Disc is \"NEW_VOLUME\"", "Number of sessions on disc are 1", "Disc is Erasable? False", "Disc is Writable? True", "Drive can Write on CD-R ? True", "Drive can Write on DVD-R ? True" })
				{
					// Each expected line must match a whole log line, prefixed with ">>> ".
					Assert.Contains(">>> " + line, form.eLogs.Lines);
				}
				Close(form);
			}
		}

		[Fact]
		public void EjectAndLoadMoveTheTray()
		{
			using (Drives drives = new Drives("E-CDR"))
			{
				MainForm form = Open();
				form.bEject.PerformClick();
				Assert.False(Engine(form).TestUnitReady());
				form.bLoad.PerformClick();
				Assert.True(Engine(form).TestUnitReady());
				Close(form);
			}
		}

		[Fact]
		public void AbortStopsARunningBurn()
		{
			using (Drives drives = new Drives("E-CDR"))
			{
				MainForm form = Open();
				Engine(form).DeviceSpeed(0, 0);
				form.clbFiles.Items.Add(drives.Source("big.bin", new string('x', 4 << 20)));
				form.bBurn.PerformClick();
				// Waiting for "Writing ..." makes the abort land while the write is running.
				Drives.Until(() => form.msg.Text == "Writing ...");
				form.bAbort.PerformClick();
				Logged(form, "Write Done, Failed !!!");
				Assert.Equal(0, new FileInfo(drives.Disc("E-CDR")).Length);
				Close(form);
			}
		}

		[Fact]
		public void SpeedListShowsTheDrivesDistinctSpeeds()
		{
			using (Drives drives = new Drives("E-CDR"))
			{
				MainForm form = Open();
				// OnDropDown fills cbSpeed with Max first, then the drive's distinct speeds from
				// fastest to slowest.
				Raise(form.cbSpeed, "OnDropDown", EventArgs.Empty);
				Assert.Equal(new object[] { "Max", "40x (7056 KB/s)", "32x (5645 KB/s)", "24x (4234 KB/s)", "16x (2822 KB/s)", "8x (1411 KB/s)", "4x (706 KB/s)" }, form.cbSpeed.Items.Cast<object>());
				Close(form);
			}
		}

		[Fact]
		public void BurnISOWritesAChosenImageToTheDisc()
		{
			using (Drives drives = new Drives("E-DVDR"))
			{
				MainForm form = Open();
				string image = Path.Combine(drives.Folder, "src", "in.iso");
				// The engine builds in.iso directly, and its success line still reaches the form's
				// log, which Logged waits for before the image is burned.
				Engine(form).InsertFile("\\", drives.Source("a.txt", "alpha"));
				Engine(form).BuildISOImage(image);
				Logged(form, "Write Done, Success!!!");
				Drives.Answer(image);
				form.bBurnISO.PerformClick();
				Logged(form, "Write Done, Success!!!", 2);
				Assert.Contains("Now Burning ISO Image .... " + image, form.eLogs.Text);
				// The burned disc must equal the chosen image byte for byte.
				Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(drives.Disc("E-DVDR")));
				Close(form);
			}
		}
	}
}
