/*
 * With no arguments, opens the installer window; otherwise installs or updates the single item
 * named by the first argument, matched case-insensitively, and exits without opening the form.
 */
using System;
using System.Windows.Forms;
using TalveTixDLL;

namespace TalveTix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // This must be called before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 0)
            {
                Application.Run(new Form1());
            }
            else
            {
                // Only the first argument is read, and lowercasing makes "TsConnect" equal to
                // "tsconnect".
                string arg = args[0].ToLowerInvariant();

                // An argument that matches no case installs nothing, and the program just ends.
                switch (arg)
                {
                    case "torrinor":
                    case "torrinor2025":
                        InstallData.InstallOrUpdate(ItemToInstall.TorriNor2025);
                        break;
                    case "tsconnect":
                    case "tsconnect2025":
                        InstallData.InstallOrUpdate(ItemToInstall.TsConnect);
                        break;
                    // These names map to TorriNorScript.
                    case "tsteelscript":
                    case "tsteelscript2025":
                    case "torrinorscript2025":
                        InstallData.InstallOrUpdate(ItemToInstall.TorriNorScript);
                        break;
                    // TorriNor2026 can only be chosen here, since the form has no checkbox for it.
                    case "torrinor2026":
                        InstallData.InstallOrUpdate(ItemToInstall.TorriNor2026);
                        break;
                    case "teklaconnect":
                        InstallData.InstallOrUpdate(ItemToInstall.TeklaConnect);
                        break;
                }
            }
        }

    }

}
