/*
 * Catches unhandled exceptions and writes the exception text to a file under the user's
 * application data folder. It then zips that file with two other files and the startup log, and
 * lets the user pick through DialogCrash whether the archive is handed to MapiMailSender with two
 * recipients, copied to a chosen path, or only noted in the log. App_Startup has to run before
 * App_UnhandledException is attached; that handler calls ReportCrash and then ends the process.
 */
using System;
using System.Windows;
using System.IO;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public sealed partial class App : Application
    {
        public App()
        {
            StartupUri = new Uri(StringTable.ge(617571202), UriKind.Relative);
        }

        /// <summary>
        /// Subscribing at the AppDomain level means unhandled exceptions from any thread of the
        /// process reach App_UnhandledException, not only those on the UI dispatcher.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // Handler pour les exceptions non gérées
            AppDomain.CurrentDomain.UnhandledException += App_UnhandledException;
        }

        private static void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ReportCrash((Exception)e.ExceptionObject, string.Empty);
            // Ends the process with exit code 0 straight after the report instead of letting the
            // runtime terminate it for the unhandled exception.
            Environment.Exit(0);
        }

        public static void ReportCrash(Exception e, string user_message)
        {
            Variables_globales.AjouterLog(StringTable.ge(617570354), false); 
            // Everything below sits in one catch-all, so a failure while reporting is logged
            // instead of throwing again from inside the crash handler.
            try
            {
                SessionCleanup.FermerTousDriversUsbFtdi();

                String pathcrash = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + StringTable.ge(617570322);
                // Deleting first means the append-mode writer below leaves only this exception in
                // the file, not content from an earlier run.
                if (File.Exists(pathcrash))
                    File.Delete(pathcrash);
                StreamWriter log = new StreamWriter(pathcrash, true);
                log.WriteLine(e.ToString());
                log.Close();

                string pathzip = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + StringTable.ge(617570417);
                string pathzip2 = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + StringTable.ge(617570406);
                
                Ionic.Zip.ZipFile zipfile = new Ionic.Zip.ZipFile();
                try
                {
                    // The empty directory argument puts each file at the root of the archive; if
                    // adding or saving throws, the outer catch logs it and no dialog is shown.
                    zipfile.AddFile(pathzip + StringTable.ge(617570736), string.Empty);
                    zipfile.AddFile(Variables_globales.AppStartLogPath, string.Empty);
                    zipfile.AddFile(pathzip + StringTable.ge(617570731), string.Empty);
                    zipfile.Save(pathzip2);
                }
                finally
                {
                    if (zipfile != null)
                        ((IDisposable)zipfile).Dispose();
                }

                // The two temporary files are removed once zipped; the startup log at
                // AppStartLogPath and the archive at pathzip2 stay on disk.
                File.Delete(pathzip + StringTable.ge(617570736));
                File.Delete(pathzip + StringTable.ge(617570731));
                Variables_globales.AjouterLog(StringTable.ge(617570690), false);

                DialogCrash plaintes = new DialogCrash();
                bool senddata;
                try
                {
                    // ShowDialog returns a nullable bool; a null result makes .Value throw, and
                    // that, like any other dialog failure, lands in the catch and defaults to
                    // sending.
                    senddata = plaintes.ShowDialog().Value;
                }
                catch
                {
                    senddata = true;
                }

                if (senddata)
                {
                    MapiMailSender courriel = new MapiMailSender();
                    courriel.AddAttachment(pathzip2);
                    courriel.AddTo(StringTable.ge(617570793));
                    courriel.AddTo(StringTable.ge(617570757));
                    courriel.SendMail(StringTable.ge(617570594), StringTable.ge(617570571));
                    Variables_globales.AjouterLog(StringTable.ge(617570989), false);
                }
                else if ((plaintes.SelectedAction == 1))
                {
                    // SelectedAction 1 only offers a copy of the archive; cancelling the save
                    // dialog skips the copy but the outcome is still logged below.
                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    saveFileDialog.Filter = StringTable.ge(617571042); 
                    saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    saveFileDialog.Title = StringTable.ge(617571037);
                    saveFileDialog.FileName = StringTable.ge(617570860);
                    if (saveFileDialog.ShowDialog() == true)
                        File.Copy(pathzip2, saveFileDialog.FileName, true);
                    Variables_globales.AjouterLog(StringTable.ge(617570931), false);
                }
                else
                    Variables_globales.AjouterLog(StringTable.ge(617570911), false);
            }
            catch
            {
                Variables_globales.AjouterLog(StringTable.ge(617571239), false);
            }
        }
    }
}
