using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DiscUtils.Iso9660;

// The stand-in drives are found through one environment variable, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>A folder of stand-in drives ("E-CDR" is drive E: holding a blank CD-R) set as MCDB_DRIVES.</summary>
	internal sealed class Drives : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "mcdb-" + Guid.NewGuid().ToString("N"));

		public Drives(params string[] discs)
		{
			Directory.CreateDirectory(Path.Combine(this.Folder, "src"));
			foreach (string disc in discs)
			{
				File.WriteAllBytes(this.Disc(disc), new byte[0]);
			}
			Environment.SetEnvironmentVariable("MCDB_DRIVES", this.Folder);
		}

		public string Disc(string name)
		{
			return Path.Combine(this.Folder, name + ".iso");
		}

		/// <summary>Writes a source file under src/ and returns its path.</summary>
		public string Source(string name, string text)
		{
			string path = Path.Combine(this.Folder, "src", name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>The files of an ISO 9660 image, by path, with their text.</summary>
		public static Dictionary<string, string> Read(string image)
		{
			Dictionary<string, string> files = new Dictionary<string, string>();
			using (FileStream stream = File.OpenRead(image))
			{
				CDReader reader = new CDReader(stream, true, true);
				foreach (string file in reader.GetFiles("", "*.*", SearchOption.AllDirectories))
				{
					using (StreamReader text = new StreamReader(reader.OpenFile(file, FileMode.Open)))
					{
						files["\\" + file.TrimStart('\\')] = text.ReadToEnd();
					}
				}
			}
			return files;
		}

		/// <summary>Pumps the window messages until done() holds.</summary>
		public static void Until(Func<bool> done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				if (clock.Elapsed.TotalSeconds > 60)
				{
					throw new TimeoutException();
				}
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>Answers the next modal dialog: types text as the file name (when given), then accepts.</summary>
		public static void Answer(string text)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += delegate
			{
				foreach (Form dialog in new ArrayList(Application.OpenForms))
				{
					if (dialog.Modal)
					{
						timer.Dispose();
						foreach (Control control in dialog.Controls)
						{
							if (text != null && control.GetType() == typeof(ComboBox) && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown)
							{
								control.Text = text;
							}
						}
						((Button)dialog.AcceptButton).PerformClick();
					}
				}
			};
			timer.Start();
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("MCDB_DRIVES", null);
			foreach (string file in Directory.GetFiles(this.Folder))
			{
				File.SetAttributes(file, FileAttributes.Normal);
			}
			Directory.Delete(this.Folder, true);
		}
	}
}
