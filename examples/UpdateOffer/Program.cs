using System;
using System.Windows.Forms;
using TalveTixDLL;

namespace UpdateOffer
{
    /// <summary>
    /// Example caller of TalveTixDLL: plays the part of an installed program, which shows a notice
    /// once a day and offers the update of the item named by its argument (e.g. TorriNor2026).
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (InstallData.ShouldShowWarningToday())
            {
                MessageBox.Show("Aviso do dia: verifique as novidades do TorriNor.", "Aviso");
                InstallData.RecordWarningShown();
            }

            var item = (ItemToInstall)Enum.Parse(typeof(ItemToInstall), args[0], true);
            Console.WriteLine("InstalarNovaVersao(" + item + ") = " + InstallData.InstalarNovaVersao(item));
        }
    }
}
