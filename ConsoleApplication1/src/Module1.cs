/*
 * Burns one file to a disc on the first device, then polls the component's state once a second and
 * prints a label for it until it reports Idle. Setup runs in this order: enable events, select the
 * device, clear the file list, add the file, call Prepare, then start Burn.
 */
using System;

namespace ConsoleApplication1
{
    internal sealed class Module1
    {
        internal static LorbeZo.MCDBControl MCDBControl1;

        public static void Main()
        {
            // Each label is picked by the integer value of State(), so its position has to match
            // that state's value. Trailing spaces let a shorter label cover a longer one printed
            // on the same line.
            String[] DriveStates = { 
                    "Idle                   ", 
                    "Writing/Burning ...    ", 
                    "Erasing Disc           ", 
                    "Background Formating   ", 
                    "Closing Track          ", 
                    "Preparing              ", 
                    "Aborting               ", 
                    "Importing Session      ", 
                    "Burn Error, Aborting   ", 
                    "Verifying              ", 
                    "Closing Disc          ", 
                    "Generating Smart References" };

            MCDBControl1 = new LorbeZo.MCDBControl();
            MCDBControl1.EnableConsoleEvents();
            MCDBControl1.SelectDevice(0);

            MCDBControl1.ClearAll();
            MCDBControl1.InsertFile("\\", @"c:\autoexec.bat");
            MCDBControl1.Prepare();

            Console.WriteLine("Magic CD/DVD Burner (.NET), Version " + MCDBControl1.MCDBVersion);

            // If the burn fails to start, the error text is shown and the app ends after Enter.
            // The polling loop below therefore runs only after a successful start.
            if (MCDBControl1.Burn() == true) //***** Start Burn *********
            {
                Console.WriteLine(">>> Burning files ... Please wait ...");
            }
            else
            {
                Console.WriteLine("!!! Burn start failed "
                    + MCDBControl1.ErrorString() + Environment.NewLine
                    + "Press <Enter> to Exit");
                Console.ReadLine();
                Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
            }

            // The leading \r returns to the start of the line, so each once-a-second status
            // overwrites the previous one.
            while (MCDBControl1.State() != LorbeZo.ComponentStates.Idle)
            {
                Console.Write("\r>>> MCDBN State : " + DriveStates[(int)MCDBControl1.State()]);
                System.Threading.Thread.Sleep(1000);
            }

            Console.Write("\r>>> Burning Done, Press <Enter> to Exit                      ");
            Console.ReadLine();
        }
    }
}
