// Stand-in for the native burning engine's burner object, not the real engine (see README.md):
// the disc project, its settings, and the write, erase, verify and smart-reference jobs, each on
// a worker thread. ISO 9660 images are built and read with DiscUtils.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using DiscUtils.Iso9660;

namespace MCDBNET3
{
	/// <summary>A file or folder of the disc project; Data holds the bytes of an imported file.</summary>
	internal class Entry
	{
		public string DiscPath;
		public string Source;
		public byte[] Data;
		public bool IsDirectory;
		public long Size;

		public Stream Open()
		{
			return this.Data != null ? new MemoryStream(this.Data, false) : (Stream)File.OpenRead(this.Source);
		}
	}

	internal class Burner
	{
		// Numbered as LorbeZo.ComponentStates.
		public const int Idle = 0, Writing = 1, Erasing = 2, ClosingTrack = 4, Preparing = 5, Aborting = 6, Verifying = 9, ClosingDisc = 10, GenSmartReferences = 11;
		public const uint NoDevice = 1, NoDisc = 2, NotWritable = 3, NoRoom = 4, NotFound = 5, NotErasable = 6, Busy = 7, Exists = 8, Failed = 9, Aborted = 10, TrayLocked = 11;
		// The drive's buffer, in KB.
		public const int BufferSize = 2048;

		public List<Drive> Drives = Drive.Scan();
		public Drive Device;
		public Drive Source;
		public int DeviceId;
		public readonly List<Entry> Entries = new List<Entry>();
		public string BootImage;

		public bool BurnProof = true, PerformOPC, PerformCloseTrackOnly, UDFBridge, JolietFS = true, FinalizeDisc, TestWrite, ReplaceFileW = true, DisableSmartReferences;
		public int PostGapSize, SortingMethod = -1;
		public uint CacheSize = 4 * 1024 * 1024;
		public string VolumeID = "NEW_VOLUME", AuthorizationName, AuthorizationKey;

		public volatile int State;
		public int ImageSize, BlocksWritten, Speed, CachePosition, BufferPosition, ReadingFile = -1, WritingFile = -1, SmartSize, SmartProgress, VerifySize, VerifyProgress;
		public uint ErrorNumber;
		public string ErrorString = "";

		public IntPtr Window;
		public int MessageBase;
		public Delegate WriteDone;
		public bool ConsoleEvents;
		private volatile bool abort;

		/// <summary>The 2048-byte blocks that bytes fill.</summary>
		public static int Blocks(long bytes)
		{
			return (int)((bytes + 2047) / 2048);
		}

		public bool Fail(uint number, string text)
		{
			this.ErrorNumber = number;
			this.ErrorString = text;
			return false;
		}

		public bool Select(int id, bool source)
		{
			if (id >= this.Drives.Count)
			{
				return this.Fail(NoDevice, "There is no device " + id);
			}
			if (source)
			{
				this.Source = this.Drives[id];
			}
			else
			{
				this.Device = this.Drives[id];
				this.DeviceId = id;
			}
			return true;
		}

