/*
 * Runs ConsoleApplication1.exe under mono as a child process and checks its combined console
 * output and, after a burn, the disc image it wrote. Run is shared by both tests; it hands the
 * drive folder over through MCDB_DRIVES, and a null Drives leaves that variable empty so the
 * program finds no drive.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
	/// <summary>ConsoleApplication1 as a user runs it: mono, from a folder holding c:/autoexec.bat.</summary>
	public class ConsoleTests
	{
		private static string Run(Drives drives, string folder)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ConsoleApplication1.exe"))
			{
				WorkingDirectory = folder,
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			// MONO_IOMAP=all lets mono resolve the program's backslash and mixed-case paths on a
			// case-sensitive file system.
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			start.EnvironmentVariables["MCDB_DRIVES"] = drives == null ? "" : drives.Folder;
			using (Process process = Process.Start(start))
			{
				// One line is written to standard input before any output is read, so a line read
				// by the program returns instead of blocking.
				process.StandardInput.WriteLine();
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				// WaitForExit returns false after 60 seconds, which fails the test rather than
				// leaving it hanging.
				Assert.True(process.WaitForExit(60000));
				return output;
			}
		}

		[Fact]
		public void BurnsAutoexecBatOntoABlankCDR()
		{
			using (Drives drives = new Drives("E-CDR"))
			{
				drives.Source(Path.Combine("c:", "autoexec.bat"), "@echo off\r\n");
				string output = Run(drives, Path.Combine(drives.Folder, "src"));
				Assert.Contains("Version 3.0", output);
				Assert.Contains(">>> MCDBN State : ", output);
				Assert.Contains("Burning Done", output);
				Assert.Equal("@echo off\r\n", Drives.Read(drives.Disc("E-CDR"))["\\autoexec.bat"]);
			}
		}

		[Fact]
		public void WithoutADriveTheBurnStartFailsWithTheEngineError()
		{
			string output = Run(null, Path.GetTempPath());
			Assert.Contains("!!! Burn start failed No device is selected", output);
			Assert.DoesNotContain("Burning Done", output);
		}
	}
}
