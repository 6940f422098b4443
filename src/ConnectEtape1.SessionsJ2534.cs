/*
 * Opens a J2534 pass-through channel for one of four vehicle buses: 11-bit CAN, 29-bit CAN, ISO
 * 14230 or ISO 9141. Each method then sets a receive filter for the ECU address held in
 * Variables_globales.Response, sends one request frame and reads up to three times for a reply.
 * All four follow the same order: connect, clear filters and both buffers, start the filter, clear
 * the buffers again, write, then the read loop. The channel id and filter id are stored in
 * Variables_globales for the rest of the program. An accepted reply is rebuilt into a string and
 * passed to StoreKeyBlock, and the method returns the shared ErrorFlagRsp1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObdDiagScanWpf.diagport.cmglob;
namespace ObdDiagScanWpf
{
    public sealed partial class ConnectEtape1 : Page
    {
        #region Connexion CAN Direct
        /// <summary>
        /// Sets up an ISO 15765 session on 11-bit identifiers. The reply ID comes from the three
        /// hex characters of Variables_globales.Response. The request ID has a low byte 8 below the
        /// reply's and is stored back into Variables_globales.Request. An OBD request is then sent
        /// and up to three reads follow. The result is the global ErrorFlagRsp1 as it stands after
        /// the read loop.
        /// </summary>
        public bool InitCanSession()
        {
            // ret holds the status of the latest J2534 call. Zero means success; any other value
            // is cast to WrapperGodiagJ2534.ErrorCode so the log can show its name next to the
            // number.
            uint ret = 0;
            int Baudrate;
            // wProtocol 6 selects 500 kbit/s, and any other value falls to 250 kbit/s. Protocol 6
            // with connect flags 0 opens ISO 15765 on 11-bit identifiers.
            if (Variables_globales.wProtocol == 6)
            {
                // The channel handle is written straight into the shared global, so every later
                // call in this method uses it.
                ret = WrapperGodiagJ2534.ConnectChannel(Variables_globales.uint32_DeviceId, 6, 0, 500000, out Variables_globales.uint32_ChannelId);
                // Baudrate is kept only for the log lines that follow.
                Baudrate = 500000;
            }
            else
            {
                ret = WrapperGodiagJ2534.ConnectChannel(Variables_globales.uint32_DeviceId, 6, 0, 250000, out Variables_globales.uint32_ChannelId);
                Baudrate = 250000;
            }
            // A connect error is only logged. There is no early return, so the filter, write and
            // read calls still run with whatever value uint32_ChannelId holds.
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Can Direct Connect Status Error : " + Baudrate.ToString() + Localizer.ge(617568964) + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("Can Direct Connect Status Ok : " + Baudrate.ToString() + Localizer.ge(617568808) + Variables_globales.uint32_ChannelId.ToString(), false);
            }
            // Removes any filters left on the channel, so only the flow-control filter started
            // below decides which frames reach the receive queue.
            ret = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Read Vbat Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            Variables_globales.BULD_TRAME("Ecu Connect", false);
            // The buffers are cleared here and again after the filter starts, so neither transmit
            // nor receive queue carries frames from before this session.
            ret = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearTxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearTxBuffer Ok", false);
            ret = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearRxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearRxBuffer Ok", false);
            // Three frames of 4128 data bytes describe the filter: a mask, a pattern and the
            // flow-control frame sent back to the ECU. For ISO 15765 the first four data bytes
            // hold the CAN ID in big-endian order.
            var PassThruMaskMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            var PassThruPatternMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            var PassThruFlowControlMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            PassThruMaskMsg1.ProtocolID = 6;//ProtocolID ISO15765
            PassThruMaskMsg1.RxStatus = 0;
            PassThruMaskMsg1.TxFlags = 0x40; // ISO15765_FRAME_PAD
            PassThruMaskMsg1.Timestamp = 0;
            PassThruMaskMsg1.DataSize = 4;
            PassThruMaskMsg1.ExtraDataIndex = 0;
            // An all-ones mask makes the driver compare all four ID bytes with the pattern, so
            // only one exact ID passes.
            PassThruMaskMsg1.Data[0] = 0xff;
            PassThruMaskMsg1.Data[1] = 0xff;
            PassThruMaskMsg1.Data[2] = 0xff;
            PassThruMaskMsg1.Data[3] = 0xff;
            PassThruPatternMsg1.ProtocolID = 6; // ISO15765
            PassThruPatternMsg1.RxStatus = 0;
            PassThruPatternMsg1.TxFlags = 0x40; // ISO15765_FRAME_PAD
            PassThruPatternMsg1.Timestamp = 0;
            PassThruPatternMsg1.DataSize = 4;
            PassThruPatternMsg1.ExtraDataIndex = 0;
            PassThruPatternMsg1.Data[0] = 0x00;
            PassThruPatternMsg1.Data[1] = 0x00;
            // The pattern ID is 00 00 followed by two bytes taken from Response. Its high byte
            // comes from the first character, prefixed by a localized string. Its low byte comes
            // from characters 1 and 2. Response needs at least three characters, or Substring
            // throws ArgumentOutOfRangeException.
            PassThruPatternMsg1.Data[2] = (byte)Variables_globales.Convert_Hexa_Decimal(Localizer.ge(617567952) + Variables_globales.Response.Substring(0, 1));
            PassThruPatternMsg1.Data[3] = (byte)Variables_globales.Convert_Hexa_Decimal(Variables_globales.Response.Substring(1, 2));
            PassThruFlowControlMsg1.ProtocolID = 6;
            PassThruFlowControlMsg1.RxStatus = 0;
            PassThruFlowControlMsg1.TxFlags = 0x40; // ISO15765_FRAME_PAD
            PassThruFlowControlMsg1.Timestamp = 0;
            PassThruFlowControlMsg1.DataSize = 4;
            PassThruFlowControlMsg1.ExtraDataIndex = 0;
            PassThruFlowControlMsg1.Data[0] = 0x00;
            PassThruFlowControlMsg1.Data[1] = 0x00;
            // The request ID's low byte is the reply's low byte minus 8. For example, Response
            // "7E8" gives 0xE8 = 232, so ResultHexa = 224 and Request ends in "E0". If the low
            // byte is under 8 the result goes negative. Then 0x05 gives -3, which X2 prints as
            // "FFFFFFFD", and the byte cast below turns it into 0xFD.
            int ResultHexa = Variables_globales.Convert_Hexa_Decimal(Variables_globales.Response.Substring(1, 2)) - 8;
            // Request is rebuilt here and parsed again when the transmit frame is filled in, so
            // this line has to stay ahead of the write.
            Variables_globales.Request = Localizer.ge(617568679) + ResultHexa.ToString("X2");
            // The flow-control ID's high byte is fixed at 0x07 and not taken from Response. Its
            // low byte repeats the minus-8 value computed above.
            PassThruFlowControlMsg1.Data[2] = 0x07;
            PassThruFlowControlMsg1.Data[3] = (byte)(Variables_globales.Convert_Hexa_Decimal(Variables_globales.Response.Substring(1, 2)) - 8);
            // FLOW_CONTROL_FILTER links the mask, pattern and flow-control frame, so the driver
            // answers multi-frame replies on the request ID. The filter id it returns is kept in
            // the global uint32_MsgId.
            ret = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.uint32_ChannelId, WrapperGodiagJ2534.FLOW_CONTROL_FILTER,
                                                            PassThruMaskMsg1, PassThruPatternMsg1, PassThruFlowControlMsg1, out Variables_globales.uint32_MsgId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Start Flow Control Filter for 6C1 Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("Start Flow Control Filter for " + Variables_globales.Request + "  " + Variables_globales.Response + Localizer.ge(617569200), true);
                Variables_globales.BULD_TRAME("Filter ID(Flow Control) :" + Variables_globales.uint32_MsgId.ToString(), false);
            }
            // This second clear drops anything queued while the filter was being set up. The first
            // read below should then see the reply to this method's own request.
            ret = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearTxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearTxBuffer Ok", false);
            ret = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearRxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearRxBuffer Ok", false);
            // The transmit ID bytes are parsed back out of Request: Data[2] from its first
            // character with the same localized prefix, and Data[3] from characters 1 and 2.
            var txMsg8101 = new WrapperGodiagJ2534.PASSTHRU_MSG[1];
            txMsg8101[0] = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            txMsg8101[0].ProtocolID = 6;
            txMsg8101[0].TxFlags = 0x40;//ISO15765 PAD
            txMsg8101[0].Data[0] = 0x00;
            txMsg8101[0].Data[1] = 0x00;
            txMsg8101[0].Data[2] = (byte)Variables_globales.Convert_Hexa_Decimal(Localizer.ge(617567952) + Variables_globales.Request.Substring(0, 1));
            txMsg8101[0].Data[3] = (byte)Variables_globales.Convert_Hexa_Decimal(Variables_globales.Request.Substring(1, 2));
            // "01 00" is an OBD-II service 01, PID 00 request. Each hex string is converted and
            // placed after the four ID bytes, so DataSize becomes 2 + 4 = 6.
            string[] HEXA_Msg8101 = { "01", "00" };
            txMsg8101[0].DataSize = System.Convert.ToByte(HEXA_Msg8101.Length + 4);
            for (int compteur = 0; compteur < HEXA_Msg8101.Length; compteur++)
            {
                txMsg8101[0].Data[compteur + 4] = (byte)Variables_globales.Convert_Hexa_Decimal(HEXA_Msg8101[compteur]);
            }
            // NumMsgs_Send goes in by ref holding the number of frames to write. The 500 is the
            // write timeout handed to the driver.
            uint NumMsgs_Send = 1;
            ret = WrapperGodiagJ2534.WriteMessages(Variables_globales.uint32_ChannelId, txMsg8101, ref NumMsgs_Send, 500);
            // A write error is only logged. The following "Send" line is still logged and the read
            // loop still runs.
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Send (7DF8101)Path Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            Variables_globales.BULD_TRAME("Send (7DF8101)", false);
            // The flag is reset before reading. A value left by an earlier session cannot be
            // returned unless code run inside the loop sets it again.
            Variables_globales.ErrorFlagRsp1 = false;
            bool RspOK = false;
            int RCV_Cpt = 0;
            // At most three reads of one frame each, with 200 as the read timeout. The loop stops
            // at the first accepted frame even if processing it leaves ErrorFlagRsp1 false, so a
            // reply that fails processing is not read again.
            do
            {
                RCV_Cpt = RCV_Cpt + 1;
                Variables_globales.BULD_TRAME("COUNTER ANALYSING:" + RCV_Cpt.ToString(), false);
                // The count is set back to 1 on each pass because ReadMessages writes back, by
                // ref, how many frames it actually returned.
                NumMsgs_Send = 1;
                WrapperGodiagJ2534.PASSTHRU_MSG[] rxMsg8101;
                ret = WrapperGodiagJ2534.ReadMessages(Variables_globales.uint32_ChannelId, out rxMsg8101, ref NumMsgs_Send, 200);
                switch (ret)
                {
                    case 0:
                        Variables_globales.BULD_TRAME("Read 8101 Data from CAN Direct", false);
                        RspOK = true;
                        // RxStatus bit 0x08 is logged as a copy of data sent by this side, and bit
                        // 0x02 as old bus data. Either one clears RspOK, so the frame is still
                        // dumped to the log but not processed, and the loop reads again.
                        if ((rxMsg8101[0].RxStatus & 8) == 8)
                        {
                            Variables_globales.BULD_TRAME("TX_MSG_Type: Equal Send Data from UC", false);
                            RspOK = false;
                        }
                        if ((rxMsg8101[0].RxStatus & 2) == 2)
                        {
                            Variables_globales.BULD_TRAME("FillData: Equal Old data from CAN-BUS", false);
                            RspOK = false;
                        }
                        // Builds a log line with the timestamp, size and one two-digit hex pair
                        // per byte. A six-byte frame gives six pairs, each followed by a space.
                        string ChTmp = "TimeStame:" + rxMsg8101[0].Timestamp.ToString() + " Datasize:" + rxMsg8101[0].DataSize.ToString();
                        ChTmp = ChTmp + " Data:";
                        for (int compteur = 0; compteur < rxMsg8101[0].DataSize; compteur++)
                        {
                            ChTmp = ChTmp + rxMsg8101[0].Data[compteur].ToString("X2") + " ";
                        }
                        Variables_globales.BULD_TRAME("Read 8101 Status :" + ChTmp, true);
                        if (RspOK == true)
                        {
                            // The frame is rebuilt with protocol 6 and handed to StoreKeyBlock
                            // with 0 as its second argument. ErrorFlagRsp1 is checked right after,
                            // and its value at this point decides both the log text and the
                            // method's result.
                            string CheckRtnMSG = Variables_globales.Rebuild_Can_Direct_Rsp(rxMsg8101[0], 6);
                            Variables_globales.BULD_TRAME("Rebuied CANDirectMsg :" + CheckRtnMSG, true);
                            StoreKeyBlock(CheckRtnMSG, 0);
                            if (Variables_globales.ErrorFlagRsp1 == true)
                                Variables_globales.BULD_TRAME("PROCESS RSP1 DONE OK", false);
                            else
                                Variables_globales.BULD_TRAME("PROCESS RSP1 ERROR", false);
                        }
                        break;
                    // Any non-zero status, a read timeout included, counts as no reply. RspOK
                    // stays false, so the loop reads again until three reads are used.
                    default:
                        Variables_globales.BULD_TRAME("Read 8101 Status Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), true);
                        RspOK = false;
                        break;
                }
            } while (RspOK == false && RCV_Cpt < 3);
            Variables_globales.BULD_TRAME("----------------------------------------------------------", false);
            Variables_globales.BULD_TRAME("Connect Status :(" + Variables_globales.ErrorFlagRsp1.ToString() + Localizer.ge(617569411), false);
            Variables_globales.BULD_TRAME("----------------------------------------------------------", false);
            // Returns the shared flag, not RspOK. A frame that was received but whose processing
            // left the flag false still yields false.
            return Variables_globales.ErrorFlagRsp1;
        }
        #endregion
        #region Connexion CAN 29 bits
        /// <summary>
        /// Runs the same sequence on 29-bit ISO 15765 identifiers. Here Response is a single hex
        /// byte naming the ECU address. The request ID is built from that byte by swapping the two
        /// address bytes, with no minus-8 offset.
        /// </summary>
        public bool InitCanExtendedSession()
        {
            // As in the 11-bit method, ret carries each J2534 status, and a non-zero value is only
            // logged.
            uint ret = 0;
            int Baudrate;
            // wProtocol 7 selects 500 kbit/s and anything else 250 kbit/s. The CAN_29BIT_ID
            // connect flag puts the channel on extended identifiers.
            if (Variables_globales.wProtocol == 7)
            {
                ret = WrapperGodiagJ2534.ConnectChannel(Variables_globales.uint32_DeviceId, 6, (uint)PassthroughTxMsgFlags.CAN_29BIT_ID, 500000, out Variables_globales.uint32_ChannelId);
                Baudrate = 500000;
            }
            else
            {
                ret = WrapperGodiagJ2534.ConnectChannel(Variables_globales.uint32_DeviceId, 6, (uint)PassthroughTxMsgFlags.CAN_29BIT_ID, 250000, out Variables_globales.uint32_ChannelId);
                Baudrate = 250000;
            }
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("KL 15765 Connect Status Error : " + Baudrate.ToString() + Localizer.ge(617568964) + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("KL 15765 Connect Status Ok : " + Baudrate.ToString() + Localizer.ge(617568808) + Variables_globales.uint32_ChannelId.ToString(), false);
            }
            // Drops filters left from any earlier setup, so the single flow-control filter below
            // controls reception.
            ret = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Read Vbat Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            Variables_globales.BULD_TRAME("Ecu Connect", false);
            ret = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearTxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearTxBuffer Ok", false);
            // Clearing both queues before the filter starts leaves no frames from before this
            // session.
            ret = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearRxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearRxBuffer Ok", false);
            var PassThruMaskMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            var PassThruPatternMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            var PassThruFlowControlMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            PassThruMaskMsg1.ProtocolID = 6;//ProtocolID ISO15765
            PassThruMaskMsg1.RxStatus = 0;
            PassThruMaskMsg1.TxFlags = 0x140; // ISO15765_ADDR_TYPE=0x100 and ISO15765_FRAME_PAD 
            PassThruMaskMsg1.Timestamp = 0;
            PassThruMaskMsg1.DataSize = 4; // 4 bytes for CAN29
            PassThruMaskMsg1.ExtraDataIndex = 0;
            PassThruMaskMsg1.Data[0] = 0xff;
            PassThruMaskMsg1.Data[1] = 0xff;
            PassThruMaskMsg1.Data[2] = 0xff;
            PassThruMaskMsg1.Data[3] = 0xff;
            PassThruPatternMsg1.ProtocolID = 6; // ISO15765
            PassThruPatternMsg1.RxStatus = 0;
            PassThruPatternMsg1.TxFlags = 0x140; // ISO15765_ADDR_TYPE=0x100 and  ISO15765_FRAME_PAD
            PassThruPatternMsg1.Timestamp = 0;
            PassThruPatternMsg1.DataSize = 4;
            PassThruPatternMsg1.ExtraDataIndex = 0;
            // The pattern ID is 0x18 (24), 0xDA, 0xF1 and then the ECU byte, so only replies
            // addressed to tester 0xF1 from that ECU match. For example, Response "10" gives
            // pattern 18 DA F1 10, while the flow-control and request ID become 18 DA 10 F1.
            PassThruPatternMsg1.Data[0] = 24;
            PassThruPatternMsg1.Data[1] = 0xda;
            PassThruPatternMsg1.Data[2] = 0xf1;
            // The cast to byte keeps only the low eight bits of the converted Response value. The
            // ID is therefore only correct when Response holds one byte.
            PassThruPatternMsg1.Data[3] = (byte)Variables_globales.Convert_Hexa_Decimal(Variables_globales.Response);
            // Request is set equal to Response so the transmit frame built below addresses the
            // same ECU.
            Variables_globales.Request = Variables_globales.Response;
            PassThruFlowControlMsg1.ProtocolID = 6;
            PassThruFlowControlMsg1.RxStatus = 0;
            PassThruFlowControlMsg1.TxFlags = 0x140; // ISO15765_ADDR_TYPE=0x100 and  ISO15765_FRAME_PAD
            PassThruFlowControlMsg1.Timestamp = 0;
            PassThruFlowControlMsg1.DataSize = 4;
            PassThruFlowControlMsg1.ExtraDataIndex = 0;
            // The flow-control frame swaps the last two bytes relative to the pattern: the ECU
            // byte comes third and 0xF1 last.
            PassThruFlowControlMsg1.Data[0] = 24;
            PassThruFlowControlMsg1.Data[1] = 0xda;
            PassThruFlowControlMsg1.Data[2] = (byte)Variables_globales.Convert_Hexa_Decimal(Variables_globales.Response);
            PassThruFlowControlMsg1.Data[3] = 0xf1;
            ret = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.uint32_ChannelId, WrapperGodiagJ2534.FLOW_CONTROL_FILTER,
                                                            PassThruMaskMsg1, PassThruPatternMsg1, PassThruFlowControlMsg1, out Variables_globales.uint32_MsgId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Start Flow Control Filter for 6C1 Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("Start Flow Control Filter for 15765 " + Variables_globales.Response + Localizer.ge(617569200), false);
                Variables_globales.BULD_TRAME("Filter ID(Flow Control) :" + Variables_globales.uint32_MsgId.ToString(), false);
            }
            // This second clear drops anything queued while the filter was being set up, so the
            // read loop starts on an empty receive queue.
            ret = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearTxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearTxBuffer Ok", false);
            ret = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearRxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearRxBuffer Ok", false);
            // The request uses the same four ID bytes as the flow-control frame. The OBD bytes 01
            // 00 follow them, giving DataSize 2 + 4 = 6.
            var txMsg8101 = new WrapperGodiagJ2534.PASSTHRU_MSG[1];
            txMsg8101[0] = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            txMsg8101[0].ProtocolID = 6;
            txMsg8101[0].TxFlags = 0x140;//ISO15765 ISO15765_ADDR_TYPE and ISO15765 PAD
            txMsg8101[0].Data[0] = 24;
            txMsg8101[0].Data[1] = 0xda;
            txMsg8101[0].Data[2] = (byte)Variables_globales.Convert_Hexa_Decimal(Variables_globales.Request);
            txMsg8101[0].Data[3] = 0xf1;
            string[] HEXA_Msg8101 = { "01", "00" };
            txMsg8101[0].DataSize = System.Convert.ToByte(HEXA_Msg8101.Length + 4);
            for (int compteur = 0; compteur < HEXA_Msg8101.Length; compteur++)
            {
                txMsg8101[0].Data[compteur + 4] = (byte)Variables_globales.Convert_Hexa_Decimal(HEXA_Msg8101[compteur]);
            }
            uint NumMsgs_Send = 1;
            // A write failure is logged, and the read loop below still runs.
            ret = WrapperGodiagJ2534.WriteMessages(Variables_globales.uint32_ChannelId, txMsg8101, ref NumMsgs_Send, 500);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Send (7DF8101)Path Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            Variables_globales.BULD_TRAME("Send (7DF8101)", false);
            // Resetting the shared flag here means only processing inside this loop can turn the
            // result true.
            Variables_globales.ErrorFlagRsp1 = false;
            bool RspOK = false;
            int RCV_Cpt = 0;

            // Up to three single-frame reads with a 200 timeout. The loop ends at the first frame
            // that passes the status checks, whatever its processing returns.
            do
            {
                RCV_Cpt = RCV_Cpt + 1;
                Variables_globales.BULD_TRAME("COUNTER ANALYSING:" + RCV_Cpt.ToString(), false);
                // ReadMessages overwrites this count by ref, so it is set back to 1 before each
                // read.
                NumMsgs_Send = 1;
                WrapperGodiagJ2534.PASSTHRU_MSG[] rxMsg8101;
                ret = WrapperGodiagJ2534.ReadMessages(Variables_globales.uint32_ChannelId, out rxMsg8101, ref NumMsgs_Send, 200);
                switch (ret)
                {
                    case 0:
                        Variables_globales.BULD_TRAME("Read 8101 Data from CAN Direct", false);
                        RspOK = true;
                        // Frames flagged with RxStatus 0x08 or 0x02 are logged and skipped by
                        // clearing RspOK. The next pass then reads another frame.
                        if ((rxMsg8101[0].RxStatus & 8) == 8)
                        {
                            Variables_globales.BULD_TRAME("TX_MSG_Type: Equal Send Data from UC", false);
                            RspOK = false;
                        }
                        if ((rxMsg8101[0].RxStatus & 2) == 2)
                        {
                            Variables_globales.BULD_TRAME("FillData: Equal Old data from CAN-BUS", false);
                            RspOK = false;
                        }
                        string ChTmp = "TimeStame:" + rxMsg8101[0].Timestamp.ToString() + " Datasize:" + rxMsg8101[0].DataSize.ToString();
                        ChTmp = ChTmp + " Data:";
                        for (int compteur = 0; compteur < rxMsg8101[0].DataSize; compteur++)
                        {
                            ChTmp = ChTmp + rxMsg8101[0].Data[compteur].ToString("X2") + " ";
                        }
                        Variables_globales.BULD_TRAME("Read 8101 Status :" + ChTmp, false);
                        if (RspOK == true)
                        {
                            // The reply is rebuilt with protocol 6 and passed to StoreKeyBlock.
                            // The flag checked next decides the log text and the return value.
                            string CheckRtnMSG = Variables_globales.Rebuild_Can_Direct_Rsp(rxMsg8101[0], 6);
                            Variables_globales.BULD_TRAME("Rebuied CANDirectMsg :" + CheckRtnMSG, false);
                            StoreKeyBlock(CheckRtnMSG, 0);
                            if (Variables_globales.ErrorFlagRsp1 == true)
                                Variables_globales.BULD_TRAME("PROCESS RSP1 DONE OK", false);
                            else
                                Variables_globales.BULD_TRAME("PROCESS RSP1 ERROR", false);
                        }
                        break;
                    // Non-zero read status, timeouts included, is logged and counts as no reply.
                    default:
                        Variables_globales.BULD_TRAME("Read 8101 Status Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
                        RspOK = false;
                        break;
                }
            } while (RspOK == false && RCV_Cpt < 3);
            Variables_globales.BULD_TRAME("----------------------------------------------------------", false);
            Variables_globales.BULD_TRAME("Connect Status :(" + Variables_globales.ErrorFlagRsp1.ToString() + Localizer.ge(617569411), false);
            Variables_globales.BULD_TRAME("----------------------------------------------------------", false);
            // The shared flag is the result, so a received reply with failed processing still
            // returns false.
            return Variables_globales.ErrorFlagRsp1;
        }
        #endregion
        #region Connexion KWP2000
        /// <summary>
        /// Opens an ISO 14230 channel at 10400 baud and starts a pass filter for frames whose
        /// second byte is 0xF1 and whose third byte is the ECU address from Response. It then sends
        /// a five-byte request and reads up to three times. There is no speed choice here, and
        /// wProtocol is not read.
        /// </summary>
        public bool InitKwpSession()
        {
            // The ProtocolID enum value is used for the connect, while the filter and transmit
            // frames below write the numeric id 4 directly.
            uint ret = WrapperGodiagJ2534.ConnectChannel(Variables_globales.uint32_DeviceId, (uint)WrapperGodiagJ2534.ProtocolID.ISO14230, 0, 10400, out Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("J1850VPW Connect Status Error : " + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("J1850VPW  Connect Status Ok : " + Variables_globales.uint32_ChannelId.ToString(), false);
            }
            // Clears filters left from earlier use, so only the pass filter set below lets frames
            // into the receive queue.
            ret = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Read Vbat Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            Variables_globales.BULD_TRAME("Ecu Connect", false);
            ret = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearTxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearTxBuffer Ok", false);
            // Both queues are cleared before and again after the filter starts, so the read loop
            // only sees traffic that arrives after the request.
            ret = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearRxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearRxBuffer Ok", false);
            var PassThruMaskMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            var PassThruPatternMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            var PassThruFlowControlMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            PassThruMaskMsg1.ProtocolID = 4;//ProtocolID ISO14230
            PassThruMaskMsg1.RxStatus = 0;
            PassThruMaskMsg1.TxFlags = 0;
            PassThruMaskMsg1.Timestamp = 0;
            PassThruMaskMsg1.DataSize = 3;
            PassThruMaskMsg1.ExtraDataIndex = 0;
            // The mask's first byte is 0x00, so a frame's first byte is ignored, while bytes two
            // and three must match exactly. For example, Response "11" lets through any frame of
            // the form xx F1 11.
            PassThruMaskMsg1.Data[0] = 0x00;
            PassThruMaskMsg1.Data[1] = 0xff;
            PassThruMaskMsg1.Data[2] = 0xff;
            PassThruPatternMsg1.ProtocolID = 4; // ISO14230
            PassThruPatternMsg1.RxStatus = 0;
            PassThruPatternMsg1.TxFlags = 0;
            PassThruPatternMsg1.Timestamp = 0;
            PassThruPatternMsg1.DataSize = 3;
            PassThruPatternMsg1.ExtraDataIndex = 0;
            PassThruPatternMsg1.Data[0] = 0x00;
            PassThruPatternMsg1.Data[1] = 0xf1;
            // Response must convert to a value that fits one byte; the cast keeps only the low
            // eight bits.
            PassThruPatternMsg1.Data[2] = (byte)Variables_globales.Convert_Hexa_Decimal(Variables_globales.Response);
            PassThruFlowControlMsg1.ProtocolID = 4;
            PassThruFlowControlMsg1.RxStatus = 0;
            PassThruFlowControlMsg1.TxFlags = 0;
            PassThruFlowControlMsg1.Timestamp = 0;
            PassThruFlowControlMsg1.DataSize = 3;
            PassThruFlowControlMsg1.ExtraDataIndex = 0;
            PassThruFlowControlMsg1.Data[0] = 0x00;
            PassThruFlowControlMsg1.Data[1] = 0x00;
            PassThruFlowControlMsg1.Data[2] = 0x00;
            // PASS_FILTER admits frames that match mask and pattern into the receive queue, with
            // no flow-control handling. Its filter id is stored in uint32_MsgId.
            ret = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.uint32_ChannelId, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER,
                                                            PassThruMaskMsg1, PassThruPatternMsg1, PassThruFlowControlMsg1, out Variables_globales.uint32_MsgId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Start Flow Control Filter for 6C1 Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("Start Flow Control Filter for J1850" + Variables_globales.Response + Localizer.ge(617569200), false);
                Variables_globales.BULD_TRAME("Filter ID(Flow Control) :" + Variables_globales.uint32_MsgId.ToString(), false);
            }
            ret = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearTxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearTxBuffer Ok", false);
            ret = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearRxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearRxBuffer Ok", false);
            // The request is the three header bytes C2 33 F1 followed by 01 00. DataSize 5 counts
            // the header and payload, and no checksum byte is placed in Data. Replies carry 0xF1
            // as their second byte, which matches the filter pattern.
            var txMsg8101 = new WrapperGodiagJ2534.PASSTHRU_MSG[1];
            txMsg8101[0] = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            txMsg8101[0].ProtocolID = 4;
            txMsg8101[0].TxFlags = 0;
            txMsg8101[0].Data[0] = 0xC2;
            txMsg8101[0].Data[1] = 0x33;
            txMsg8101[0].Data[2] = 0xf1;
            txMsg8101[0].Data[3] = 0x01;
            txMsg8101[0].Data[4] = 0x00;
            txMsg8101[0].DataSize = 5;
            uint NumMsgs_Send = 1;
            // A write error is only logged, and the read loop still runs.
            ret = WrapperGodiagJ2534.WriteMessages(Variables_globales.uint32_ChannelId, txMsg8101, ref NumMsgs_Send, 500);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Send (7DF8101)Path Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("Send (7DF8101)", false);
            }
            // The shared flag is reset so that only processing in this loop can make the result
            // true.
            Variables_globales.ErrorFlagRsp1 = false;
            bool RspOK = false;
            int RCV_Cpt = 0;

            // At most three single-frame reads, each with a 200 timeout. The first frame that
            // passes the status checks ends the loop.
            do
            {
                RCV_Cpt = RCV_Cpt + 1;
                Variables_globales.BULD_TRAME("COUNTER ANALYSING:" + RCV_Cpt.ToString(), false);
                // The count is reset because ReadMessages writes back, by ref, how many frames it
                // returned.
                NumMsgs_Send = 1;
                WrapperGodiagJ2534.PASSTHRU_MSG[] rxMsg8101;
                ret = WrapperGodiagJ2534.ReadMessages(Variables_globales.uint32_ChannelId, out rxMsg8101, ref NumMsgs_Send, 200);
                switch (ret)
                {
                    case 0:
                        Variables_globales.BULD_TRAME("Read 8101 Data from CAN Direct", false);
                        RspOK = true;
                        // RxStatus bits 0x08 and 0x02 mark frames the code does not accept. They
                        // are logged and the loop reads again.
                        if ((rxMsg8101[0].RxStatus & 8) == 8)
                        {
                            Variables_globales.BULD_TRAME("TX_MSG_Type: Equal Send Data from UC", false);
                            RspOK = false;
                        }
                        if ((rxMsg8101[0].RxStatus & 2) == 2)
                        {
                            Variables_globales.BULD_TRAME("FillData: Equal Old data from CAN-BUS", false);
                            RspOK = false;
                        }
                        string ChTmp = "TimeStame:" + rxMsg8101[0].Timestamp.ToString() + " Datasize:" + rxMsg8101[0].DataSize.ToString();
                        ChTmp = ChTmp + " Data:";
                        for (int compteur = 0; compteur < rxMsg8101[0].DataSize; compteur++)
                        {
                            ChTmp = ChTmp + rxMsg8101[0].Data[compteur].ToString("X2") + " ";
                        }
                        Variables_globales.BULD_TRAME("Read 8101 Status :" + ChTmp, false);
                        if (RspOK == true)
                        {
                            // The reply is rebuilt with protocol 4, matching ISO 14230, before
                            // StoreKeyBlock processes it.
                            string CheckRtnMSG = Variables_globales.Rebuild_Can_Direct_Rsp(rxMsg8101[0], 4);
                            Variables_globales.BULD_TRAME("Rebuied CANDirectMsg :" + CheckRtnMSG, false);
                            StoreKeyBlock(CheckRtnMSG, 0);
                            if (Variables_globales.ErrorFlagRsp1 == true)
                                Variables_globales.BULD_TRAME("PROCESS RSP1 DONE OK", false);
                            else
                                Variables_globales.BULD_TRAME("PROCESS RSP1 ERROR", false);
                        }
                        break;
                    default:
                        // Any non-zero read status, a timeout included, is logged and treated as
                        // no reply.
                        Variables_globales.BULD_TRAME("Read 8101 Status Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
                        RspOK = false;
                        break;
                }
            } while (RspOK == false && RCV_Cpt < 3);
            Variables_globales.BULD_TRAME("----------------------------------------------------------", false);
            Variables_globales.BULD_TRAME("Connect Status :(" + Variables_globales.ErrorFlagRsp1.ToString() + Localizer.ge(617569411), false);
            Variables_globales.BULD_TRAME("----------------------------------------------------------", false);
            // The return value is the shared flag, not whether a frame arrived.
            return Variables_globales.ErrorFlagRsp1;
        }
        #endregion
        #region Connexion ISO9141
        /// <summary>
        /// Opens an ISO 9141 channel at 10400 baud and starts a pass filter that needs all three
        /// header bytes to match 48 6B and the ECU byte from Response. It then sends a five-byte
        /// request and reads up to three times, returning the shared ErrorFlagRsp1.
        /// </summary>
        public bool InitIso9141Session()
        {
            // The baud rate is fixed, as in the ISO 14230 method, and wProtocol is not consulted.
            uint ret = WrapperGodiagJ2534.ConnectChannel(Variables_globales.uint32_DeviceId, (uint)WrapperGodiagJ2534.ProtocolID.ISO9141, 0, 10400, out Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("J1850VPW Connect Status Error : " + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("J1850PWM  Connect Status Ok : " + Variables_globales.uint32_ChannelId.ToString(), false);
            }
            // Filters from earlier use are cleared first, so the pass filter below alone controls
            // reception.
            ret = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Read Vbat Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            Variables_globales.BULD_TRAME("Ecu Connect", false);
            ret = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearTxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("ClearTxBuffer Ok", false);
            }
            // The buffers are cleared before the filter starts and again afterwards, so the read
            // loop starts empty.
            ret = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearRxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearRxBuffer Ok", false);
            var PassThruMaskMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            var PassThruPatternMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            var PassThruFlowControlMsg1 = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            PassThruMaskMsg1.ProtocolID = 3;//ProtocolID ISO9141
            PassThruMaskMsg1.RxStatus = 0;
            PassThruMaskMsg1.TxFlags = 0;
            PassThruMaskMsg1.Timestamp = 0;
            PassThruMaskMsg1.DataSize = 3;
            PassThruMaskMsg1.ExtraDataIndex = 0;
            // An all-ones mask compares all three bytes, so a frame passes only with an exact
            // header. For example, Response "10" admits only frames beginning 48 6B 10.
            PassThruMaskMsg1.Data[0] = 0xff;
            PassThruMaskMsg1.Data[1] = 0xff;
            PassThruMaskMsg1.Data[2] = 0xff;
            PassThruPatternMsg1.ProtocolID = 3; // ISO9141
            PassThruPatternMsg1.RxStatus = 0;
            PassThruPatternMsg1.TxFlags = 0;
            PassThruPatternMsg1.Timestamp = 0;
            PassThruPatternMsg1.DataSize = 3;
            PassThruPatternMsg1.ExtraDataIndex = 0;
            PassThruPatternMsg1.Data[0] = 0x48;
            PassThruPatternMsg1.Data[1] = 0x6b;
            // Response must convert to a single byte here, since the cast keeps only its low eight
            // bits.
            PassThruPatternMsg1.Data[2] = (byte)Variables_globales.Convert_Hexa_Decimal(Variables_globales.Response);
            PassThruFlowControlMsg1.ProtocolID = 3;
            PassThruFlowControlMsg1.RxStatus = 0;
            PassThruFlowControlMsg1.TxFlags = 0;
            PassThruFlowControlMsg1.Timestamp = 0;
            PassThruFlowControlMsg1.DataSize = 3;
            PassThruFlowControlMsg1.ExtraDataIndex = 0;
            PassThruFlowControlMsg1.Data[0] = 0x00;
            PassThruFlowControlMsg1.Data[1] = 0x00;
            PassThruFlowControlMsg1.Data[2] = 0x00;
            // The pass filter admits matching frames into the receive queue, and its id is stored
            // in uint32_MsgId.
            ret = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.uint32_ChannelId, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER,
                                                            PassThruMaskMsg1, PassThruPatternMsg1, PassThruFlowControlMsg1, out Variables_globales.uint32_MsgId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Start Flow Control Filter for 6C1 Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("Start Flow Control Filter for CAN by Tape3 Filter " + Variables_globales.Response + Localizer.ge(617569200), false);
                Variables_globales.BULD_TRAME("Filter ID(Flow Control) :" + Variables_globales.uint32_MsgId.ToString(), false);
            }
            ret = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearTxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearTxBuffer Ok", false);
            // This second clear drops anything queued while the filter was being set up.
            ret = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.uint32_ChannelId);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("ClearRxBuffer Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else Variables_globales.BULD_TRAME("ClearRxBuffer Ok", false);
            var txMsg8101 = new WrapperGodiagJ2534.PASSTHRU_MSG[1];
            txMsg8101[0] = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
            txMsg8101[0].ProtocolID = 3;
            txMsg8101[0].TxFlags = 0;
            // The request header is 68 6A F1, followed by 01 00, with DataSize 5 and no checksum
            // byte in Data. The reply pattern starts 48 6B instead, so a frame with this request's
            // own header never matches the filter.
            txMsg8101[0].Data[0] = 0x68;
            txMsg8101[0].Data[1] = 0x6a;
            txMsg8101[0].Data[2] = 0xf1;
            txMsg8101[0].Data[3] = 0x01;
            txMsg8101[0].Data[4] = 0x00;
            txMsg8101[0].DataSize = 5;
            uint NumMsgs_Send = 1;
            // A write error is logged, and the read loop still runs.
            ret = WrapperGodiagJ2534.WriteMessages(Variables_globales.uint32_ChannelId, txMsg8101, ref NumMsgs_Send, 500);
            if (ret != 0)
            {
                Variables_globales.BULD_TRAME("Send (7DF8101)Path Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
            }
            else
            {
                Variables_globales.BULD_TRAME("Send (7DF8101)", false);
            }
            // The flag is reset so a value from an earlier session cannot be returned unless
            // processing in the loop sets it again.
            Variables_globales.ErrorFlagRsp1 = false;
            bool RspOK = false;
            int RCV_Cpt = 0;
            // At most three single-frame reads with a 200 timeout. The loop stops at the first
            // frame that passes the status checks.
            do
            {
                RCV_Cpt = RCV_Cpt + 1;
                Variables_globales.BULD_TRAME("COUNTER ANALYSING:" + RCV_Cpt.ToString(), false);
                // ReadMessages updates this count by ref, so it is set back to 1 before each read.
                NumMsgs_Send = 1;
                WrapperGodiagJ2534.PASSTHRU_MSG[] rxMsg8101;
                ret = WrapperGodiagJ2534.ReadMessages(Variables_globales.uint32_ChannelId, out rxMsg8101, ref NumMsgs_Send, 200);
                switch (ret)
                {
                    case 0:
                        Variables_globales.BULD_TRAME("Read 8101 Data from CAN Direct", false);
                        RspOK = true;
                        // Frames with RxStatus bit 0x08 or 0x02 are dumped to the log but not
                        // processed, and the loop reads again.
                        if ((rxMsg8101[0].RxStatus & 8) == 8)
                        {
                            Variables_globales.BULD_TRAME("TX_MSG_Type: Equal Send Data from UC", false);
                            RspOK = false;
                        }
                        if ((rxMsg8101[0].RxStatus & 2) == 2)
                        {
                            Variables_globales.BULD_TRAME("FillData: Equal Old data from CAN-BUS", false);
                            RspOK = false;
                        }
                        string ChTmp = "TimeStame:" + rxMsg8101[0].Timestamp.ToString() + " Datasize:" + rxMsg8101[0].DataSize.ToString();
                        ChTmp = ChTmp + " Data:";
                        for (int compteur = 0; compteur < rxMsg8101[0].DataSize; compteur++)
                        {
                            ChTmp = ChTmp + rxMsg8101[0].Data[compteur].ToString("X2") + " ";
                        }
                        Variables_globales.BULD_TRAME("Read 8101 Status :" + ChTmp, true);
                        if (RspOK == true)
                        {
                            // The reply is rebuilt with protocol 3, matching ISO 9141, and passed
                            // to StoreKeyBlock with 0 as its second argument.
                            string CheckRtnMSG = Variables_globales.Rebuild_Can_Direct_Rsp(rxMsg8101[0], 3);
                            Variables_globales.BULD_TRAME("Rebuied CANDirectMsg :" + CheckRtnMSG, false);
                            StoreKeyBlock(CheckRtnMSG, 0);
                            if (Variables_globales.ErrorFlagRsp1 == true)
                                Variables_globales.BULD_TRAME("PROCESS RSP1 DONE OK", false);
                            else
                                Variables_globales.BULD_TRAME("PROCESS RSP1 ERROR", false);
                        }
                        break;
                    default:
                        // Any non-zero status, a timeout included, counts as no reply for this
                        // pass.
                        Variables_globales.BULD_TRAME("Read 8101 Status Error :" + ret.ToString(Localizer.ge(617573217)) + " " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
                        RspOK = false;
                        break;
                }
            } while (RspOK == false && RCV_Cpt < 3);
            Variables_globales.BULD_TRAME("----------------------------------------------------------", false);
            Variables_globales.BULD_TRAME("Connect Status :(" + Variables_globales.ErrorFlagRsp1.ToString() + Localizer.ge(617569411), false);
            Variables_globales.BULD_TRAME("----------------------------------------------------------", false);
            // Returns the shared flag, so false covers no reply, rejected frames and processing
            // that did not succeed.
            return Variables_globales.ErrorFlagRsp1;
        }
        #endregion
    }
}