		// The disc project. Disc paths use '\' and "\" is the root; source paths may use either
		// separator.
		public static string DiscPath(string folder, string name)
		{
			string path = "";
			foreach (string part in (folder + "\\" + name).Split('\\', '/'))
			{
				if (part.Length > 0)
				{
					path += "\\" + part;
				}
			}
			return path.Length == 0 ? "\\" : path;
		}
		private static string SourcePath(string path)
		{
			return (path ?? "").Replace('\\', Path.DirectorySeparatorChar);
		}
		public int Find(string discPath)
		{
			return this.Entries.FindIndex(e => string.Equals(e.DiscPath, discPath, StringComparison.OrdinalIgnoreCase));
		}
		public int Add(Entry entry)
		{
			int id = this.Find(entry.DiscPath);
			if (id >= 0)
			{
				if (entry.IsDirectory && this.Entries[id].IsDirectory)
				{
					return id;
				}
				if (!this.ReplaceFileW || entry.IsDirectory || this.Entries[id].IsDirectory)
				{
					this.Fail(Exists, entry.DiscPath + " is already in the project");
					return -1;
				}
				this.Entries[id] = entry;
				return id;
			}
			int cut = entry.DiscPath.LastIndexOf('\\');
			if (cut > 0 && this.AddDirectory(entry.DiscPath.Substring(0, cut)) < 0)
			{
				return -1;
			}
			this.Entries.Add(entry);
			return this.Entries.Count - 1;
		}
		public int AddDirectory(string discPath)
		{
			return discPath == "\\" ? 0 : this.Add(new Entry { DiscPath = discPath, IsDirectory = true });
		}
		public int InsertFile(string folder, string file, string name)
		{
			string source = SourcePath(file);
			if (!File.Exists(source))
			{
				this.Fail(NotFound, "File not found: " + file);
				return -1;
			}
			return this.Add(new Entry { DiscPath = DiscPath(folder, string.IsNullOrEmpty(name) ? Path.GetFileName(source) : name), Source = source, Size = new FileInfo(source).Length });
		}
		/// <summary>Returns the number of files inserted.</summary>
		public int InsertDir(string destination, string folder, string specs, bool recursive, bool savePath)
		{
			string source = SourcePath(folder);
			if (!Directory.Exists(source))
			{
				this.Fail(NotFound, "Folder not found: " + folder);
				return -1;
			}
			if (savePath)
			{
				destination = DiscPath(destination, Path.GetFileName(source.TrimEnd(Path.DirectorySeparatorChar)));
				this.AddDirectory(destination);
			}
			int count = 0;
			foreach (string file in Directory.GetFiles(source, string.IsNullOrEmpty(specs) ? "*" : specs))
			{
				count += this.InsertFile(destination, file, null) >= 0 ? 1 : 0;
			}
			if (recursive)
			{
				foreach (string subfolder in Directory.GetDirectories(source))
				{
					count += Math.Max(0, this.InsertDir(destination, subfolder, specs, true, true));
				}
			}
			return count;
		}
		public int CreateSmartReference(string reference, string folder, string name)
		{
			int id = this.Find(DiscPath(reference, ""));
			if (id < 0 || this.Entries[id].IsDirectory)
			{
				this.Fail(NotFound, reference + " is no file of the project");
				return -1;
			}
			Entry target = this.Entries[id];
			return this.Add(new Entry { DiscPath = DiscPath(folder, name), Source = target.Source, Data = target.Data, Size = target.Size });
		}
		/// <summary>Reads the files of the source drive's disc, else the selected drive's, into the project.</summary>
		public int ImportSession(string destination)
		{
			Drive drive = this.Source ?? this.Device;
			if (drive == null || !drive.Ready)
			{
				this.Fail(drive == null ? NoDevice : NoDisc, "There is no disc to import");
				return -1;
			}
			int count = 0;
			using (Stream disc = drive.OpenDisc())
			{
				CDReader reader = disc == null ? null : new CDReader(disc, true, true);
				foreach (string folder in reader == null ? new string[0] : reader.GetDirectories("", "*.*", SearchOption.AllDirectories))
				{
					this.AddDirectory(DiscPath(destination, folder));
				}
				foreach (string file in reader == null ? new string[0] : reader.GetFiles("", "*.*", SearchOption.AllDirectories))
				{
					MemoryStream data = new MemoryStream();
					using (Stream content = reader.OpenFile(file, FileMode.Open))
					{
						content.CopyTo(data);
					}
					count += this.Add(new Entry { DiscPath = DiscPath(destination, file), Data = data.ToArray(), Size = data.Length }) >= 0 ? 1 : 0;
				}
			}
			return count;
		}
		public bool SetBootImage(string path)
		{
			if (!File.Exists(SourcePath(path)))
			{
				return this.Fail(NotFound, "File not found: " + path);
			}
			this.BootImage = SourcePath(path);
			return true;
		}

