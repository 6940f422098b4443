using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO.Ports;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Threading;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour UsbEtape4.xaml
    /// </summary>
    public partial class UsbEtape4 : System.Windows.Controls.Page
    {
        BackgroundWorker ConnectTaskWork;
        bool bConnectOk = false;
        delegate void connectcallback(Control pCtrl, string pVal);
        public UsbEtape4()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ConnectTaskWork = new BackgroundWorker();
            ConnectTaskWork.DoWork += new DoWorkEventHandler(ConnectTaskWork_DoWork);
            ConnectTaskWork.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ConnectTaskWork_RunWorkerCompleted);
            // Connection runs on a worker thread; labels are updated through Dispatcher.Invoke.
            ConnectTaskWork.RunWorkerAsync();
        }
        private void ConnectTaskWork_DoWork(object sender, DoWorkEventArgs e)
        {
            connectcallback d = new connectcallback(SetControleText);
            Dispatcher.Invoke(d, new object[] { ConnectTxtlbl, SoftString.conf.akh });
            // début de connection
            int iError = ReadRegConf();
            if (iError != 0)
            {
                SendBaudrateToConnect(iError);
                if (ConnectToDevice())
                {
                    bConnectOk = true;
                    VarGlobSave.SendMessageDebug(SoftString.conf.aki + iError.ToString() + SoftString.conf.alg);
                    Dispatcher.Invoke(d, new object[] { ConnectTxtlbl, SoftString.conf.aki + iError.ToString() + SoftString.conf.alg });
                    return;
                }
                else
                {
                    VarGlobSave.SendMessageDebug(SoftString.conf.ami + iError.ToString() + SoftString.conf.amk);
                    // Closes the failed link and waits a second before the scan reopens the port.
                    VarGlobSave.cmndlink.Close();
                    System.Threading.Thread.Sleep(1000);
                }
            }
            else
            {
                VarGlobSave.SendMessageDebug(SoftString.conf.apw);
            }
            // Scan les baudrate possible
            int i = 0;
            // Tries each BaudRateToTest entry in order, stopping at the first that answers.
            // Between failures the link is closed and the loop waits one second.
            while (true)
            {
                SendBaudrateToConnect(VarGlobSave.BaudRateToTest[i]);
                if (ConnectToDevice())
                {
                    bConnectOk = true;
                    VarGlobSave.SendMessageDebug(SoftString.conf.aki + VarGlobSave.BaudRateToTest[i].ToString() + SoftString.conf.alg);
                    Dispatcher.Invoke(d, new object[] { ConnectTxtlbl, SoftString.conf.aki + VarGlobSave.BaudRateToTest[i].ToString() + SoftString.conf.alg });
                    //  connectok
                    SendBaudrateToSave(VarGlobSave.BaudRateEncour);
                    VarGlobSave.SendMessageDebug(SoftString.conf.aml + VarGlobSave.BaudRateEncour.ToString());
                    return;
                }
                if (i >= VarGlobSave.BaudRateToTest.Length - 1)
                {
                    break;
                }
                VarGlobSave.SendMessageDebug(SoftString.conf.amj + VarGlobSave.BaudRateToTest[i].ToString() + SoftString.conf.amk);
                VarGlobSave.cmndlink.Close();
                System.Threading.Thread.Sleep(1000);
                i++;
            }
            // not ok
            VarGlobSave.SendMessageDebug(SoftString.conf.amj + VarGlobSave.BaudRateToTest[i].ToString() + SoftString.conf.amk);
            VarGlobSave.SendMessageDebug(SoftString.conf.amd);
            // Stores 0 so the next run skips the stored-rate attempt and scans again.
            SendBaudrateToSave(0);
            MessageBox.Show(SoftString.conf.alz, SoftString.conf.ina, MessageBoxButton.OK, MessageBoxImage.Hand);
            VarGlobSave.ExitApp = false;
            Dispatcher.Invoke(new Action(System.Windows.Application.Current.Shutdown));
        }
        private void ConnectTaskWork_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // fin de connection

            ConnectTxtlbl.Content = SoftString.conf.amo;
            // Sans réponse de l'interface, l'arrêt est déjà demandé : on ne va pas plus loin.
            if (!bConnectOk)
                return;
            ConnectEtape1 nextpage = new ConnectEtape1();
            this.NavigationService.Navigate(nextpage);
        }
        private void SetControleText(Control pCtrl, string pVal)
        {
            (pCtrl as Label).Content = pVal;
        }
        private void SendBaudrateToConnect(int pBaudrate)
        {
            VarGlobSave.BaudRateEncour = pBaudrate;
            try
            {
                // An open failure shows the error and requests shutdown, but execution continues
                // into ConnectToDevice.
                VarGlobSave.cmndlink.Open(VarGlobSave.PortNameSave, pBaudrate);
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, SoftString.conf.ini, MessageBoxButton.OK, MessageBoxImage.Hand);
                VarGlobSave.ExitApp = false;
                Dispatcher.Invoke(new Action(System.Windows.Application.Current.Shutdown));
            }
        }
        private bool ConnectToDevice()
        {
            try
            {
                // inb goes from 1 while below 3, giving two send/receive attempts per baud rate.
                int inb = 1;
                connectcallback d = new connectcallback(SetControleText);
                Dispatcher.Invoke(d, new object[] { ConnectTxtlbl, SoftString.conf.aii + VarGlobSave.BaudRateEncour.ToString() + SoftString.conf.alg });
                do
                {
                    VarGlobSave.cmndlink.Send(SoftString.conf.ain);
                    VarGlobSave.SendMessageDebug(SoftString.conf.ain);

                    // Reset before every receive because the call takes it by ref and may change
                    // it.
                    VarGlobSave.pLength2 = 2;
                    VarGlobSave.ConfigGetted = VarGlobSave.cmndlink.Receive(out VarGlobSave.rConfigTable2, ref VarGlobSave.pLength2, 3000);
                    VarGlobSave.SendMessageDebug(SoftString.conf.aio + VarGlobSave.ConfigGetted.ToString());
                    VarGlobSave.SendMessageDebug(SoftString.conf.aip + VarGlobSave.pLength2.ToString());
                    for (long i = 0; i < VarGlobSave.pLength2; i++)
                    {
                        VarGlobSave.SendMessageDebug(SoftString.conf.aik + i.ToString() + SoftString.conf.amn + VarGlobSave.rConfigTable2[i].Code.ToString() + SoftString.conf.ild + VarGlobSave.rConfigTable2[i].Text);
                    }
                    // A zero result counts as an answer: the rate is saved and the adapter queried
                    // before reporting success.
                    if (VarGlobSave.ConfigGetted == 0)
                    {
                        SendBaudrateToSave(VarGlobSave.BaudRateEncour);
                        EndOfConnection();
                        return true;
                    }
                    inb++;
                } while (inb < 3);
                // Any exception, including from Send or Receive, counts as no answer at this rate.
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Fonctions protected
        /// </summary>
        /// <returns>Taux de transmission dans la Base de registre</returns>
        protected int ReadRegConf()
        {
            int iRetbr = 0;

            RegistryKey lm = Registry.CurrentUser; // définir le RegisterKey de CurrentUser
            try
            {
                // A missing key makes OpenSubKey return null and throw here. A missing value gives
                // null, which Convert.ToInt32 turns into 0.
                iRetbr = System.Convert.ToInt32(lm.OpenSubKey(SoftString.conf.dblp, true).GetValue(SoftString.conf.imp));
            }
            catch
            {
                iRetbr = 0;
            }

            return iRetbr;
        }

        protected void SendBaudrateToSave(int pBaudrate)
        {
            // Sauvegarde du taux de transmission
            RegistryKey lm = Registry.CurrentUser; // définir le RegisterKey de CurrentUser
            RegistryKey lmkey = lm.OpenSubKey(SoftString.conf.dblp, true); // définir le chemin de la Key en mode écriture
            if (lmkey == null)
                lmkey = lm.CreateSubKey(SoftString.conf.dblp);
            // Stored as a string; ReadRegConf parses it back with Convert.ToInt32.
            lmkey.SetValue(SoftString.conf.imp, pBaudrate.ToString()); // enregistre la valeur
        }

        protected void EndOfConnection()
        {
            // Recuperation des param du VECU
            VarGlobSave.bOBDLink_CAN = false;
            VarGlobSave.bKLine_CAN = false;
            VarGlobSave.cmndlink.Send(SoftString.conf.ala);
            VarGlobSave.GenFctDBG_Val(SoftString.conf.ala, true);

            VarGlobSave.pLength2 = 2;
            VarGlobSave.ConfigGetted = VarGlobSave.cmndlink.Receive(out VarGlobSave.rConfigTable2, ref VarGlobSave.pLength2, VarGlobSave.Timeout);
            VarGlobSave.SendMessageDebug(SoftString.conf.aio + VarGlobSave.ConfigGetted.ToString());
            VarGlobSave.SendMessageDebug(SoftString.conf.aip + VarGlobSave.pLength2.ToString());
            for (long i = 0; i < VarGlobSave.pLength2; i++)
            {
                VarGlobSave.GenFctDBG_Val(SoftString.conf.aik + i.ToString() + SoftString.conf.amn + VarGlobSave.rConfigTable2[i].Code.ToString() + SoftString.conf.ild + VarGlobSave.rConfigTable2[i].Text, true);
                // Any entry containing conf.ale sets the CAN flag and triggers the conf.amh query.
                if (VarGlobSave.rConfigTable2[i].Text.Contains(SoftString.conf.ale))
                {
                    VarGlobSave.SendMessageDebug(SoftString.conf.amg);
                    VarGlobSave.SendMessageDebug(SoftString.conf.alu);
                    VarGlobSave.SendMessageDebug(SoftString.conf.amg);
                    VarGlobSave.bOBDLink_CAN = true;
                    // Recuperaion des noms des 2 boitiers virtuel possible à ce stade
                    VarGlobSave.cmndlink.Send(SoftString.conf.amh);
                    VarGlobSave.GenFctDBG_Val(SoftString.conf.amh, true);

                    VarGlobSave.pLength2 = 2;
                    VarGlobSave.ConfigGetted = VarGlobSave.cmndlink.Receive(out VarGlobSave.rConfigTable2, ref VarGlobSave.pLength2, VarGlobSave.Timeout);
                    // Reuses the outer index and replaces rConfigTable2. After this loop i equals
                    // the new length, so the outer loop ends after the first matching entry.
                    i = 0;
                    while (i < VarGlobSave.pLength2)
                    {
                        if (VarGlobSave.rConfigTable2[i].Text.Contains(SoftString.conf.ang))
                        {
                            // Set if any entry of the second reply contains conf.ang.
                            VarGlobSave.bKLine_CAN = true;
                        }
                        i++;
                    }
                    if (VarGlobSave.bKLine_CAN)
                    {
                        VarGlobSave.SendMessageDebug(SoftString.conf.alt);
                        VarGlobSave.SendMessageDebug(SoftString.conf.ama);
                        VarGlobSave.SendMessageDebug(SoftString.conf.alt);
                    }
                    else
                    {
                        VarGlobSave.SendMessageDebug(SoftString.conf.amb);
                        VarGlobSave.SendMessageDebug(SoftString.conf.ald);
                        VarGlobSave.SendMessageDebug(SoftString.conf.alf);
                    }
                }
            }
            if (!VarGlobSave.bOBDLink_CAN)
            {
                VarGlobSave.SendMessageDebug(SoftString.conf.amg);
                VarGlobSave.SendMessageDebug(SoftString.conf.als);
                VarGlobSave.SendMessageDebug(SoftString.conf.amg);
            }
            // Enregistrement valeur detectée
            RegistryKey lm = Registry.CurrentUser; // définir le RegisterKey de CurrentUser
            RegistryKey lmkey = lm.OpenSubKey(SoftString.conf.dblp, true); // définir le chemin de la Key en mode écriture
            if (lmkey == null)
                lmkey = lm.CreateSubKey(SoftString.conf.dblp);
            // Saved as "True" or "False" from bool.ToString.
            lmkey.SetValue(SoftString.conf.alc, VarGlobSave.bOBDLink_CAN.ToString()); // enregistre la valeur
        }
    }
}
