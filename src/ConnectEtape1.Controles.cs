/*
 * Builds a small page in code and holds the vehicle-link routines behind it. Each routine writes a
 * running log through Variables_globales.ajouter_texte_infos_clipboard and shares its state
 * through static Variables_globales fields, never through fields of this page.
 * RunDiagnosticSequence uses the J2534 pass-thru channel ids already stored in Variables_globales:
 * it sets a flow-control filter, sends one request and reads the reply. ProbeEcuResponse does a
 * similar exchange through CanAdapter. Both need mon_prefixe_from_dongle to be set first.
 * LoadSavedProtocol and SaveProtocol keep the chosen protocol in the current user's registry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Data;
using HtmlAgilityPack;
using Microsoft.Win32;
using ObdDiagScanWpf.Properties;

namespace ObdDiagScanWpf
{
    public sealed partial class ConnectEtape1 : System.Windows.Controls.Page
    {
        private delegate void ControlMessageAction(Control control, string text);

        private delegate void BusyFlagUpdate(bool busy);

        /// <summary>
        /// Builds the page once: the componentLoaded guard turns later calls into no-ops, so
        /// handlers are not attached twice. The five controls stack vertically in the order they
        /// are added. Loading the page runs OnConnectClicked, and the button runs
        /// OnConnectClicked2.
        /// </summary>
        public void InitializeComponent()
        {
            if (componentLoaded)
            {
                return;
            }
            componentLoaded = true;

            Loaded += OnConnectClicked;

            TitleLabel = new Label();
            StatusImage = new Image();
            StatusLabel = new Label();
            ActionButton = new Button();
            ActionButton.Click += OnConnectClicked2;
            HintLabel = new Label();

            StackPanel panel = new StackPanel();
            panel.Children.Add(TitleLabel);
            panel.Children.Add(StatusImage);
            panel.Children.Add(StatusLabel);
            panel.Children.Add(ActionButton);
            panel.Children.Add(HintLabel);
            Content = panel;
        }

        /// <summary>
        /// Runs one request/response exchange on the J2534 channel in this order: clear filters and
        /// buffers, install a flow-control filter, clear the buffers again, write one frame, then
        /// read up to three times. A failed step is only logged and the sequence carries on, so
        /// later steps still run after an earlier error.
        /// </summary>
        public void RunDiagnosticSequence()
        {
            String str1;
            UInt32 Res;
            UInt32 NumMsgs;
            int i = 0; // init compteur boucle
            string[] octets;

            // All three messages are built with the same 4128 capacity argument; only the first
            // four data bytes of each are filled for the filter.
            WrapperGodiagJ2534.PASSTHRU_MSG TxMsg = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            WrapperGodiagJ2534.PASSTHRU_MSG FCMsg_TxMsg = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            WrapperGodiagJ2534.PASSTHRU_MSG FCMsg_MaskMsg = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
                
            // purge bus
            Res = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.p_mon_Id_channel);
            if (Res != 0)
            {
                Variables_globales.ajouter_texte_infos_clipboard(
                    "Erreur WrapperGodiagJ2534.IOCTL_CLEAR_RX_BUFFER p_mon_Id_channel_can : " + "0x" + Res.ToString("X") + " \t: " + ((WrapperGodiagJ2534.ErrorCode)Res).ToString(), false
                    );
            }
            Variables_globales.ajouter_texte_infos_clipboard("P Host ECU IOCTL_CLEAR_RX_BUFFER p_mon_Id_channel_can  ok", false);
            Res = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.p_mon_Id_channel_can);
            if (Res != 0)
            {
                Variables_globales.ajouter_texte_infos_clipboard(
                    "Erreur WrapperGodiagJ2534.IOCTL_CLEAR_TX_BUFFER p_mon_Id_channel_can : " + "0x" + Res.ToString("X") + " \t: " + ((WrapperGodiagJ2534.ErrorCode)Res).ToString(), false
                    );
            }
            else
            {
                Variables_globales.ajouter_texte_infos_clipboard("P Host ECU IOCTL_CLEAR_TX_BUFFER p_mon_Id_channel_can  ok", false);
            }
            Res = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.p_mon_Id_channel_can);
            if (Res != 0)
            {
                Variables_globales.ajouter_texte_infos_clipboard(
                    "Erreur WrapperGodiagJ2534.PassThruDisconnect p_mon_Id_channel_can : " + "0x" + Res.ToString("X") + " \t: " + ((WrapperGodiagJ2534.ErrorCode)Res).ToString(), false
                    );
            }
            else
            {
                Variables_globales.ajouter_texte_infos_clipboard("P Host ECU PassThruDisconnect p_mon_Id_channel_can  ok", false);
            }

            // masque filtre
            TxMsg.ProtocolID = 6;
            TxMsg.RxStatus = 0x00000000;
            TxMsg.TxFlags = 0x140;
            TxMsg.Timestamp = 0;
            TxMsg.DataSize = 4;
            TxMsg.ExtraDataIndex = 0;
            TxMsg.Data[0] = 0xFF;
            TxMsg.Data[1] = 0xFE;
            TxMsg.Data[2] = 0xFF;
            TxMsg.Data[3] = 0xFF;

            // pattern
            FCMsg_MaskMsg.ProtocolID = 6;
            FCMsg_MaskMsg.RxStatus = 0x00000000;
            FCMsg_MaskMsg.TxFlags = 0x140;
            FCMsg_MaskMsg.Timestamp = 0;
            FCMsg_MaskMsg.DataSize = 4;
            FCMsg_MaskMsg.ExtraDataIndex = 0;
            FCMsg_MaskMsg.Data[0] = 0x18;
            FCMsg_MaskMsg.Data[1] = 0xDB;
            FCMsg_MaskMsg.Data[2] = 0xF1;
            // The last pattern byte comes from the dongle prefix, so the filter follows whatever
            // prefix was configured. A prefix string that ConvertStringToInt cannot handle stops
            // the method here, because nothing in this method catches exceptions.
            FCMsg_MaskMsg.Data[3] = (byte)Variables_globales.ConvertStringToInt(Variables_globales.mon_prefixe_from_dongle);

            //flow control tx
            FCMsg_TxMsg.ProtocolID = 6;
            FCMsg_TxMsg.RxStatus = 0x00000000;
            FCMsg_TxMsg.TxFlags = 0x140;
            FCMsg_TxMsg.Timestamp = 0;
            FCMsg_TxMsg.DataSize = 4;
            FCMsg_TxMsg.ExtraDataIndex = 0;
            FCMsg_TxMsg.Data[0] = 0x18;
            FCMsg_TxMsg.Data[1] = 0xDB;
            FCMsg_TxMsg.Data[2] = 0x33;
            FCMsg_TxMsg.Data[3] = 0xF1;

            // Set before the filter call so that the success log below shows this text in place of
            // a request description.
            Variables_globales.mon_pc_can_req = "Aucun";

            // The three messages are passed in the order TxMsg, FCMsg_MaskMsg, FCMsg_TxMsg, which
            // matches the mask, pattern and flow-control comments above. The filter id returned
            // goes into the shared Variables_globales.FilterID.
            Res = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.p_mon_Id_channel_can, WrapperGodiagJ2534.FLOW_CONTROL_FILTER, TxMsg, FCMsg_MaskMsg, FCMsg_TxMsg, out Variables_globales.FilterID);
            if (Res != 0)
            {
                Variables_globales.ajouter_texte_infos_clipboard(
                   "Erreur WrapperGodiagJ2534.PassThruStartMsgFilter  : " + "0x" + Res.ToString("X") + " \t: " + ((WrapperGodiagJ2534.ErrorCode)Res).ToString(), false
                   );
            }
            else
            {
                Variables_globales.ajouter_texte_infos_clipboard(
                    "P Host ECU filtre " + Variables_globales.mon_pc_can_req + " / " + Variables_globales.mon_prefixe_from_dongle + " ok", false
                    );
                Variables_globales.ajouter_texte_infos_clipboard(
                    "P Host ECU FilterID :  " + Variables_globales.FilterID.ToString(), false
                    );
            }
            
            // Clearing again after the filter is installed drops anything queued or received while
            // the filter was being set up, so the first read below sees only traffic that comes
            // after the request.
            Res = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.p_mon_Id_channel_can);
            if (Res != 0)
            {
                Variables_globales.ajouter_texte_infos_clipboard(
                    "Erreur WrapperGodiagJ2534.IOCTL_CLEAR_TX_BUFFER p_mon_Id_channel_can : " + "0x" + Res.ToString("X") + " \t: " + ((WrapperGodiagJ2534.ErrorCode)Res).ToString(), false
                    );
            }
            else
            {
                Variables_globales.ajouter_texte_infos_clipboard("P Host ECU IOCTL_CLEAR_TX_BUFFER p_mon_Id_channel_can  ok", false);
            }
            Res = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.p_mon_Id_channel_can);
            if (Res != 0)
            {
                Variables_globales.ajouter_texte_infos_clipboard(
                    "Erreur WrapperGodiagJ2534.PassThruDisconnect p_mon_Id_channel_can : " + "0x" + Res.ToString("X") + " \t: " + ((WrapperGodiagJ2534.ErrorCode)Res).ToString(), false
                    );
            }
            else
            {
                Variables_globales.ajouter_texte_infos_clipboard("P Host ECU PassThruDisconnect p_mon_Id_channel_can  ok", false);
            }

            // envoi trame 
            WrapperGodiagJ2534.PASSTHRU_MSG[] TxMsgs = new WrapperGodiagJ2534.PASSTHRU_MSG[1];
            TxMsgs[0] = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            TxMsgs[0].ProtocolID = 6;
            TxMsgs[0].TxFlags = 0x140;
            TxMsgs[0].Data[0] = 0x18;
            TxMsgs[0].Data[1] = 0xDB;
            TxMsgs[0].Data[2] = 0x33;
            TxMsgs[0].Data[3] = 0xF1;
            // The payload goes after the four header bytes. With two entries DataSize becomes 2 +
            // 4 = 6, Data[4] gets the value of "01" and Data[5] gets the value of "00".
            octets = new string[] { "01", "00" };
            TxMsgs[0].DataSize = Convert.ToByte(octets.Length + 4);
            for (i = 0; i < octets.Length; i++)
            {
                TxMsgs[0].Data[i + 4] = (byte)Variables_globales.ConvertStringToInt(octets[i]);
            }

            NumMsgs = 1;
            // Writes the single frame with a 500 ms timeout. NumMsgs is passed by reference, so it
            // is reset to 1 before each call.
            Res = WrapperGodiagJ2534.WriteMessages(Variables_globales.p_mon_Id_channel_can, TxMsgs, ref NumMsgs, 500);

            if (Res != 0)
            {
                Variables_globales.ajouter_texte_infos_clipboard("P Host ECU WrapperGodiagJ2534.PassThruWriteMsgs_write  : " + "0x" + Res.ToString("X") + " \t: " + ((WrapperGodiagJ2534.ErrorCode)Res).ToString(), false);
            }

            Variables_globales.ajouter_texte_infos_clipboard("P Host ECU time start", false);

            bool Fintrtt = false;
            int rtt = 0;
            WrapperGodiagJ2534.PASSTHRU_MSG[] RxMsgs;
            // rtt counts read attempts, so there are at most three reads of 200 ms each. A read
            // error, or a frame whose status has bit 8 (logged as a Tx message) or bit 2 (logged
            // as an rx error), keeps the loop going. For example, if the first read returns a
            // frame with bit 8 and the second a plain frame, the loop ends after rtt reaches 2.
            do
            {
                rtt++;
                Variables_globales.ajouter_texte_infos_clipboard("P Host ECU rtt " + rtt.ToString(), false);

                NumMsgs = 1;
                Res = WrapperGodiagJ2534.ReadMessages(Variables_globales.p_mon_Id_channel_can, out RxMsgs, ref NumMsgs, 200);
                if (Res != 0)
                {
                    Variables_globales.ajouter_texte_infos_clipboard("Erreur WrapperGodiagJ2534.PassThruReadMsgs_read  : " + "0x" + Res.ToString("X") + " \t: " + ((WrapperGodiagJ2534.ErrorCode)Res).ToString(), false);
                    Fintrtt = false;
                }
                else
                {
                    Variables_globales.ajouter_texte_infos_clipboard("             ", false);
                    Fintrtt = true;
                    if ((RxMsgs[0].RxStatus & 8) == 8)
                    {
                        Variables_globales.ajouter_texte_infos_clipboard("Tx message", false);
                        Fintrtt = false;
                    }
                    if ((RxMsgs[0].RxStatus & 2) == 2)
                    {
                        Variables_globales.ajouter_texte_infos_clipboard("Erreur rx message", false);
                        Fintrtt = false;
                    }
                    string temp2 = "Timestamp: " + (RxMsgs[0].Timestamp).ToString() + "  DataSize : " + (RxMsgs[0].DataSize).ToString();
                    temp2 += "  ";
                    for (i = 0; i < RxMsgs[0].DataSize; i++)
                    {
                        temp2 = temp2 + (RxMsgs[0].Data[i].ToString("X")) + " ";
                    }
                    Variables_globales.ajouter_texte_infos_clipboard("P Host ECU trame rx : " + temp2, false);

                    // Only a frame that passed both status checks is formatted by ajouter_trame
                    // and handed to StoreKeyBlock. The shared mon_id_trouve flag, read just after,
                    // chooses which log line is written.
                    if (Fintrtt == true)
                    {
                        str1 = Variables_globales.ajouter_trame(RxMsgs[0], 6);
                        Variables_globales.ajouter_texte_infos_clipboard("P Host ECU trame : " + str1, false);
                        StoreKeyBlock(str1, 0);

                        if (Variables_globales.mon_id_trouve == false)
                        {
                            Variables_globales.ajouter_texte_infos_clipboard("P Host ECU Pas de Reponse", false);
                        }
                        else
                        {
                            Variables_globales.ajouter_texte_infos_clipboard("P Host ECU Id Recu", false);
                        }
                    }
                }
            } while (!(Fintrtt) && rtt < 3);

            Variables_globales.ajouter_texte_infos_clipboard("             ", false);
            Variables_globales.ajouter_texte_infos_clipboard("P Host ECU TrouveId " + Variables_globales.mon_id_trouve.ToString() + " ", false);
            Variables_globales.ajouter_texte_infos_clipboard("             ", false);
        }


        /// <summary>
        /// Probes the ECU through CanAdapter: it configures the bus for the current protocol, then
        /// sends "0100" and reads one frame, up to five times. Any exception from any step,
        /// including a bad prefix or a short identifier string, lands in the catch, which logs and
        /// returns false.
        /// </summary>
        public bool ProbeEcuResponse()
        {
            try
            {
                // The result is discarded. The call only makes an unparsable prefix fail here,
                // inside the try, before any bus work.
                Variables_globales.ConvertStringToInt(Variables_globales.mon_prefixe_from_dongle);
                Variables_globales.mon_pc_can_req = "Trame 18DB33F1 8 02 0100";

                // In C#, + binds tighter than <<, so this evaluates as ((1628913 << 8) + prefix)
                // << 3: the whole sum is shifted by three, not just the prefix.
                UInt32 mask1 = (1628913u << 8) + (uint)Variables_globales.ConvertStringToInt(Variables_globales.mon_prefixe_from_dongle) << 3;
                UInt32 mask2 = 0x0;
                // Only protocol values 7 and 9 reconfigure the bus, at 500 and 250 respectively.
                // Any other value skips configurer_can and leaves the adapter as it was.
                switch (Variables_globales.mon_protocole)
                {
                    case 7:
                        Variables_globales.configurer_can(500, mask1, mask2);
                        break;

                    case 9:
                        Variables_globales.configurer_can(250, mask1, mask2);
                        break;
                }

                int j = 0; // init compteur boucle

                do
                {
                    CanAdapter.Transfer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "0100");
                    Variables_globales.ajouter_texte_infos_clipboard("P Host ECU " + Variables_globales.mon_pc_can_req + " ", true);

                    CanAdapter.CanFrame[] p_rx;
                    // Waits up to 1000 ms. The return value is treated as the number of frames
                    // received, and only p_rx[0] is examined.
                    uint temp = CanAdapter.Transfer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out p_rx, 1000);

                    Variables_globales.ajouter_texte_infos_clipboard("P Host ECU Retour lirepc " + temp.ToString(), false);

                    if (temp > 0)
                    {
                        string str1;

                        // The log line is the identifier as eight hex digits, the length in
                        // brackets, then each data byte in unpadded hex.
                        str1 = p_rx[0].Id.ToString("X8");
                        str1 = str1 + " [" + p_rx[0].Length.ToString("X") + "]";
                        for (int v = 0; v < p_rx[0].Length; v++)
                        {
                            str1 = str1 + " " + p_rx[0].Data[v].ToString("X");
                        }
                        Variables_globales.ajouter_texte_infos_clipboard(str1, false);

                        // Takes the 7th and 8th hex digits of the identifier. For example,
                        // 0x12345678 gives "78", which must equal the prefix string exactly,
                        // including case and zero padding. "X" does not pad, so an identifier with
                        // fewer than eight hex digits makes Substring throw, and the catch below
                        // handles it.
                        if (p_rx[0].Id.ToString("X").Substring(6, 2) != Variables_globales.mon_prefixe_from_dongle)
                        {
                            Variables_globales.ajouter_texte_infos_clipboard("P Host ECU No rep from ECU", false);
                            Variables_globales.mon_id_trouve = false;
                        }
                        else
                        {
                            // Joins data bytes 1 to 6 as two-digit hex, e.g. "0A 0B 0C 0D 0E 0F".
                            // Byte 0 is skipped, and the frame must carry at least seven bytes.
                            string str3 = string.Empty;
                            for (int i = 0; i < 6; i++)
                            {
                                str3 = str3 + (p_rx[0].Data[i + 1].ToString("X2")) + " ";
                            }
                            str3 = str3.TrimEnd();
                            Variables_globales.ajouter_texte_infos_clipboard("P Host ECU Id_trame    = " + str3, false);
                            StoreKeyBlock(str3, 0);
                        }
                    }
                    else
                    {
                        // This method itself only ever clears mon_id_trouve. The loop stops early
                        // only if the flag reads true after StoreKeyBlock has run on a matching
                        // frame.
                        Variables_globales.mon_id_trouve = false;
                    }
                    j++;
                } while (!Variables_globales.mon_id_trouve && j < 5);

                if (Variables_globales.mon_id_trouve)
                {
                    // These two lines only write text to the log; neither changes any test state.
                    Variables_globales.ajouter_texte_infos_clipboard("Variables_globales.monTestState_curent = mstest_state.hsck_alive", true);
                }
                else
                {
                    Variables_globales.ajouter_texte_infos_clipboard("Variables_globales.monTestState_curent = mstest_state.lsik_error", true);
                }

                Variables_globales.ajouter_texte_infos_clipboard("             ", false);
                Variables_globales.ajouter_texte_infos_clipboard("P Host ECU TrouveId " + Variables_globales.mon_id_trouve.ToString() + " ", false);
                Variables_globales.ajouter_texte_infos_clipboard("             ", false);

                return Variables_globales.mon_id_trouve;
            }
            catch
            {
                Variables_globales.ajouter_texte_infos_clipboard("P Host ECU Error r", true);
                return false;
            }
        }

        /// <summary>
        /// Reads the saved protocol name and sets mon_protocole_choisi from it. A missing or
        /// unrecognised name, including a null value, falls to the default case and selects
        /// automatique, and the method still returns true. If the subkey is missing, OpenSubKey
        /// yields null and the chained call throws, so the method returns false and leaves
        /// mon_protocole_choisi unchanged. A value stored as something other than a string also
        /// throws and returns false.
        /// </summary>
        public bool LoadSavedProtocol()
        {
            RegistryKey r13 = Microsoft.Win32.Registry.CurrentUser;

            try
            {
                string valeur = (string)r13.OpenSubKey(@"Software\\BRAVITEC\\2.10.6.0_ar3_demo2_P4_God\\BRAVITEC\\ObdDiagScanWpf.Properties.Settings", true).GetValue("protocol");
                switch (valeur)
                {
                    case "automatique":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.automatique;
                        break;
                    case "SAEJ1850_PWM":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.SAEJ1850_PWM;
                        break;
                    case "SAEJ1850_VPW":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.SAEJ1850_VPW;
                        break;
                    case "ISO9141":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.ISO9141;
                        break;
                    case "ISO14230_slow":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.ISO14230_slow;
                        break;
                    case "ISO14230_fast":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.ISO14230_fast;
                        break;
                    case "CAN_11bit_500":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.CAN_11bit_500;
                        break;
                    case "CAN_29bit_500":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.CAN_29bit_500;
                        break;
                    case "CAN_11bit_250":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.CAN_11bit_250;
                        break;
                    case "CAN_29bit_250":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.CAN_29bit_250;
                        break;
                    case "SAEJ1939":
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.SAEJ1939;
                        break;
                    default:
                        Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.automatique;
                        break;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the protocol under the same subkey that LoadSavedProtocol reads, creating the
        /// subkey when OpenSubKey returns null. Any failure is swallowed, so callers get no signal.
        /// </summary>
        public void SaveProtocol(Variables_globales.ProtocolType p_prot)
        {
            RegistryKey r13 = Microsoft.Win32.Registry.CurrentUser;
            
            try
            {
                RegistryKey r2 = r13.OpenSubKey(@"Software\\BRAVITEC\\2.10.6.0_ar3_demo2_P4_God\\BRAVITEC\\ObdDiagScanWpf.Properties.Settings", true);
                if (r2 == null)
                {
                    // Key doesn't exist; create it.
                    r2 = r13.CreateSubKey(@"Software\\BRAVITEC\\2.10.6.0_ar3_demo2_P4_God\\BRAVITEC\\ObdDiagScanWpf.Properties.Settings");
                }
                // SetValue with an enum value stores its name as a string, for example
                // "CAN_29bit_500". This is the form that LoadSavedProtocol's cases match.
                r2.SetValue("protocol", p_prot);
                return;
            }
            catch
            {
            }
            finally
            {
                // Runs on both the success and the failure path and closes the HKEY_CURRENT_USER
                // root object obtained above.
                r13.Close();
            }
        }

        /// <summary>
        /// Marks the page busy and disables the button, which nothing in this handler enables
        /// again. It then shows and logs the chosen protocol's enum name, for example "GACentral
        /// Done, CAN_11bit_500 recorded".
        /// </summary>
        private void OnConnectClicked2(object sender, RoutedEventArgs e)
        {
            IsBusy = true;
            ActionButton.IsEnabled = false;

            StatusLabel.Content = "GACentral Done, " + Variables_globales.mon_protocole_choisi.ToString() + " recorded";
            Variables_globales.ajouter_texte_infos_clipboard("GACentral Done, " + Variables_globales.mon_protocole_choisi.ToString() + " recorded", false);
        }

    }
}