		private Stream Layout()
		{
			CDBuilder builder = new CDBuilder { UseJoliet = this.JolietFS, VolumeIdentifier = this.VolumeID };
			foreach (Entry entry in this.Entries)
			{
				string name = entry.DiscPath.Substring(1);
				if (entry.IsDirectory)
				{
					builder.AddDirectory(name);
				}
				else if (entry.Data != null)
				{
					builder.AddFile(name, entry.Data);
				}
				else
				{
					builder.AddFile(name, entry.Source);
				}
			}
			if (this.BootImage != null)
			{
				builder.SetBootImage(new MemoryStream(File.ReadAllBytes(this.BootImage)), BootDeviceEmulation.NoEmulation, 0);
			}
			return builder.Build();
		}
		/// <summary>The image to write, imageFile or else the project laid out, and its ImageSize; null (with an error) when it can't be had.</summary>
		private Stream Image(string imageFile)
		{
			if (imageFile != null && !File.Exists(SourcePath(imageFile)))
			{
				this.Fail(NotFound, "File not found: " + imageFile);
				return null;
			}
			try
			{
				Stream image = imageFile != null ? File.OpenRead(SourcePath(imageFile)) : this.Layout();
				this.ImageSize = Blocks(image.Length);
				return image;
			}
			catch (Exception e)
			{
				this.Fail(Failed, e.Message);
				return null;
			}
		}
		/// <summary>Lays the project out; returns its size in 2048-byte blocks, or -1.</summary>
		public int Prepare()
		{
			using (Stream image = this.Image(null))
			{
				return image == null ? -1 : this.ImageSize;
			}
		}

		// The jobs.
		private bool Start(int state, ThreadStart job)
		{
			if (this.State != Idle)
			{
				return this.Fail(Busy, "Another operation is running");
			}
			this.abort = false;
			this.State = state;
			this.ErrorNumber = 0;
			this.ErrorString = "";
			new Thread(job) { IsBackground = true }.Start();
			return true;
		}
		private bool Ready(Drive drive)
		{
			if (drive == null)
			{
				return this.Fail(NoDevice, "No device is selected");
			}
			return drive.Ready || this.Fail(NoDisc, "There is no disc in drive " + drive.Letter + ":");
		}
		private void Step(int state)
		{
			if (!this.abort)
			{
				this.State = state;
			}
		}
		/// <summary>Stops an aborted job.</summary>
		private void CheckAbort()
		{
			if (this.abort)
			{
				throw new OperationCanceledException("The operation was aborted");
			}
		}
		/// <summary>Waits until bytes have taken their time at speed KB/s (0: no wait); stops an aborted job.</summary>
		private void Pace(Stopwatch clock, long bytes, int speed)
		{
			this.CheckAbort();
			long due = speed == 0 ? 0 : bytes * 1000 / 1024 / speed - clock.ElapsedMilliseconds;
			if (due > 0)
			{
				Thread.Sleep((int)due);
			}
			this.Speed = speed != 0 ? speed : (int)(bytes * 1000 / 1024 / Math.Max(1, clock.ElapsedMilliseconds));
		}
		private void Finish(Exception error, int message, int wParam, int lParam)
		{
			if (error != null)
			{
				this.Fail(this.abort ? Aborted : Failed, error.Message);
			}
			this.Speed = this.CachePosition = this.BufferPosition = 0;
			this.ReadingFile = this.WritingFile = -1;
			this.State = Idle;
			this.Post(message, wParam, lParam);
		}
		/// <summary>Posts a done message to the library's window, or calls its write-done callback after redir_console.</summary>
		private void Post(int message, int wParam, int lParam)
		{
			if (message == 0 && this.ConsoleEvents && this.WriteDone != null)
			{
				this.WriteDone.DynamicInvoke(wParam, lParam != 0, null);
				return;
			}
			IntPtr handle = this.Window;
			Control window = handle == IntPtr.Zero ? null : Control.FromHandle(handle);
			if (window != null && !window.IsDisposed)
			{
				window.BeginInvoke((MethodInvoker)delegate
				{
					Message m = Message.Create(handle, this.MessageBase + message, (IntPtr)wParam, (IntPtr)lParam);
					window.WindowTarget.OnMessage(ref m);
				});
			}
		}

