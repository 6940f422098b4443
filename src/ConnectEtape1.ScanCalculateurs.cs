/*
 * Talks to vehicle control units through two kinds of adapter: a J2534 pass-through device reached
 * through WrapperGodiagJ2534, and a separate CanAdapter plus a text-command adapter held in
 * Variables_globales.glo_adapter. The J2534 methods share one pattern: clear filters and queues,
 * install a filter keyed on the unit in glo_ECU, clear the queues again, write one request, then
 * read up to three replies and pass a usable one to StoreKeyBlock. All methods share state through
 * Variables_globales (device, channel and filter IDs, glo_ECU, glo_flag_ECU_ok, the adapter
 * message fields) and report each step through perso_rtb. ConnectVpwScan and ConnectPwmScan open
 * their own channel, while InitiateEcuSession works on whatever channel glo_channel_id already
 * names, so one must be open before it runs.
 */
using System;
using System.Windows.Threading;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    public sealed partial class ConnectEtape1 : Page
    {
        /// <summary>
        /// Opens a J1850 VPW channel, lets through only frames from the selected unit, sends a mode
        /// 01 PID 00 request and reads up to three replies. A failed J2534 call is logged and the
        /// sequence carries on, so later calls use whatever glo_channel_id holds. The return value
        /// is glo_flag_ECU_ok, cleared before the read, so it is false when no frame is accepted.
        /// </summary>
        public bool ConnectVpwScan()
        {
            // Both arrays start empty; swt_msg is replaced by a one-element array just before the
            // write, and rcv_msg is refilled through the out parameter of every ReadMessages call.
            WrapperGodiagJ2534.PASSTHRU_MSG[] swt_msg = new WrapperGodiagJ2534.PASSTHRU_MSG[0];
            WrapperGodiagJ2534.PASSTHRU_MSG[] rcv_msg = new WrapperGodiagJ2534.PASSTHRU_MSG[0];
            uint retval;
            // Connexion au Bus J1850 VPW
            retval = WrapperGodiagJ2534.ConnectChannel(Variables_globales.glo_device_id, (uint)WrapperGodiagJ2534.ProtocolID.J1850VPW, 0, 10416, out Variables_globales.glo_channel_id);
            // Every J2534 error line in this class has the same shape: the raw code formatted with
            // a localized format string, then its ErrorCode enum name, which prints as a plain
            // number when the code is not defined in the enum.
            if (retval != 0)
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjc + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            }
            else
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjca + Variables_globales.glo_channel_id, false);
            }

            // On supprime les filtres de messages
            retval = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.glo_channel_id);
            // Removing existing filters first means that only the filter installed below decides
            // which frames reach the receive queue; a failure here is only logged.
            if (retval != 0)
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcaa + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            }

            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcab, false);
            // Transmit and receive queues are emptied before the filter goes in; success and
            // failure each get their own log line.
            retval = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcc + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617577154), false);
            retval = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcd + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617576980), false);

            // The three messages are the mask, pattern and flow-control arguments of
            // StartMessageFilter, in that order, each three bytes long.
            WrapperGodiagJ2534.PASSTHRU_MSG swt_msg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128), swt_msg2 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128), swt_msg3 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            swt_msg1.ProtocolID = 1;
            swt_msg1.RxStatus = 0;
            swt_msg1.TxFlags = 0;
            swt_msg1.Timestamp = 0;
            swt_msg1.DataSize = 3;
            swt_msg1.ExtraDataIndex = 0;
            // Mask FF FF FF makes every bit of the first three received bytes take part in the
            // comparison with the pattern.
            swt_msg1.Data[0] = 0xFF;
            swt_msg1.Data[1] = 0xFF;
            swt_msg1.Data[2] = 0xFF;
            swt_msg2.ProtocolID = 1;
            swt_msg2.RxStatus = 0;
            swt_msg2.TxFlags = 0;
            swt_msg2.Timestamp = 0;
            swt_msg2.DataSize = 3;
            swt_msg2.ExtraDataIndex = 0;
            // Pattern 48 6B then the unit byte: with the full mask, only frames starting with
            // exactly these three bytes pass. The unit byte is glo_ECU run through Hex2decimal and
            // cast to byte, which keeps only the low 8 bits of the int result.
            swt_msg2.Data[0] = 0x48;
            swt_msg2.Data[1] = 0x6B;
            swt_msg2.Data[2] = (byte)Variables_globales.Hex2decimal(Variables_globales.glo_ECU);
            swt_msg3.ProtocolID = 1;
            swt_msg3.RxStatus = 0;
            swt_msg3.TxFlags = 0;
            swt_msg3.Timestamp = 0;
            swt_msg3.DataSize = 3;
            swt_msg3.ExtraDataIndex = 0;
            // The third message is filled with zeros and handed to StartMessageFilter next to the
            // mask and pattern, even though the filter type is PASS_FILTER.
            swt_msg3.Data[0] = 0x00;
            swt_msg3.Data[1] = 0x00;
            swt_msg3.Data[2] = 0x00;
            // On success the new filter ID is written to the shared glo_filter_id and the log
            // names the unit taken from glo_ECU.
            retval = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.glo_channel_id, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, swt_msg1, swt_msg2, swt_msg3, out Variables_globales.glo_filter_id);
            if (retval != 0)
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcada + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            }
            else
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcae + Variables_globales.glo_ECU + Localisation_ObdDiagScan.Resources.gdjcuy, false);
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcada1 + Variables_globales.glo_filter_id.ToString(), false);
            }
            // The queues are emptied a second time now that the filter is active, so frames that
            // arrived while the channel was unfiltered are not read below as the reply to the
            // request.
            retval = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcc + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617577154), false);
            retval = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcd + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617576980), false);

            // One request frame: the three bytes 68 6A F1, then 01 00. DataSize is set after the
            // bytes are written and must equal their count, here 5.
            swt_msg = new WrapperGodiagJ2534.PASSTHRU_MSG[1];
            swt_msg[0] = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            swt_msg[0].ProtocolID = 1;
            swt_msg[0].TxFlags = 0;
            swt_msg[0].Data[0] = 0x68;
            swt_msg[0].Data[1] = 0x6A;
            swt_msg[0].Data[2] = 0xF1;
            swt_msg[0].Data[3] = 0x01;
            swt_msg[0].Data[4] = 0x00;
            swt_msg[0].DataSize = 5;
            // lTxNumMSgs goes by ref: it tells WriteMessages how many entries of swt_msg to send
            // and may be written back by the call; 500 is the timeout passed to the write.
            uint lTxNumMSgs = 1;
            retval = WrapperGodiagJ2534.WriteMessages(Variables_globales.glo_channel_id, swt_msg, ref lTxNumMSgs, 500);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcbw + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcbx, false);

            // Clearing the flag here, after the write and ahead of the loop, keeps a value left by
            // an earlier scan from leaking into this result.
            Variables_globales.glo_flag_ECU_ok = false;
            bool flag_inner = false;
            int cnt_inner = 0;
            uint NumMsgs = 0;
            // The loop ends at the first usable frame, whether or not glo_flag_ECU_ok turned true,
            // or after three passes. The & between two bools evaluates both sides but gives the
            // same outcome here as &&.
            do
            {
                cnt_inner++;
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcby + cnt_inner.ToString(), false);
                // NumMsgs is reset to 1 on each pass because ReadMessages writes back through the
                // ref; every pass asks for one message with a timeout of 200.
                NumMsgs = 1;
                retval = WrapperGodiagJ2534.ReadMessages(Variables_globales.glo_channel_id, out rcv_msg, ref NumMsgs, 200);
                // A read error is logged and leaves flag_inner false, so another read follows
                // while fewer than three passes have run.
                if (retval != 0)
                {
                    Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cent + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
                    flag_inner = false;
                }
                else
                {
                    Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cend, false);
                    flag_inner = true;
                    // A frame with value 8 or 2 set in RxStatus is logged and marked unusable: it
                    // is still dumped below but not decoded, and the loop reads again.
                    if ((rcv_msg[0].RxStatus & 8) == 8)
                    {
                        Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cenp, false);
                        flag_inner = false;
                    }
                    if ((rcv_msg[0].RxStatus & 2) == 2)
                    {
                        Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.ceno, false);
                        flag_inner = false;
                    }
                    // The dump line holds Timestamp, DataSize and then each of the DataSize bytes
                    // as two-digit upper-case hex followed by the partesp resource; bytes 48 6B 10
                    // 41 00 are written as 48, 6B, 10, 41, 00 in turn.
                    String mystr = Localisation_ObdDiagScan.Resources.cenn + rcv_msg[0].Timestamp.ToString() + Localisation_ObdDiagScan.Resources.ceo + rcv_msg[0].DataSize.ToString();
                    mystr += Localisation_ObdDiagScan.Resources.cenq;
                    for (int i = 0; i < rcv_msg[0].DataSize; i++)
                    {
                        mystr += rcv_msg[0].Data[i].ToString("X2") + Localisation_ObdDiagScan.Resources.partesp;
                    }
                    Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cenm + mystr, false);

                    // Only a usable frame is decoded: decodecan gets the message and 1, its text
                    // goes to StoreKeyBlock with 0, and glo_flag_ECU_ok is read straight after, so
                    // the outcome line depends on what those calls leave in it.
                    if (flag_inner)
                    {
                        string decodecan = Variables_globales.decodecan(rcv_msg[0], 1);
                        Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cenr + decodecan, false);
                        StoreKeyBlock(decodecan, 0);
                        if (Variables_globales.glo_flag_ECU_ok)
                        {
                            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.pt, false);
                        }
                        else
                        {
                            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.ceu, false);
                        }
                    }
                }
            } while ((flag_inner == false) & (cnt_inner < 3));

            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.stx, false);
            // The summary line prints glo_flag_ECU_ok between two separator lines; the same value
            // is returned below.
            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.ceuy + Variables_globales.glo_flag_ECU_ok.ToString() + Localisation_ObdDiagScan.Resources.ceuz, false);

            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.stx, false);
            return Variables_globales.glo_flag_ECU_ok;
        }

        /// <summary>
        /// Same sequence as ConnectVpwScan, but for J1850 PWM: protocol 2 at 41666 bit/s, pattern
        /// 41 6B &lt;unit&gt; and request 61 6A F1 01 00. Keep the two methods in step when
        /// changing either. The return value is glo_flag_ECU_ok, cleared before the read.
        /// </summary>
        public bool ConnectPwmScan()
        {
            WrapperGodiagJ2534.PASSTHRU_MSG[] swt_msg = new WrapperGodiagJ2534.PASSTHRU_MSG[0];
            WrapperGodiagJ2534.PASSTHRU_MSG[] rcv_msg = new WrapperGodiagJ2534.PASSTHRU_MSG[0];
            uint retval;
            // Connexion au Bus J1850 PWM
            retval = WrapperGodiagJ2534.ConnectChannel(Variables_globales.glo_device_id, (uint)WrapperGodiagJ2534.ProtocolID.J1850PWM, 0, 41666, out Variables_globales.glo_channel_id);
            if (retval != 0)
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjc + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            }
            else
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjca + Variables_globales.glo_channel_id, false);
            }

            // On supprime les filtres de messages
            retval = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.glo_channel_id);
            if (retval != 0)
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcaa + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            }

            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcab, false);
            retval = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcc + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617577154), false);
            retval = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcd + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617576980), false);

            // Mask, pattern and flow-control messages for the pass filter, built exactly as in
            // ConnectVpwScan but with ProtocolID 2 and pattern bytes 41 6B.
            WrapperGodiagJ2534.PASSTHRU_MSG swt_msg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128), swt_msg2 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128), swt_msg3 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            swt_msg1.ProtocolID = 2;
            swt_msg1.RxStatus = 0;
            swt_msg1.TxFlags = 0;
            swt_msg1.Timestamp = 0;
            swt_msg1.DataSize = 3;
            swt_msg1.ExtraDataIndex = 0;
            swt_msg1.Data[0] = 0xFF;
            swt_msg1.Data[1] = 0xFF;
            swt_msg1.Data[2] = 0xFF;
            swt_msg2.ProtocolID = 2;
            swt_msg2.RxStatus = 0;
            swt_msg2.TxFlags = 0;
            swt_msg2.Timestamp = 0;
            swt_msg2.DataSize = 3;
            swt_msg2.ExtraDataIndex = 0;
            swt_msg2.Data[0] = 0x41;
            swt_msg2.Data[1] = 0x6B;
            // The unit byte again comes from glo_ECU through Hex2decimal and a byte cast, which
            // keeps only its low 8 bits.
            swt_msg2.Data[2] = (byte)Variables_globales.Hex2decimal(Variables_globales.glo_ECU);
            swt_msg3.ProtocolID = 2;
            swt_msg3.RxStatus = 0;
            swt_msg3.TxFlags = 0;
            swt_msg3.Timestamp = 0;
            swt_msg3.DataSize = 3;
            swt_msg3.ExtraDataIndex = 0;
            swt_msg3.Data[0] = 0x00;
            swt_msg3.Data[1] = 0x00;
            swt_msg3.Data[2] = 0x00;
            // On success the filter ID replaces whatever the shared glo_filter_id held before.
            retval = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.glo_channel_id, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, swt_msg1, swt_msg2, swt_msg3, out Variables_globales.glo_filter_id);
            if (retval != 0)
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcada + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            }
            else
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcae + Variables_globales.glo_ECU + Localisation_ObdDiagScan.Resources.gdjcuy, false);
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcada1 + Variables_globales.glo_filter_id.ToString(), false);
            }
            // Second clearing of both queues once the filter is active, so the reads below see
            // only frames that arrive after the request.
            retval = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcc + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617577154), false);
            retval = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcd + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617576980), false);

            // Request frame 61 6A F1 01 00, five bytes; its success log uses gdjccl where the VPW
            // method uses gdjcbx.
            swt_msg = new WrapperGodiagJ2534.PASSTHRU_MSG[1];
            swt_msg[0] = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            swt_msg[0].ProtocolID = 2;
            swt_msg[0].TxFlags = 0;
            swt_msg[0].Data[0] = 0x61;
            swt_msg[0].Data[1] = 0x6A;
            swt_msg[0].Data[2] = 0xF1;
            swt_msg[0].Data[3] = 0x01;
            swt_msg[0].Data[4] = 0x00;
            swt_msg[0].DataSize = 5;
            uint lTxNumMSgs = 1;
            retval = WrapperGodiagJ2534.WriteMessages(Variables_globales.glo_channel_id, swt_msg, ref lTxNumMSgs, 500);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcbw + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjccl, false);

            // Cleared after the write, so the returned value reflects this scan only.
            Variables_globales.glo_flag_ECU_ok = false;
            bool flag_inner = false;
            int cnt_inner = 0;
            uint NumMsgs = 0;
            // Same read loop as the VPW method, with gdjccm as the per-pass log text: up to three
            // reads of one message each, stopping early at the first frame not flagged by RxStatus
            // values 8 or 2.
            do
            {
                cnt_inner++;
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjccm + cnt_inner.ToString(), false);
                NumMsgs = 1;
                retval = WrapperGodiagJ2534.ReadMessages(Variables_globales.glo_channel_id, out rcv_msg, ref NumMsgs, 200);
                if (retval != 0)
                {
                    Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cent + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
                    flag_inner = false;
                }
                else
                {
                    Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cend, false);
                    flag_inner = true;
                    if ((rcv_msg[0].RxStatus & 8) == 8)
                    {
                        Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cenp, false);
                        flag_inner = false;
                    }
                    if ((rcv_msg[0].RxStatus & 2) == 2)
                    {
                        Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.ceno, false);
                        flag_inner = false;
                    }
                    String mystr = Localisation_ObdDiagScan.Resources.cenn + rcv_msg[0].Timestamp.ToString() + Localisation_ObdDiagScan.Resources.ceo + rcv_msg[0].DataSize.ToString();
                    mystr += Localisation_ObdDiagScan.Resources.cenq;
                    for (int i = 0; i < rcv_msg[0].DataSize; i++)
                    {
                        mystr += rcv_msg[0].Data[i].ToString("X2") + Localisation_ObdDiagScan.Resources.partesp;
                    }
                    Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cenm + mystr, false);

                    if (flag_inner)
                    {
                        // decodecan receives 2 here where the VPW method passes 1; the decoded
                        // text then goes to StoreKeyBlock, whose effect on glo_flag_ECU_ok decides
                        // which outcome line is written.
                        string decodecan = Variables_globales.decodecan(rcv_msg[0], 2);
                        Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cenr + decodecan, false);
                        StoreKeyBlock(decodecan, 0);
                        if (Variables_globales.glo_flag_ECU_ok)
                        {
                            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.pt, false);
                        }
                        else
                        {
                            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.ceu, false);
                        }
                    }
                }
            } while ((flag_inner == false) & (cnt_inner < 3));

            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.stx, false);
            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.ceuy + Variables_globales.glo_flag_ECU_ok.ToString() + Localisation_ObdDiagScan.Resources.ceuz, false);

            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.stx, false);
            return Variables_globales.glo_flag_ECU_ok;
        }

        /// <summary>
        /// Sends two localized text commands to glo_adapter and logs each reply. Each exchange runs
        /// the same steps: log the command, Send it, ask Read for one message within glo_timeout
        /// into glo_msgs, log the error text and message count when the status is nonzero, then log
        /// the first response. The results land in the shared glo_msgs, glo_nb_msgs and glo_status,
        /// overwriting whatever an earlier call left there.
        /// </summary>
        public void ReadAdapterInfo()
        {
            try
            {
                Variables_globales.perso_rtb(Localizer.GetString(617554095), true);
                Variables_globales.glo_adapter.Send(Localizer.GetString(617554095));
                // glo_nb_msgs is set to 1 before every Read because the call takes it by ref and
                // may change it.
                Variables_globales.glo_nb_msgs = 1;
                Variables_globales.glo_status = Variables_globales.glo_adapter.Read(out Variables_globales.glo_msgs, ref Variables_globales.glo_nb_msgs, Variables_globales.glo_timeout, false);
                if (Variables_globales.glo_status != 0)
                {
                    Variables_globales.perso_rtb(Localizer.GetString(617554076) + Variables_globales.glo_adapter.GetErrorText(Variables_globales.glo_status), true);
                    Variables_globales.perso_rtb(Localizer.GetString(617572558) + Variables_globales.glo_nb_msgs.ToString(), true);
                }
                // The first response is logged whatever the status was.
                Variables_globales.perso_rtb(Localizer.GetString(617563460) + Variables_globales.glo_msgs[0].Response, true);

                // Second command, same steps; its results replace those of the first in the shared
                // fields.
                Variables_globales.perso_rtb(Localizer.GetString(617554158), true);
                Variables_globales.glo_adapter.Send(Localizer.GetString(617554158));
                Variables_globales.glo_nb_msgs = 1;
                Variables_globales.glo_status = Variables_globales.glo_adapter.Read(out Variables_globales.glo_msgs, ref Variables_globales.glo_nb_msgs, Variables_globales.glo_timeout, false);
                if (Variables_globales.glo_status != 0)
                {
                    Variables_globales.perso_rtb(Localizer.GetString(617554076) + Variables_globales.glo_adapter.GetErrorText(Variables_globales.glo_status), true);
                    Variables_globales.perso_rtb(Localizer.GetString(617572558) + Variables_globales.glo_nb_msgs.ToString(), true);
                }
                Variables_globales.perso_rtb(Localizer.GetString(617563460) + Variables_globales.glo_msgs[0].Response, true);
            }
            catch
            {
                // Any exception in either exchange ends the method with this one localized line; a
                // command not yet reached is not sent.
                Variables_globales.perso_rtb(Localizer.GetString(617554118), true);
            }
        }

        /// <summary>
        /// Same two-exchange pattern as ReadAdapterInfo, with two other localized commands and a
        /// different error prefix, after first resetting glo_value_msgbox to the default_value
        /// resource. Any exception skips the rest and writes one localized log line.
        /// </summary>
        public void ReadAdapterDetails()
        {
            try
            {
                Variables_globales.glo_value_msgbox = Localisation_ObdDiagScan.Resources.default_value;
                Variables_globales.perso_rtb(Localizer.GetString(617565385), true);
                Variables_globales.glo_adapter.Send(Localizer.GetString(617565385));
                Variables_globales.glo_nb_msgs = 1;
                Variables_globales.glo_status = Variables_globales.glo_adapter.Read(out Variables_globales.glo_msgs, ref Variables_globales.glo_nb_msgs, Variables_globales.glo_timeout, false);
                if (Variables_globales.glo_status != 0)
                {
                    Variables_globales.perso_rtb(Localizer.GetString(617553941) + Variables_globales.glo_adapter.GetErrorText(Variables_globales.glo_status), true);
                    Variables_globales.perso_rtb(Localizer.GetString(617572558) + Variables_globales.glo_nb_msgs.ToString(), true);
                }
                Variables_globales.perso_rtb(Localizer.GetString(617563460) + Variables_globales.glo_msgs[0].Response, true);

                // Second command; it reuses glo_nb_msgs, glo_msgs and glo_status, so only its
                // values remain afterwards.
                Variables_globales.perso_rtb(Localizer.GetString(617554023), true);
                Variables_globales.glo_adapter.Send(Localizer.GetString(617554023));
                Variables_globales.glo_nb_msgs = 1;
                Variables_globales.glo_status = Variables_globales.glo_adapter.Read(out Variables_globales.glo_msgs, ref Variables_globales.glo_nb_msgs, Variables_globales.glo_timeout, false);
                if (Variables_globales.glo_status != 0)
                {
                    Variables_globales.perso_rtb(Localizer.GetString(617553941) + Variables_globales.glo_adapter.GetErrorText(Variables_globales.glo_status), true);
                    Variables_globales.perso_rtb(Localizer.GetString(617572558) + Variables_globales.glo_nb_msgs.ToString(), true);
                }
                Variables_globales.perso_rtb(Localizer.GetString(617563460) + Variables_globales.glo_msgs[0].Response, true);
            }
            catch
            {
                Variables_globales.perso_rtb(Localizer.GetString(617554004), true);
            }
        }

        /// <summary>
        /// Queries the unit in glo_ECU over a direct CAN adapter: sets the adapter up for
        /// glo_protocol, sends one localized request per pass, waits up to 1000 for frames, and
        /// hands six data bytes of a frame whose ID matches glo_ECU to StoreKeyBlock. It makes up
        /// to five passes and stops once glo_flag_ECU_ok is true; any exception is caught and
        /// logged.
        /// </summary>
        public void ScanEcuAddresses()
        {
            try
            {
                // Reset first because the per-pass log line below prints glo_value_msgbox.
                Variables_globales.glo_value_msgbox = Localisation_ObdDiagScan.Resources.default_value;
                // glo_ECU must have at least three characters: character 0, joined to a localized
                // prefix and run through Hex2decimal, forms the high part, and characters 1-2
                // through Hex2decimal form the low part; for "7E8" these are "7" and "E8". The
                // high part is shifted left 8, the low part added, and the sum shifted left 21. A
                // shorter glo_ECU makes Substring throw, which the catch turns into a log line.
                uint can_id = (uint)(((Variables_globales.Hex2decimal(Localizer.GetString(617567952) + Variables_globales.glo_ECU.Substring(0, 1)) << 8) + Variables_globales.Hex2decimal(Variables_globales.glo_ECU.Substring(1, 2))) << 21);
                // The zero mask is passed to init_can together with the ID built above.
                uint can_mask = 0;
                // Protocol 6 passes 500 and protocol 8 passes 250 to init_can; any other value
                // sets nothing up here and the loop still sends on the adapter as it stands.
                switch (Variables_globales.glo_protocol)
                {
                    case 6:
                        Variables_globales.init_can(500, can_id, can_mask);
                        break;
                    case 8:
                        Variables_globales.init_can(250, can_id, can_mask);
                        break;
                }

                int cnt_try = 0;
                do
                {
                    // Each pass sends the same localized payload on SendChannel, then waits on
                    // ReceiveChannel; Receive returns how many frames it put in frames.
                    CanAdapter.Send(CanAdapter.DeviceType, CanAdapter.DeviceIndex, (uint)CanAdapter.SendChannel, Localizer.GetString(617576486));
                    Variables_globales.perso_rtb(Localizer.GetString(617554347) + Variables_globales.glo_value_msgbox + Localizer.GetString(617576551), true);
                    CanAdapter.CanFrame[] frames;
                    uint nb_frames = CanAdapter.Receive(CanAdapter.DeviceType, CanAdapter.DeviceIndex, (uint)CanAdapter.ReceiveChannel, out frames, 1000);
                    Variables_globales.perso_rtb(Localizer.GetString(617576528) + nb_frames.ToString(), false);
                    if (nb_frames > 0)
                    {
                        // Only the first frame is used; its log line is the ID in a localized
                        // format, the length in hex, then each of DataLen data bytes in hex.
                        string mystr = frames[0].Id.ToString(Localizer.GetString(617576525));
                        mystr = mystr + Localizer.GetString(617576884) + frames[0].DataLen.ToString("X2") + Localizer.GetString(617576875);
                        for (int i = 0; i < frames[0].DataLen; i++)
                        {
                            mystr = mystr + Localizer.GetString(617571137) + frames[0].Data[i].ToString("X2");
                        }
                        Variables_globales.perso_rtb(mystr, false);
                        // The ID, formatted the same way, must equal glo_ECU as text, and string
                        // inequality in C# is ordinal, so letter case matters; a frame from any
                        // other ID clears glo_flag_ECU_ok.
                        if (frames[0].Id.ToString(Localizer.GetString(617576525)) != Variables_globales.glo_ECU)
                        {
                            Variables_globales.perso_rtb(Localizer.GetString(617568687), false);
                            Variables_globales.glo_flag_ECU_ok = false;
                        }
                        else
                        {
                            string decodecan = string.Empty;
                            // Data bytes 1 to 6 are joined as hex with the partesp separator and
                            // byte 0 is left out; data 06 41 00 BE 3F A8 13 gives 41, 00, BE, 3F,
                            // A8, 13 in that order.
                            for (int j = 0; j < 6; j++)
                            {
                                decodecan = decodecan + frames[0].Data[j + 1].ToString("X2") + Localisation_ObdDiagScan.Resources.partesp;
                            }
                            // TrimEnd removes trailing white space, such as a separator that is
                            // white space, before the text is logged and stored.
                            decodecan = decodecan.TrimEnd();
                            Variables_globales.perso_rtb(Localizer.GetString(617576859) + decodecan, false);
                            // The loop test reads glo_flag_ECU_ok right after this call, so what
                            // StoreKeyBlock leaves in it decides whether another pass runs.
                            StoreKeyBlock(decodecan, 0);
                        }
                    }
                    // The flag is not cleared before the loop, and a pass with no frame leaves it
                    // as it was, so a true value from before the call ends the loop after one
                    // pass.
                    cnt_try++;
                } while (!Variables_globales.glo_flag_ECU_ok && cnt_try < 5);

                // The final line reports the flag as left by the last pass.
                if (Variables_globales.glo_flag_ECU_ok)
                {
                    Variables_globales.perso_rtb(Localizer.GetString(617568617), true);
                }
                else
                {
                    Variables_globales.perso_rtb(Localizer.GetString(617568933), true);
                }
            }
            catch
            {
                // An exception anywhere above, including in init_can, Send or Receive, ends the
                // scan with this single localized line.
                Variables_globales.perso_rtb(Localizer.GetString(617554416), true);
            }
        }

        /// <summary>
        /// Reuses the channel already in glo_channel_id without connecting: clears filters and
        /// queues, installs a flow-control filter for the unit in glo_ECU, clears the queues again,
        /// writes one frame to 00 00 07 DF with a two-entry payload, and reads up to three replies
        /// as the J1850 methods do. Unlike those it does not clear glo_flag_ECU_ok and returns
        /// nothing, so when no reply is decoded the closing log line shows the value the flag had
        /// before the call.
        /// </summary>
        public void InitiateEcuSession()
        {
            WrapperGodiagJ2534.PASSTHRU_MSG[] swt_msg = new WrapperGodiagJ2534.PASSTHRU_MSG[0];
            WrapperGodiagJ2534.PASSTHRU_MSG[] rcv_msg = new WrapperGodiagJ2534.PASSTHRU_MSG[0];
            uint retval;
            // A ClearMessageFilters failure is logged; success writes no line of its own.
            retval = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcaa + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcab, false);
            retval = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcc + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617577154), false);
            retval = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcd + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617576980), false);

            // The mask, pattern and flow-control messages are four bytes each, with ProtocolID 6
            // and TxFlags 64, the same values the request frame below uses.
            WrapperGodiagJ2534.PASSTHRU_MSG swt_msg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128), swt_msg2 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128), swt_msg3 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            swt_msg1.ProtocolID = 6;
            swt_msg1.RxStatus = 0;
            swt_msg1.TxFlags = 64;
            swt_msg1.Timestamp = 0;
            swt_msg1.DataSize = 4;
            swt_msg1.ExtraDataIndex = 0;
            // Mask FF FF FF FF makes all four leading bytes take part in the match.
            swt_msg1.Data[0] = 0xFF;
            swt_msg1.Data[1] = 0xFF;
            swt_msg1.Data[2] = 0xFF;
            swt_msg1.Data[3] = 0xFF;
            swt_msg2.ProtocolID = 6;
            swt_msg2.RxStatus = 0;
            swt_msg2.TxFlags = 64;
            swt_msg2.Timestamp = 0;
            swt_msg2.DataSize = 4;
            swt_msg2.ExtraDataIndex = 0;
            // Pattern 00 00 then two unit bytes, split from glo_ECU the same way as can_id in
            // ScanEcuAddresses: character 0 with a localized prefix, then characters 1-2, each
            // cast to byte so only the low 8 bits remain.
            swt_msg2.Data[0] = 0x00;
            swt_msg2.Data[1] = 0x00;
            swt_msg2.Data[2] = (byte)(Variables_globales.Hex2decimal(Localizer.GetString(617567952) + Variables_globales.glo_ECU.Substring(0, 1)));
            swt_msg2.Data[3] = (byte)Variables_globales.Hex2decimal(Variables_globales.glo_ECU.Substring(1, 2));
            swt_msg3.ProtocolID = 6;
            swt_msg3.RxStatus = 0;
            swt_msg3.TxFlags = 64;
            swt_msg3.Timestamp = 0;
            swt_msg3.DataSize = 4;
            swt_msg3.ExtraDataIndex = 0;
            // The flow-control message carries 00 00 07 DF, the same four leading bytes as the
            // request written below.
            swt_msg3.Data[0] = 0x00;
            swt_msg3.Data[1] = 0x00;
            swt_msg3.Data[2] = 0x07;
            swt_msg3.Data[3] = 0xDF;
            // Reset before the filter call because the success log prints glo_value_msgbox.
            Variables_globales.glo_value_msgbox = Localisation_ObdDiagScan.Resources.default_value;
            // FLOW_CONTROL_FILTER is a constant of the wrapper rather than a member of its Filter
            // enum as used by the J1850 methods; the new filter ID replaces the shared
            // glo_filter_id.
            retval = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.glo_channel_id, WrapperGodiagJ2534.FLOW_CONTROL_FILTER, swt_msg1, swt_msg2, swt_msg3, out Variables_globales.glo_filter_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjce + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
            {
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcf + Variables_globales.glo_value_msgbox.ToString() + Localisation_ObdDiagScan.Resources.gdjca1 + Variables_globales.glo_ECU + Localisation_ObdDiagScan.Resources.gdjca2, true);
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcada1 + Variables_globales.glo_filter_id.ToString(), false);
            }

            // Queues are emptied again once the filter is active, so the loop below reads only
            // frames that arrive after the request.
            retval = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcc + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617577154), false);
            retval = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.glo_channel_id);
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcd + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            else
                Variables_globales.perso_rtb(Localizer.GetString(617576980), false);


            // Request frame: the four bytes 00 00 07 DF, then one byte per strarray entry;
            // DataSize is 4 plus the entry count, so 6 for the two entries.
            swt_msg = new WrapperGodiagJ2534.PASSTHRU_MSG[1];
            swt_msg[0] = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            swt_msg[0].ProtocolID = 6;
            swt_msg[0].TxFlags = 64;
            swt_msg[0].Data[0] = 0x00;
            swt_msg[0].Data[1] = 0x00;
            swt_msg[0].Data[2] = 0x07;
            swt_msg[0].Data[3] = 0xDF;
            string[] strarray = new string[] { "0101", "0900" };
            swt_msg[0].DataSize = System.Convert.ToByte(strarray.Length + 4);
            for (int i = 0; i < strarray.Length; i++)
            {
                // Each entry goes through Hex2decimal and a byte cast, which keeps only the low 8
                // bits of the result.
                swt_msg[0].Data[i + 4] = (byte)Variables_globales.Hex2decimal(strarray[i]);
            }
            uint lTxNumMSgs = 1;
            retval = WrapperGodiagJ2534.WriteMessages(Variables_globales.glo_channel_id, swt_msg, ref lTxNumMSgs, 500);
            // A write error is logged, but gdjcg is logged after it in every case and the read
            // loop still runs.
            if (retval != 0)
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcbw + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcg, false);

            bool flag_inner = false;
            int cnt_inner = 0;
            uint NumMsgs = 0;
            // Same loop as the J1850 methods: at most three reads of one message each, ending at
            // the first frame without RxStatus values 8 or 2 set.
            do
            {
                cnt_inner++;
                Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.gdjcby + cnt_inner.ToString(), false);
                NumMsgs = 1;
                retval = WrapperGodiagJ2534.ReadMessages(Variables_globales.glo_channel_id, out rcv_msg, ref NumMsgs, 200);
                if (retval != 0)
                {
                    Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cent + retval.ToString(Localizer.GetString(617573217)) + Localisation_ObdDiagScan.Resources.txt_retval + ((WrapperGodiagJ2534.ErrorCode)retval).ToString(), false);
                    flag_inner = false;
                }
                else
                {
                    Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cend, false);
                    flag_inner = true;
                    if ((rcv_msg[0].RxStatus & 8) == 8)
                    {
                        Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cenp, false);
                        flag_inner = false;
                    }
                    if ((rcv_msg[0].RxStatus & 2) == 2)
                    {
                        Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.ceno, false);
                        flag_inner = false;
                    }
                    String mystr = Localisation_ObdDiagScan.Resources.cenn + rcv_msg[0].Timestamp.ToString() + Localisation_ObdDiagScan.Resources.ceo + rcv_msg[0].DataSize.ToString();
                    mystr += Localisation_ObdDiagScan.Resources.cenq;
                    for (int i = 0; i < rcv_msg[0].DataSize; i++)
                    {
                        mystr += rcv_msg[0].Data[i].ToString("X2") + Localisation_ObdDiagScan.Resources.partesp;
                    }
                    Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cenm + mystr, false);

                    if (flag_inner)
                    {
                        // decodecan receives 6 here, against 1 and 2 in the J1850 methods; the
                        // text then goes to StoreKeyBlock as before.
                        string decodecan = Variables_globales.decodecan(rcv_msg[0], 6);
                        Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.cenr + decodecan, false);
                        StoreKeyBlock(decodecan, 0);
                        if (Variables_globales.glo_flag_ECU_ok)
                        {
                            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.pt, false);
                        }
                        else
                        {
                            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.ceu, false);
                        }
                    }
                }
            } while ((flag_inner == false) & (cnt_inner < 3));

            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.stx, false);
            // The summary prints glo_flag_ECU_ok; since this method never clears it, the value may
            // come from an earlier call.
            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.ceuy + Variables_globales.glo_flag_ECU_ok.ToString() + Localisation_ObdDiagScan.Resources.ceuz, false);

            Variables_globales.perso_rtb(Localisation_ObdDiagScan.Resources.stx, false);
        }


    }
}
