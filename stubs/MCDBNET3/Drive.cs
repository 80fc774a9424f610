// Stand-in for an optical drive, not a real device (see README.md). A drive is a file
// "<letter>-<medium>.iso" in the folder named by MCDB_DRIVES; the file is the disc's content
// (empty: blank) and a read-only file is a finalized disc.
using System;
using System.Collections.Generic;
using System.IO;

namespace MCDBNET3
{
	internal class Drive
	{
		// Same order as LorbeZo.MediumTypes: DiscIs returns the index.
		private static readonly string[] MediumNames = { "UNKNOWN", "CDROM", "CDR", "CDRW", "DVDROM", "DVDR", "DVDRAM", "DVDRW", "DVDRWRO", "DVDRWSR", "DVDPLUSRW", "DVDPLUSR", "DVDPLUSRDL", "DVDPLUSRWDL", "DVDRDL", "BDROM", "BDRSR", "BDRRR", "BDRE", "HDDVDROM", "HDDVDR", "HDDVDRAM", "DDCDROM", "DDCDR", "DDCDRW" };
		private static readonly int[] WritesMedia = { 2, 3, 5, 6, 7, 8, 9, 10, 11, 12, 14 };
		private static readonly int[] RewritableMedia = { 3, 6, 7, 8, 9, 10, 13, 18, 21, 24 };
		private static readonly int[] CdSpeeds = { 4, 8, 16, 24, 32, 40 };
		private static readonly int[] DvdSpeeds = { 2, 4, 8 };
		// Drives are kept by file, so the tray, the lock and the speeds outlive a rescan.
		private static readonly Dictionary<string, Drive> known = new Dictionary<string, Drive>();

		public readonly string DiscFile;
		public readonly char Letter;
		private readonly int medium;
		public bool TrayOpen;
		public bool Locked;
		public int ReadRequest = ushort.MaxValue;
		public int WriteRequest = ushort.MaxValue;

		private Drive(string discFile, char letter, int medium)
		{
			this.DiscFile = discFile;
			this.Letter = letter;
			this.medium = medium;
		}

		public static List<Drive> Scan()
		{
			List<Drive> drives = new List<Drive>();
			string folder = Environment.GetEnvironmentVariable("MCDB_DRIVES");
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
			{
				return drives;
			}
			string[] files = Directory.GetFiles(folder, "?-*.iso");
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			lock (known)
			{
				foreach (string file in files)
				{
					string name = Path.GetFileNameWithoutExtension(file);
					int medium = Array.IndexOf(MediumNames, name.Substring(2).ToUpperInvariant());
					if (medium < 0)
					{
						continue;
					}
					Drive drive;
					if (!known.TryGetValue(file, out drive))
					{
						known[file] = drive = new Drive(file, char.ToUpperInvariant(name[0]), medium);
					}
					drives.Add(drive);
				}
			}
			return drives;
		}

		public int DiscIs
		{
			get { return this.TrayOpen ? 0 : this.medium; }
		}
		public string Name
		{
			get { return this.Letter + ": " + MediumNames[this.DiscIs]; }
		}
		public bool Ready
		{
			get { return this.DiscIs != 0; }
		}
		public bool Finalized
		{
			get { return (File.GetAttributes(this.DiscFile) & FileAttributes.ReadOnly) != 0; }
		}
		public bool Erasable
		{
			get { return this.Ready && Array.IndexOf(WritesMedia, this.medium) >= 0 && Array.IndexOf(RewritableMedia, this.medium) >= 0; }
		}
		public bool Writable
		{
			get { return this.Ready && Array.IndexOf(WritesMedia, this.medium) >= 0 && (this.Erasable || !this.Finalized); }
		}
		public int TotalBlocks
		{
			get
			{
				int m = this.DiscIs;
				return m == 0 || m > 14 ? 0 : m < 4 ? 359847 : m >= 12 ? 4173824 : 2295104;
			}
		}
		public int UsedBlocks
		{
			get { return this.Ready ? Burner.Blocks(new FileInfo(this.DiscFile).Length) : 0; }
		}
		public static bool Can(int capability)
		{
			// Reads and writes CD-R/RW and DVD±R/RW/RAM and DVD±R DL, no BD or HD DVD; test write
			// and underrun protection.
			return (capability >= 1 && capability <= 8) || (capability >= 21 && capability <= 28) || capability == 41 || capability == 42;
		}

		// Speeds in KB/s: 1x is 176.4 KB/s for CD media and 1385 KB/s for DVD media.
		private int[] Speeds
		{
			get
			{
				bool cd = this.DiscIs < 4;
				int[] factors = cd ? CdSpeeds : DvdSpeeds;
				int[] speeds = new int[factors.Length];
				for (int i = 0; i < factors.Length; i++)
				{
					speeds[i] = (int)Math.Round(factors[i] * (cd ? 176.4 : 1385.0));
				}
				return speeds;
			}
		}
		public int MaxSpeed
		{
			get { return this.Speed(int.MaxValue); }
		}
		/// <summary>The highest supported speed not above the request, else the lowest.</summary>
		public int Speed(int request)
		{
			int[] speeds = this.Speeds;
			int chosen = speeds[0];
			foreach (int speed in speeds)
			{
				if (speed <= request)
				{
					chosen = speed;
				}
			}
			return chosen;
		}

		public string VolumeLabel()
		{
			using (Stream disc = this.OpenDisc())
			{
				return disc == null ? "" : new DiscUtils.Iso9660.CDReader(disc, true, true).VolumeLabel;
			}
		}
		/// <summary>The disc's content; null for a blank disc or an empty tray.</summary>
		public Stream OpenDisc()
		{
			return this.UsedBlocks == 0 ? null : File.OpenRead(this.DiscFile);
		}
	}
}