		/// <summary>Writes the project, or the image imageFile, to the selected drive's disc, or the project to isoFile.</summary>
		public bool Write(string isoFile, string imageFile)
		{
			Drive drive = isoFile == null ? this.Device : null;
			if (this.State != Idle)
			{
				return this.Fail(Busy, "Another operation is running");
			}
			if (isoFile == null && !(this.Ready(drive) && (drive.Writable || this.Fail(NotWritable, "The disc in drive " + drive.Letter + ": can't be written"))))
			{
				return false;
			}
			Stream image = this.Image(imageFile);
			if (image == null)
			{
				return false;
			}
			if (drive != null && this.ImageSize > drive.TotalBlocks - drive.UsedBlocks)
			{
				image.Dispose();
				return this.Fail(NoRoom, "The disc has no room for " + this.ImageSize + " blocks");
			}
			this.BlocksWritten = 0;
			return this.Start(Preparing, delegate { this.WriteJob(drive, isoFile, image); });
		}
		private void WriteJob(Drive drive, string isoFile, Stream image)
		{
			Exception error = null;
			string target = SourcePath(drive != null ? drive.DiscFile + ".part" : isoFile);
			try
			{
				using (image)
				using (Stream output = drive != null && this.TestWrite ? Stream.Null : new FileStream(target, FileMode.Create))
				{
					this.Step(Writing);
					this.Copy(image, output, drive == null ? 0 : drive.Speed(drive.WriteRequest));
				}
				if (drive != null)
				{
					// Closing the track and the disc are only fixed pauses in this stub.
					// PerformCloseTrackOnly is never read, and finalizing only marks the drive
					// file read-only, which Drive.Finalized then reports, where a real drive
					// closes the track and the session on the medium.
					this.Step(ClosingTrack);
					Thread.Sleep(300);
					if (this.FinalizeDisc)
					{
						this.Step(ClosingDisc);
						Thread.Sleep(300);
					}
					if (!this.TestWrite)
					{
						File.SetAttributes(drive.DiscFile, FileAttributes.Normal);
						File.Copy(target, drive.DiscFile, true);
						File.SetAttributes(drive.DiscFile, this.FinalizeDisc ? FileAttributes.ReadOnly : FileAttributes.Normal);
					}
				}
			}
			catch (Exception e)
			{
				error = e;
			}
			if (drive != null && File.Exists(target))
			{
				File.Delete(target);
			}
			this.Finish(error, 0, this.DeviceId, error != null ? 1 : 0);
		}
		private void Copy(Stream image, Stream output, int speed)
		{
			byte[] chunk = new byte[64 * 1024];
			Stopwatch clock = Stopwatch.StartNew();
			long done = 0, total = image.Length;
			int read;
			while ((read = image.Read(chunk, 0, chunk.Length)) > 0)
			{
				output.Write(chunk, 0, read);
				done += read;
				this.Pace(clock, done, speed);
				this.BlocksWritten = (int)(done / 2048);
				this.CachePosition = (int)Math.Min(this.CacheSize, total - done);
				this.BufferPosition = (int)Math.Min(BufferSize, (total - done) / 1024);
				this.WritingFile = this.FileAt(done - total);
				this.ReadingFile = this.FileAt(done + this.CachePosition - total);
			}
		}
		/// <summary>The project file at offset (from the image's end) as the file data lies at the image's end, or -1.</summary>
		private int FileAt(long offset)
		{
			for (int id = this.Entries.Count - 1; id >= 0 && offset < 0; id--)
			{
				offset += this.Entries[id].IsDirectory ? 0 : Blocks(this.Entries[id].Size) * 2048L;
				if (offset >= 0 && !this.Entries[id].IsDirectory)
				{
					return id;
				}
			}
			return -1;
		}

		public bool Erase(bool quick)
		{
			Drive drive = this.Device;
			if (!this.Ready(drive) || !(drive.Erasable || this.Fail(NotErasable, "The disc in drive " + drive.Letter + ": can't be erased")))
			{
				return false;
			}
			// A quick erase blanks the lead-in; a full one blanks what the disc holds as well.
			long bytes = (2250L + (quick ? 0 : drive.UsedBlocks)) * 2048;
			return this.Start(Erasing, delegate
			{
				Exception error = null;
				try
				{
					Stopwatch clock = Stopwatch.StartNew();
					for (long done = 0; done < bytes; done += 64 * 1024)
					{
						this.Pace(clock, done, drive.Speed(drive.WriteRequest));
					}
					File.SetAttributes(drive.DiscFile, FileAttributes.Normal);
					File.WriteAllBytes(drive.DiscFile, new byte[0]);
				}
				catch (Exception e)
				{
					error = e;
				}
				this.Finish(error, 1, this.DeviceId, error != null ? 1 : 0);
			});
		}

		/// <summary>Finds project files with the same content; the done event carries the bytes that references save.</summary>
		public bool GenerateSmartReferences()
		{
			List<Entry> files = this.DisableSmartReferences ? new List<Entry>() : this.Entries.FindAll(e => !e.IsDirectory);
			long total = 0;
			files.ForEach(e => total += e.Size);
			this.SmartSize = Blocks(total);
			this.SmartProgress = 0;
			return this.Start(GenSmartReferences, delegate
			{
				Exception error = null;
				long saved = 0, done = 0;
				try
				{
					HashSet<string> seen = new HashSet<string>();
					using (SHA1 sha = SHA1.Create())
					{
						foreach (Entry file in files)
						{
							using (Stream content = file.Open())
							{
								// Duplicates are only counted here. A reference made by
								// CreateSmartReference is still a separate entry that Layout
								// writes in full, so the saved bytes are reported but never taken
								// off the image.
								saved += seen.Add(file.Size + ":" + Convert.ToBase64String(sha.ComputeHash(content))) ? 0 : file.Size;
							}
							done += file.Size;
							this.SmartProgress = (int)(done / 2048);
							this.CheckAbort();
						}
					}
				}
				catch (Exception e)
				{
					error = e;
				}
				this.Finish(error, 2, error != null ? 1 : 0, (int)saved);
			});
		}

		/// <summary>Reads the disc back and compares each project file with its source.</summary>
		public bool Verify(bool stopOnMismatch, bool everyFile)
		{
			Drive drive = this.Device;
			if (!this.Ready(drive))
			{
				return false;
			}
			long total = 0;
			this.Entries.ForEach(e => total += e.IsDirectory ? 0 : e.Size);
			this.VerifySize = Blocks(total);
			this.VerifyProgress = 0;
			return this.Start(Verifying, delegate
			{
				Exception error = null;
				bool failed = false;
				try
				{
					using (Stream disc = drive.OpenDisc())
					{
						CDReader reader = disc == null ? null : new CDReader(disc, true, true);
						Stopwatch clock = Stopwatch.StartNew();
						long done = 0;
						for (int id = 0; id < this.Entries.Count && !(failed && stopOnMismatch); id++)
						{
							Entry entry = this.Entries[id];
							if (entry.IsDirectory)
							{
								continue;
							}
							bool same = reader != null && reader.FileExists(entry.DiscPath) && this.Same(reader.OpenFile(entry.DiscPath, FileMode.Open), entry, clock, ref done, drive.Speed(drive.ReadRequest));
							failed |= !same;
							if (!same || everyFile)
							{
								this.Post(3, this.DeviceId << 8 | (same ? 0 : 1), id);
							}
						}
					}
				}
				catch (Exception e)
				{
					error = e;
				}
				this.Finish(error, 3, this.DeviceId << 8 | (failed || error != null ? 1 : 0), -1);
			});
		}
		private bool Same(Stream onDisc, Entry entry, Stopwatch clock, ref long done, int speed)
		{
			byte[] a = new byte[64 * 1024], b = new byte[a.Length];
			using (onDisc)
			{
				Stream source;
				try
				{
					source = entry.Open();
				}
				catch (IOException)
				{
					return false;
				}
				using (source)
				{
					if (source.Length != onDisc.Length)
					{
						return false;
					}
					int read;
					while ((read = onDisc.Read(a, 0, a.Length)) > 0)
					{
						int got = 0;
						while (got < read)
						{
							got += source.Read(b, got, read - got);
						}
						for (int i = 0; i < read; i++)
						{
							if (a[i] != b[i])
							{
								return false;
							}
						}
						done += read;
						this.VerifyProgress = Math.Min(this.VerifySize, Blocks(done));
						this.Pace(clock, done, speed);
					}
				}
			}
			return true;
		}

		public void Abort()
		{
			if (this.State != Idle)
			{
				this.abort = true;
				this.State = Aborting;
			}
		}
	}
}
