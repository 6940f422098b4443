using System;
using System.Windows;
using System.Windows.Controls;
using static ObdDiagScanWpf.WrapperGodiagJ2534;
using ObdDiagScanWpf.diagport.cmglob;
using System.Windows.Threading;

namespace ObdDiagScanWpf
{
    public sealed partial class ConnectEtape1 : Page
    {
        /// <summary>
        /// Returns status, which is true only when the selected case's read loop recorded at least
        /// one response while premier_reponseOBD was set. A failed initialisation, the default
        /// case, an IsBusy exit or three empty reads all give false. Only pType selects the switch
        /// case. The side effects go further than the return value: canality_mode and
        /// canality_protocole are overwritten, ulChannelID and ulFilterId are reassigned, and each
        /// recorded response adds one to premier_reponseOBD_nb and one entry to
        /// premier_reponseOBD_mm. A caller that probes several protocols in turn therefore sees the
        /// combined totals.
        /// </summary>
        private bool RunProtocolSequence(Variables_globales.ProtocolType pType, Variables_globales.ConnectionSettings ProtID, int pause_between)
        {
            // ret starts true and no statement in this method assigns it again, so each
            // needrespond |= ret below has the same effect as setting needrespond to true. Every
            // read loop therefore stops after the batch in which the first response is recorded,
            // but the rest of that batch is still processed, logged and possibly counted.
            bool ret = true;
            // The requested protocol is stored as its integer enum value before any connection is
            // tried, so the shared field names this protocol even when ConnectChannel fails
            // further down.
            Variables_globales.canality_mode = (int)pType;
            BusyFlagUpdate nsi_silent = new BusyFlagUpdate(SetButtonEnabled);
            // IsBusy is cleared before any bus work starts. Only the CAN_11bit_500 case tests it
            // between steps. This method never sets it to true, so those tests can stop the
            // sequence only if something outside this method raises the flag while the sequence
            // runs.
            IsBusy = false;
            // Dispatcher.Invoke runs the BusyFlagUpdate delegate, and so SetButtonEnabled with the
            // argument true, synchronously on the page's UI thread and blocks here until it
            // returns. This lets the control change happen correctly even when the probe runs on a
            // worker thread.
            this.Dispatcher.Invoke(nsi_silent, new object[] { true });
            ControlMessageAction chh = new ControlMessageAction(SetControlText);
            // The status label receives Tx309 followed by the enum name from pType.ToString(), for
            // example CAN_29bit_250. Like the button update, it goes through Dispatcher.Invoke so
            // that the label is changed on the UI thread.
            this.Dispatcher.Invoke(chh, new object[] { StatusLabel, Localizer.Tx309 + pType.ToString() });
            // status is the value the method returns. It stays false unless a case reaches its
            // read loop and copies needrespond into it; the failed-initialisation branches and the
            // default case set it to false explicitly.
            Boolean status = false;
            uint ulRet;
            // The channel id left in Variables_globales.ulChannelID by the previous probe is
            // disconnected before a new channel is opened. The result is only logged. A failure,
            // for example when that id no longer names an open channel, does not stop the
            // sequence, and every protocol case then overwrites the id.
            ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
            if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
            {
                // Every error line in this method has the same shape: a Localizer prefix for the
                // step, the return code in hexadecimal, the Tx555 separator, and the code cast to
                // ErrorCode. For a value that matches no ErrorCode member, Enum.ToString prints
                // the number in decimal, so the same code can appear in both hex and decimal on
                // one line.
                String sErr = Localizer.Tx617 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                Variables_globales.Scrive_Form(sErr, false);
            }
            else
            {
                // On success the log shows the id that was just released. The field itself is not
                // cleared here; each protocol case sets it to 0 just before its own
                // ConnectChannel.
                Variables_globales.Scrive_Form(Localizer.Tx549 + Variables_globales.ulChannelID.ToString(), false);
            }
            // These locals are declared once before the switch and are shared by every case. Each
            // case assigns them before reading them, as C# definite-assignment rules require for
            // locals declared outside the switch sections. The msgs arrays are declared inside
            // each do-while body, so every pass gets a fresh array.
            PASSTHRU_MSG[] cmd1Msg;
            string[] lemsg;
            uint NumMsgs;
            uint NumMsgs0;
            // tent counts the read attempts that returned no frame. Each read loop ends when tent
            // reaches 3, so a silent bus costs three reads, each with a timeout argument of 1000.
            int tent = 0;
            // needrespond records whether at least one reply in the current case was counted as a
            // first response. It both ends the retry loop and becomes the returned status.
            bool needrespond;
            PASSTHRU_MSG Mo1Msg;
            PASSTHRU_MSG Mi1Msg;
            PASSTHRU_MSG Maddmsg;
            string mesg;
            PASSTHRU_MSG[] reponse;
            byte idhb, idlb;
            // Each case follows the same order: name the protocol, open a channel, clear both
            // queues, install one pass filter, clear the queues again, send one request, read the
            // replies, then clear the filters and disconnect. The ISO14230 and ISO9141 cases add
            // an initialisation between the first clears and the filter. The J1850 PWM case sets a
            // node address and writes one extra byte before its filter.
            switch (pType)
            {
                case Variables_globales.ProtocolType.CAN_11bit_500:
                    //// Open CAN
                    Variables_globales.canality_protocole = Localizer.Tx324;
                    // The shared id is set to zero just before ConnectChannel writes the new id
                    // through its out argument. Every later wrapper call in this case reads the id
                    // back from the shared field, so nothing else may change ulChannelID while the
                    // sequence runs.
                    Variables_globales.ulChannelID = 0;
                    // A raw CAN channel is opened at 500000 bit/s with connect flags 0, which
                    // keeps 11-bit identifiers; the 29-bit cases pass CAN_29BIT_ID in this
                    // position. Because the channel is raw CAN, the identifier and every payload
                    // byte of the request are built by hand further down.
                    ulRet = WrapperGodiagJ2534.ConnectChannel(Variables_globales.ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.CAN, 0, 500000, out Variables_globales.ulChannelID);
                    // A failed connect is only logged. The case carries on through the buffer
                    // clears, the filter and the request with whatever id came back, and each of
                    // those calls logs its own error. status still ends true only if the read loop
                    // records a reply.
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx554 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx556 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // This is the first of the IsBusy checkpoints, which only this case has. Each
                    // one returns false at once, before ClearMessageFilters and Disconnect. The
                    // channel opened above is then released by the opening Disconnect of the next
                    // call, which acts on the same ulChannelID.
                    if (IsBusy)
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx551, false);
                        status = false;
                        return false;
                    }
                    // The transmit queue is emptied right after connecting, so nothing already
                    // queued on this channel goes out ahead of the request. Like every clear in
                    // this method, an error is logged and the case continues.
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    if (IsBusy)
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx551, false);
                        status = false;
                        return false;
                    }
                    // The receive queue is emptied before the filter exists. A second pair of
                    // clears follows the filter, so the read loop starts from an empty queue
                    // whatever arrived in between.
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    if (IsBusy)
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx551, false);
                        status = false;
                        return false;
                    }
                    // The filter uses three PASSTHRU_MSG values: Mo1Msg is the mask, Mi1Msg the
                    // pattern and Maddmsg the flow-control argument. On a CAN channel the first
                    // four data bytes hold the identifier, most significant byte first, which is
                    // why DataSize is 4 for all three.
                    Mo1Msg = new PASSTHRU_MSG(4128);
                    Mi1Msg = new PASSTHRU_MSG(4128);
                    Mo1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Mo1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mo1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Mo1Msg.Timestamp = 0;
                    Mo1Msg.DataSize = 4;
                    Mo1Msg.ExtraDataIndex = 0;
                    Mo1Msg.Data[0] = 0xff; // 11 bit mask
                    Mo1Msg.Data[1] = 0xff;
                    Mo1Msg.Data[2] = 0xff;
                    // With mask bytes FF FF FF F8, the last three bits of the identifier are
                    // ignored. For example, a frame from 0x7EB gives 0x7EB AND 0xFFFFFFF8 = 0x7E8,
                    // which equals the pattern, so it passes. The tester's own 0x7DF gives 0x7D8
                    // and is dropped. Identifiers 0x7E8 to 0x7EF therefore all reach the read
                    // loop.
                    Mo1Msg.Data[3] = 0xf8;
                    Mi1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Mi1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mi1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Mi1Msg.Timestamp = 0;
                    Mi1Msg.DataSize = 4;
                    Mi1Msg.ExtraDataIndex = 0;
                    Mi1Msg.Data[0] = 0x00; // 11 bit pattern 7E8
                    Mi1Msg.Data[1] = 0x00;
                    Mi1Msg.Data[2] = 0x07;
                    Mi1Msg.Data[3] = 0xe8;
                    // Maddmsg is filled with zeros but still has four bytes and the CAN protocol
                    // id. It goes to StartMessageFilter in the flow-control position, while the
                    // filter type requested is PASS_FILTER.
                    Maddmsg = new PASSTHRU_MSG(4128);
                    Maddmsg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Maddmsg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Maddmsg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Maddmsg.Timestamp = 0;
                    Maddmsg.DataSize = 4;
                    Maddmsg.ExtraDataIndex = 0;
                    Maddmsg.Data[0] = 0x00;
                    Maddmsg.Data[1] = 0x00;
                    Maddmsg.Data[2] = 0x00;
                    Maddmsg.Data[3] = 0x00;
                    // StartMessageFilter installs the mask and pattern as a pass filter and writes
                    // the new filter id into the shared ulFilterId through its out argument. This
                    // is the only filter this case sets on the channel. A failure is logged and
                    // the case continues to the request.
                    ulRet = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, Mo1Msg, Mi1Msg, Maddmsg, out Variables_globales.ulFilterId);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx564 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx565, true);
                        Variables_globales.Scrive_Form(Localizer.Tx586 + Variables_globales.ulFilterId.ToString(), false);
                    }
                    if (IsBusy)
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx551, false);
                        status = false;
                        return false;
                    }
                    // The queues are cleared a second time now that the filter is in place. Any
                    // frame received between the connect and the filter is dropped, so the read
                    // loop below sees only traffic that arrives after the request.
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    if (IsBusy)
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx551, false);
                        status = false;
                        return false;
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    if (IsBusy)
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx551, false);
                        status = false;
                        return false;
                    }
                    // prepare a 11 bit 0x7DF message to write to the bus
                    cmd1Msg = new PASSTHRU_MSG[1]{new PASSTHRU_MSG(4128)};
                    // The request's first four data bytes carry the CAN identifier, most
                    // significant byte first: 00 00 07 DF is 0x7DF. The payload bytes follow from
                    // Data[4] onward.
                    cmd1Msg[0].ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    cmd1Msg[0].TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    cmd1Msg[0].Data[0] = 0x00;
                    cmd1Msg[0].Data[1] = 0x00;
                    cmd1Msg[0].Data[2] = 0x07;
                    cmd1Msg[0].Data[3] = 0xdf;
                    // The channel is raw CAN, not ISO15765, so the transport byte and the padding
                    // are written by hand. 02 is the single-frame length (two payload bytes
                    // follow), 01 00 asks for PIDs 01 to 20, and five 00 bytes pad the frame to 8.
                    lemsg = new string[] { "02", "01", "00", "00", "00", "00", "00", "00" };
                    // DataSize counts the four identifier bytes plus the payload: 8 + 4 = 12.
                    // Convert.ToByte would throw an OverflowException only if this total passed
                    // 255, which would need a payload list longer than 251 entries.
                    cmd1Msg[0].DataSize = Convert.ToByte(lemsg.Length + 4);
                    for (int n = 0; n < lemsg.Length; n++)
                    {
                        // Each two-character string goes through
                        // Convert_standard_Bytevalue_ToInt_value and is then cast to byte, which
                        // keeps only the low eight bits of the int. The offset of 4 puts lemsg[0]
                        // in Data[4] and lemsg[7] in Data[11], directly after the identifier.
                        cmd1Msg[0].Data[n + 4] = (byte)Variables_globales.Convert_standard_Bytevalue_ToInt_value(lemsg[n]);
                    }
                    // NumMsgs is passed by ref as the number of frames to send, one here.
                    // WriteMessages receives 500 as its timeout argument.
                    NumMsgs = 1;
                    ulRet = WrapperGodiagJ2534.WriteMessages(Variables_globales.ulChannelID, cmd1Msg, ref NumMsgs, 500);
                    // A failed write is only logged. The read loop still runs, and with no request
                    // sent it ends after three empty reads unless other matching frames arrive.
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx587 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx570, true);
                    }

                    //// Read messages
                    if (IsBusy)
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx551, false);
                        status = false;
                        return false;
                    }
                    // The retry state is reset for this case: tent counts empty reads, and
                    // needrespond turns true on the first recorded response.
                    tent = 0;
                    needrespond = false;
                    // The loop repeats while no response has been recorded, fewer than three empty
                    // reads have occurred and IsBusy is still clear. The terms are joined with the
                    // non-short-circuit &, so all three are evaluated on every pass. A read that
                    // returns frames but records none, because premier_reponseOBD is not set,
                    // leaves tent unchanged, so the loop keeps reading for as long as such frames
                    // keep arriving.
                    do
                    {
                        // NumMsgs0 is passed by ref. It goes in as the maximum of 8 frames and
                        // comes back as the number actually read, so it must be reset to 8 before
                        // every call.
                        NumMsgs0 = 8;
                        WrapperGodiagJ2534.PASSTHRU_MSG[] msgs;
                        // ReadMessages returns its frames through msgs, with 1000 as the timeout
                        // argument. A non-zero return code is only logged; whether any frames are
                        // processed depends solely on the count left in NumMsgs0.
                        ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out msgs, ref NumMsgs0, 1000);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs0.ToString(), false);
                        // With at least one frame, every frame up to NumMsgs0 is examined. With
                        // none, the else branch counts an empty attempt. Three empty reads in
                        // total, not necessarily in a row, end the loop without a response.
                        if (NumMsgs0 >= 1)
                        {
                            for (int n0 = 0; n0 < NumMsgs0; n0++)
                            {
                                WrapperGodiagJ2534.PASSTHRU_MSG Rmsg = msgs[n0];
                                bool okmsg = true;
                                // A frame flagged TX_INDICATION is the adapter's report of this
                                // channel's own transmission, and START_OF_MESSAGE marks only the
                                // beginning of an incoming message. Both kinds are logged by index
                                // and kept out of the response handling. The two tests are
                                // independent, so a frame that carries both flags is logged twice.
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.TX_INDICATION) == (uint)RxStatusFlags.TX_INDICATION)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx592, false);
                                    okmsg = false;
                                }
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.START_OF_MESSAGE) == (uint)RxStatusFlags.START_OF_MESSAGE)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx572, false);
                                    okmsg = false;
                                }
                                if (okmsg)
                                {
                                    // The log line for an accepted frame holds its timestamp, its
                                    // DataSize and then every data byte as two lower-case hex
                                    // digits, each followed by Tx557. A 12-byte CAN reply
                                    // therefore shows its four identifier bytes before its eight
                                    // payload bytes.
                                    mesg = Localizer.Tx573 + Rmsg.Timestamp.ToString() + Localizer.Tx574 + Rmsg.DataSize.ToString();
                                    mesg = mesg + Localizer.Tx575;
                                    for (int l = 0; l < Rmsg.DataSize; l++)
                                        mesg = mesg + Rmsg.Data[l].ToString("x2") + Localizer.Tx557;
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx576 + mesg, true);
                                    // The responder's identifier as 3 upper-case hex digits, the
                                    // form the set-up splits: a reply from 0x7E8 stores "7E8". The
                                    // 29-bit cases store only 2 digits, so entries in
                                    // premier_reponseOBD_mm differ in length by protocol.
                                    string resp_byte1 = Rmsg.Data[2].ToString("X1") + Rmsg.Data[3].ToString("X2");
                                    // The second argument to Trame_PASSTHRU_MSG_to_string is
                                    // chosen per case: 5 in every CAN case, 4 in both ISO14230
                                    // cases, 3 for ISO9141, 1 for J1850 VPW and 2 for J1850 PWM.
                                    string TxtMsg = Variables_globales.Trame_PASSTHRU_MSG_to_string(Rmsg, 5);
                                    Variables_globales.Scrive_Form(Localizer.Tx577 + TxtMsg, false);
                                    // StoreKeyBlock receives the text form, not the raw frame,
                                    // with 0 as its second argument in every case. It runs for
                                    // each accepted frame whether or not premier_reponseOBD is
                                    // set.
                                    StoreKeyBlock(TxtMsg, 0);
                                    // premier_reponseOBD is read once for each accepted frame,
                                    // after StoreKeyBlock has run, and decides whether the frame
                                    // is counted. When it is false, the frame is only logged with
                                    // Tx579 and the loop goes on.
                                    if (Variables_globales.premier_reponseOBD)
                                    {
                                        // This is the only place where needrespond turns true,
                                        // since ret is true throughout. The do-while then stops
                                        // once the current batch has been processed.
                                        needrespond |= ret;
                                        Variables_globales.Scrive_Form(Localizer.Tx578, false);
                                        // Each recorded response adds one to premier_reponseOBD_nb
                                        // and one entry to premier_reponseOBD_mm, so the two move
                                        // together here. For example, replies from 0x7E8 and 0x7E9
                                        // in one batch add 2 to the count and the entries 7E8 and
                                        // 7E9 to the list.
                                        Variables_globales.premier_reponseOBD_nb++;
                                        Variables_globales.premier_reponseOBD_mm.Add(resp_byte1);
                                    }
                                    else
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx579, false);
                                    }
                                }
                            }
                        }
                        else
                        {   // read messages failed ?!
                            // An empty read is logged, needrespond is set to false again and tent
                            // goes up by one. After the third empty read, the tent < 3 term ends
                            // the loop.
                            Variables_globales.Scrive_Form(Localizer.Tx580, false);
                            needrespond = false;
                            tent += 1;
                        }
                    } while (!needrespond & tent < 3 & !IsBusy); // stop retries if someone talked


                    // A last IsBusy check after the loop also returns false before the teardown,
                    // dropping any response already recorded in needrespond. The counter and list
                    // entries added during the loop are kept.
                    if (IsBusy)
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx551, false);
                        status = false;
                        return false;
                    }
                    // The result of this case is fixed here, before the teardown. Failures of
                    // ClearMessageFilters or Disconnect below are logged but do not change the
                    // returned value.
                    status = needrespond;

                    //// Stop and disconnect CAN
                    ulRet = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.ulChannelID);
                    // The filter-clearing result, like every teardown step, is only logged, and
                    // the case goes on to disconnect either way.
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx581 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx590 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // Disconnect closes the channel at the end of the case. ulChannelID keeps the
                    // closed id, and the opening Disconnect of the next call passes it again.
                    ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx583 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx584 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    break;
                // The steps are the same as in the 500 kbit/s case, but the channel runs at 250000
                // bit/s, the protocol name and some log texts differ, and there are no IsBusy
                // checkpoints, neither between steps nor in the loop condition.
                case Variables_globales.ProtocolType.CAN_11bit_250:
                    //// Open CAN
                    Variables_globales.canality_protocole = Localizer.Tx618;
                    Variables_globales.ulChannelID = 0;
                    // The connect flags are again 0 for 11-bit identifiers; only the bit rate
                    // argument, 250000, differs from the previous case.
                    ulRet = WrapperGodiagJ2534.ConnectChannel(Variables_globales.ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.CAN, 0, 250000, out Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx554 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx619 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // The buffers are cleared before the filter and again after it, in the same
                    // order as the 500 kbit/s case. Each result is logged and the case continues
                    // either way.
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    Mo1Msg = new PASSTHRU_MSG(4128);
                    Mi1Msg = new PASSTHRU_MSG(4128);
                    Mo1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Mo1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mo1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Mo1Msg.Timestamp = 0;
                    Mo1Msg.DataSize = 4;
                    Mo1Msg.ExtraDataIndex = 0;
                    // The mask FF FF FF F8 and the pattern 00 00 07 E8 match the 500 kbit/s case,
                    // so identifiers 0x7E8 to 0x7EF pass. For example, 0x7EF AND 0xFFFFFFF8 =
                    // 0x7E8.
                    Mo1Msg.Data[0] = 0xff; // 11 bit mask
                    Mo1Msg.Data[1] = 0xff;
                    Mo1Msg.Data[2] = 0xff;
                    Mo1Msg.Data[3] = 0xf8;
                    Mi1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Mi1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mi1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Mi1Msg.Timestamp = 0;
                    Mi1Msg.DataSize = 4;
                    Mi1Msg.ExtraDataIndex = 0;
                    Mi1Msg.Data[0] = 0x00; // 11 bit pattern 7E8
                    Mi1Msg.Data[1] = 0x00;
                    Mi1Msg.Data[2] = 0x07;
                    Mi1Msg.Data[3] = 0xe8;
                    Maddmsg = new PASSTHRU_MSG(4128);
                    Maddmsg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Maddmsg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Maddmsg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Maddmsg.Timestamp = 0;
                    Maddmsg.DataSize = 4;
                    Maddmsg.ExtraDataIndex = 0;
                    Maddmsg.Data[0] = 0x00;
                    Maddmsg.Data[1] = 0x00;
                    Maddmsg.Data[2] = 0x00;
                    Maddmsg.Data[3] = 0x00;
                    // Same pass filter as the 500 kbit/s case; the new id replaces ulFilterId.
                    // Success is logged with false as the second Scrive_Form argument, where that
                    // case passes true.
                    ulRet = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, Mo1Msg, Mi1Msg, Maddmsg, out Variables_globales.ulFilterId);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx564 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx565, false);
                        Variables_globales.Scrive_Form(Localizer.Tx586 + Variables_globales.ulFilterId.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    // prepare a 11 bit 0x7DF message to write to the bus
                    cmd1Msg = new PASSTHRU_MSG[1] { new PASSTHRU_MSG(4128) };
                    // The same 0x7DF identifier and 02 01 00 payload as the 500 kbit/s case, built
                    // byte by byte in the same way.
                    cmd1Msg[0].ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    cmd1Msg[0].TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    cmd1Msg[0].Data[0] = 0x00;
                    cmd1Msg[0].Data[1] = 0x00;
                    cmd1Msg[0].Data[2] = 0x07;
                    cmd1Msg[0].Data[3] = 0xdf;
                    lemsg = new string[] { "02", "01", "00", "00", "00", "00", "00", "00" };
                    // DataSize again comes to 12: eight payload strings plus four identifier
                    // bytes.
                    cmd1Msg[0].DataSize = Convert.ToByte(lemsg.Length + 4);
                    for (int n = 0; n < lemsg.Length; n++)
                    {
                        cmd1Msg[0].Data[n + 4] = (byte)Variables_globales.Convert_standard_Bytevalue_ToInt_value(lemsg[n]);
                    }
                    NumMsgs = 1;
                    // One frame with a timeout argument of 500; a failure is only logged and the
                    // read loop still runs.
                    ulRet = WrapperGodiagJ2534.WriteMessages(Variables_globales.ulChannelID, cmd1Msg, ref NumMsgs, 500);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx587 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx570, false);
                    }

                    //// Read messages
                    tent = 0;
                    // This loop's condition has no IsBusy term, so it ends only on a recorded
                    // response or after three empty reads.
                    needrespond = false;
                    do
                    {
                        // Reset to the maximum of 8 on each pass, because ReadMessages overwrites
                        // it with the number of frames read.
                        NumMsgs0 = 8;
                        WrapperGodiagJ2534.PASSTHRU_MSG[] msgs;
                        ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out msgs, ref NumMsgs0, 1000);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs0.ToString(), false);
                        // Frames are handled exactly as in the 500 kbit/s loop. Transmit echoes
                        // and start indications are skipped; the rest are logged, converted,
                        // stored and, when premier_reponseOBD is set, counted.
                        if (NumMsgs0 >= 1)
                        {
                            for (int n0 = 0; n0 < NumMsgs0; n0++)
                            {
                                WrapperGodiagJ2534.PASSTHRU_MSG Rmsg = msgs[n0];
                                bool okmsg = true;
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.TX_INDICATION) == (uint)RxStatusFlags.TX_INDICATION)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx592, false);
                                    okmsg = false;
                                }
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.START_OF_MESSAGE) == (uint)RxStatusFlags.START_OF_MESSAGE)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx572, false);
                                    okmsg = false;
                                }
                                if (okmsg)
                                {
                                    mesg = Localizer.Tx573 + Rmsg.Timestamp.ToString() + Localizer.Tx574 + Rmsg.DataSize.ToString();
                                    mesg = mesg + Localizer.Tx575;
                                    for (int l = 0; l < Rmsg.DataSize; l++)
                                        mesg = mesg + Rmsg.Data[l].ToString("x2") + Localizer.Tx557;
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx576 + mesg, false);
                                    // Stores the 11-bit id as 3 hex digits, for example "7E8".
                                    string resp_byte1 = Rmsg.Data[2].ToString("X1") + Rmsg.Data[3].ToString("X2");
                                    // Converted with the same argument 5 as the other CAN cases.
                                    string TxtMsg = Variables_globales.Trame_PASSTHRU_MSG_to_string(Rmsg, 5);
                                    Variables_globales.Scrive_Form(Localizer.Tx577 + TxtMsg, false);
                                    StoreKeyBlock(TxtMsg, 0);
                                    // Only frames seen while premier_reponseOBD is set add to the
                                    // shared count and the responder list.
                                    if (Variables_globales.premier_reponseOBD)
                                    {
                                        needrespond |= ret;
                                        Variables_globales.Scrive_Form(Localizer.Tx578, false);
                                        Variables_globales.premier_reponseOBD_nb++;
                                        Variables_globales.premier_reponseOBD_mm.Add(resp_byte1);
                                    }
                                    else
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx579, false);
                                    }
                                }
                            }
                        }
                        else
                        {   // read messages failed ?!
                            // An empty read counts toward the limit of three attempts.
                            Variables_globales.Scrive_Form(Localizer.Tx580, false);
                            needrespond = false;
                            tent += 1;
                        }
                    } while (!needrespond & tent < 3); // stop retries if someone talked

                    // status takes needrespond with no IsBusy check afterwards, unlike the 500
                    // kbit/s case.
                    status = needrespond;

                    //// Stop and disconnect CAN
                    ulRet = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx581 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx590 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // The channel is closed; this case logs success with Tx620 where the 500
                    // kbit/s case uses Tx584.
                    ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx583 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx620 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    break;
                // 29-bit CAN at 500 kbit/s. The channel, the mask, the pattern and the request all
                // carry CAN_29BIT_ID, and the identifiers use all four header bytes.
                case Variables_globales.ProtocolType.CAN_29bit_500:
                    Variables_globales.ulChannelID = 0;
                    Variables_globales.canality_protocole = Localizer.Tx335;
                    // Passing CAN_29BIT_ID as the connect flag sets the channel up for 29-bit
                    // identifiers; the 11-bit cases pass 0 here.
                    ulRet = WrapperGodiagJ2534.ConnectChannel(Variables_globales.ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.CAN, (uint)PassthroughTxMsgFlags.CAN_29BIT_ID, 500000, out Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx554 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx585 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    Mo1Msg = new PASSTHRU_MSG(4128);
                    Mi1Msg = new PASSTHRU_MSG(4128);
                    Mo1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Mo1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    // The mask and pattern carry CAN_29BIT_ID in TxFlags so that they describe
                    // 29-bit identifiers like the channel. Maddmsg below keeps NONE.
                    Mo1Msg.TxFlags = (uint)PassthroughTxMsgFlags.CAN_29BIT_ID;
                    Mo1Msg.Timestamp = 0;
                    Mo1Msg.DataSize = 4;
                    Mo1Msg.ExtraDataIndex = 0;
                    Mo1Msg.Data[0] = 0xff; // mask
                    Mo1Msg.Data[1] = 0xff;
                    Mo1Msg.Data[2] = 0xff;
                    // The mask FF FF FF 00 compares the top three identifier bytes and ignores the
                    // last one.
                    Mo1Msg.Data[3] = 0;
                    Mi1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Mi1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mi1Msg.TxFlags = (uint)PassthroughTxMsgFlags.CAN_29BIT_ID;
                    Mi1Msg.Timestamp = 0;
                    Mi1Msg.DataSize = 4;
                    Mi1Msg.ExtraDataIndex = 0;
                    Mi1Msg.Data[0] = 0x18; // header
                    Mi1Msg.Data[1] = 0xda;
                    Mi1Msg.Data[2] = 0xf1;
                    // For example, a reply from 0x18DAF110 gives 0x18DAF110 AND 0xFFFFFF00 =
                    // 0x18DAF100, which equals the pattern, so it passes. The request's own
                    // 0x18DB33F1 gives 0x18DB3300 and is dropped. Any identifier from 0x18DAF100
                    // to 0x18DAF1FF passes.
                    Mi1Msg.Data[3] = 0x0;
                    Maddmsg = new PASSTHRU_MSG(4128);
                    Maddmsg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Maddmsg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Maddmsg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Maddmsg.Timestamp = 0;
                    Maddmsg.DataSize = 4;
                    Maddmsg.ExtraDataIndex = 0;
                    Maddmsg.Data[0] = 0x00;
                    Maddmsg.Data[1] = 0x00;
                    Maddmsg.Data[2] = 0x00;
                    Maddmsg.Data[3] = 0x00;
                    // Installed like the 11-bit filters; the new id is written into ulFilterId.
                    ulRet = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, Mo1Msg, Mi1Msg, Maddmsg, out Variables_globales.ulFilterId);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx564 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx621, false);
                        Variables_globales.Scrive_Form(Localizer.Tx586 + Variables_globales.ulFilterId.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    cmd1Msg = new PASSTHRU_MSG[1] { new PASSTHRU_MSG(4128) };
                    cmd1Msg[0].ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    cmd1Msg[0].TxFlags = (uint)PassthroughTxMsgFlags.CAN_29BIT_ID;
                    // The 29-bit request identifier 0x18DB33F1 is written most significant byte
                    // first into Data[0] to Data[3]. Its last byte, F1, has the same value as the
                    // third byte of the pattern above.
                    cmd1Msg[0].Data[0] = 0x18; // isotp header
                    cmd1Msg[0].Data[1] = 0xdb;
                    cmd1Msg[0].Data[2] = 0x33;
                    cmd1Msg[0].Data[3] = 0xf1; // tester
                    // Same 8-byte 01 00 payload as the 11-bit cases, giving DataSize 12.
                    lemsg = new string[] { "02", "01", "00", "00", "00", "00", "00", "00" };
                    cmd1Msg[0].DataSize = Convert.ToByte(lemsg.Length + 4);
                    for (int n = 0; n < lemsg.Length; n++)
                    {
                        cmd1Msg[0].Data[n + 4] = (byte)Variables_globales.Convert_standard_Bytevalue_ToInt_value(lemsg[n]);
                    }
                    NumMsgs = 1;
                    // Sent as one frame with 500 as the timeout argument, like the 11-bit cases; a
                    // failure is only logged.
                    ulRet = WrapperGodiagJ2534.WriteMessages(Variables_globales.ulChannelID, cmd1Msg, ref NumMsgs, 500);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx587 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx588, false);
                    }

                    //// Read messages
                    tent = 0;
                    // The retry rules are the same as in the 250 kbit/s 11-bit loop: no IsBusy
                    // term, and at most three empty reads.
                    needrespond = false;
                    do
                    {
                        // Reset to 8 before each read, because the ref argument comes back holding
                        // the number of frames read.
                        NumMsgs0 = 8;
                        WrapperGodiagJ2534.PASSTHRU_MSG[] msgs;
                        ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out msgs, ref NumMsgs0, 1000);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs0.ToString(), false);
                        // Echoes and start indications are filtered out as in the 11-bit loops.
                        if (NumMsgs0 >= 1)
                        {
                            for (int n0 = 0; n0 < NumMsgs0; n0++)
                            {
                                WrapperGodiagJ2534.PASSTHRU_MSG Rmsg = msgs[n0];
                                bool okm = true;
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.TX_INDICATION) == (uint)RxStatusFlags.TX_INDICATION)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx592, false);
                                    okm = false;
                                }
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.START_OF_MESSAGE) == (uint)RxStatusFlags.START_OF_MESSAGE)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx572, false);
                                    okm = false;
                                }
                                if (okm)
                                {
                                    mesg = Localizer.Tx573 + Rmsg.Timestamp.ToString() + Localizer.Tx574 + Rmsg.DataSize.ToString();
                                    mesg = mesg + Localizer.Tx575;
                                    for (int l = 0; l < Rmsg.DataSize; l++)
                                        mesg = mesg + Rmsg.Data[l].ToString("x2") + Localizer.Tx557;
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx576 + mesg, false);
                                    // Unlike the 11-bit cases, only Data[3], the identifier byte
                                    // the mask leaves free, is kept, as two lower-case hex digits.
                                    // A reply from 0x18DAF110 stores 10. These entries are two
                                    // characters long, while 11-bit entries such as 7E8 have
                                    // three.
                                    string resp_byte1 = Rmsg.Data[3].ToString("x2");
                                    // The CAN conversion argument 5 again.
                                    string TxtMsg = Variables_globales.Trame_PASSTHRU_MSG_to_string(Rmsg, 5);
                                    Variables_globales.Scrive_Form(Localizer.Tx577 + TxtMsg, false);
                                    StoreKeyBlock(TxtMsg, 0);
                                    if (Variables_globales.premier_reponseOBD)
                                    {
                                        needrespond |= ret;
                                        Variables_globales.Scrive_Form(Localizer.Tx578, false);
                                        Variables_globales.premier_reponseOBD_nb++;
                                        // The stored entry is the free identifier byte, for
                                        // example 10.
                                        Variables_globales.premier_reponseOBD_mm.Add(resp_byte1);
                                    }
                                    else
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx579, false);
                                    }
                                }
                            }
                        }
                        else
                        {   // read messages failed ?!
                            Variables_globales.Scrive_Form(Localizer.Tx580, false);
                            needrespond = false;
                            tent += 1;
                        }
                    } while (!needrespond & tent < 3);

                    // status copies needrespond before the teardown, so teardown errors do not
                    // affect it.
                    status = needrespond;
                    ulRet = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx581 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx590 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // Disconnect errors in both 29-bit cases use the Tx622 prefix.
                    ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx622 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx623 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    break;
                // The same steps as the 29-bit 500 kbit/s case at 250000 bit/s, with its own
                // protocol name and success texts.
                case Variables_globales.ProtocolType.CAN_29bit_250:
                    Variables_globales.ulChannelID = 0;
                    Variables_globales.canality_protocole = Localizer.Tx624;
                    // CAN_29BIT_ID again as the connect flag, with 250000 as the bit rate.
                    ulRet = WrapperGodiagJ2534.ConnectChannel(Variables_globales.ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.CAN, (uint)PassthroughTxMsgFlags.CAN_29BIT_ID, 250000, out Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx554 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx625 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    Mo1Msg = new PASSTHRU_MSG(4128);
                    Mi1Msg = new PASSTHRU_MSG(4128);
                    Mo1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Mo1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mo1Msg.TxFlags = (uint)PassthroughTxMsgFlags.CAN_29BIT_ID;
                    Mo1Msg.Timestamp = 0;
                    Mo1Msg.DataSize = 4;
                    Mo1Msg.ExtraDataIndex = 0;
                    Mo1Msg.Data[0] = 0xff; // mask
                    Mo1Msg.Data[1] = 0xff;
                    Mo1Msg.Data[2] = 0xff;
                    // The mask FF FF FF 00 again leaves only the last identifier byte free.
                    Mo1Msg.Data[3] = 0;
                    Mi1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Mi1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mi1Msg.TxFlags = (uint)PassthroughTxMsgFlags.CAN_29BIT_ID;
                    Mi1Msg.Timestamp = 0;
                    Mi1Msg.DataSize = 4;
                    Mi1Msg.ExtraDataIndex = 0;
                    Mi1Msg.Data[0] = 0x18; // header
                    Mi1Msg.Data[1] = 0xda;
                    Mi1Msg.Data[2] = 0xf1;
                    // With the pattern 18 DA F1 00, a reply from 0x18DAF133 passes, since
                    // 0x18DAF133 AND 0xFFFFFF00 = 0x18DAF100, and it is stored as 33.
                    Mi1Msg.Data[3] = 0;
                    Maddmsg = new PASSTHRU_MSG(4128);
                    Maddmsg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    Maddmsg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Maddmsg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Maddmsg.Timestamp = 0;
                    Maddmsg.DataSize = 4;
                    Maddmsg.ExtraDataIndex = 0;
                    Maddmsg.Data[0] = 0x00;
                    Maddmsg.Data[1] = 0x00;
                    Maddmsg.Data[2] = 0x00;
                    Maddmsg.Data[3] = 0x00;
                    // The pass filter is installed and its id replaces ulFilterId; errors are
                    // logged only.
                    ulRet = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, Mo1Msg, Mi1Msg, Maddmsg, out Variables_globales.ulFilterId);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx564 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx621, false);
                        Variables_globales.Scrive_Form(Localizer.Tx586 + Variables_globales.ulFilterId.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    cmd1Msg = new PASSTHRU_MSG[1] { new PASSTHRU_MSG(4128) };
                    cmd1Msg[0].ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
                    cmd1Msg[0].TxFlags = (uint)PassthroughTxMsgFlags.CAN_29BIT_ID;
                    // The same 0x18DB33F1 identifier and 01 00 payload as the 500 kbit/s 29-bit
                    // case; DataSize is again 8 + 4 = 12.
                    cmd1Msg[0].Data[0] = 0x18; // isotp header
                    cmd1Msg[0].Data[1] = 0xdb;
                    cmd1Msg[0].Data[2] = 0x33;
                    cmd1Msg[0].Data[3] = 0xf1; // tester
                    lemsg = new string[] { "02", "01", "00", "00", "00", "00", "00", "00" };
                    cmd1Msg[0].DataSize = Convert.ToByte(lemsg.Length + 4);
                    for (int n = 0; n < lemsg.Length; n++)
                    {
                        cmd1Msg[0].Data[n + 4] = (byte)Variables_globales.Convert_standard_Bytevalue_ToInt_value(lemsg[n]);
                    }
                    NumMsgs = 1;
                    ulRet = WrapperGodiagJ2534.WriteMessages(Variables_globales.ulChannelID, cmd1Msg, ref NumMsgs, 500);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx587 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx588, false);
                    }
                    // The loop state is reset; this loop also has no IsBusy term.
                    tent = 0;
                    needrespond = false;
                    do
                    {
                        NumMsgs0 = 8;
                        WrapperGodiagJ2534.PASSTHRU_MSG[] msgs;
                        ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out msgs, ref NumMsgs0, 1000);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs0.ToString(), false);
                        if (NumMsgs0 >= 1)
                        {
                            for (int n0 = 0; n0 < NumMsgs0; n0++)
                            {
                                WrapperGodiagJ2534.PASSTHRU_MSG Rmsg = msgs[n0];
                                bool okm = true;
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.TX_INDICATION) == (uint)RxStatusFlags.TX_INDICATION)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx592, false);
                                    okm = false;
                                }
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.START_OF_MESSAGE) == (uint)RxStatusFlags.START_OF_MESSAGE)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx572, false);
                                    okm = false;
                                }
                                if (okm)
                                {
                                    mesg = Localizer.Tx573 + Rmsg.Timestamp.ToString() + Localizer.Tx574 + Rmsg.DataSize.ToString();
                                    mesg = mesg + Localizer.Tx575;
                                    for (int l = 0; l < Rmsg.DataSize; l++)
                                        mesg = mesg + Rmsg.Data[l].ToString("x2") + Localizer.Tx557;
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx576 + mesg, false);
                                    // Data[3] as lower-case hex, so entries from this case are
                                    // also two characters long.
                                    string resp_byte1 = Rmsg.Data[3].ToString("x2");
                                    string TxtMsg = Variables_globales.Trame_PASSTHRU_MSG_to_string(Rmsg, 5);
                                    Variables_globales.Scrive_Form(Localizer.Tx577 + TxtMsg, false);
                                    StoreKeyBlock(TxtMsg, 0);
                                    if (Variables_globales.premier_reponseOBD)
                                    {
                                        needrespond |= ret;
                                        Variables_globales.Scrive_Form(Localizer.Tx578, false);
                                        Variables_globales.premier_reponseOBD_nb++;
                                        Variables_globales.premier_reponseOBD_mm.Add(resp_byte1);
                                    }
                                    else
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx579, false);
                                    }
                                }
                            }
                        }
                        else
                        {   // read messages failed ?!
                            Variables_globales.Scrive_Form(Localizer.Tx580, false);
                            needrespond = false;
                            tent += 1;
                        }
                    } while (!needrespond & tent < 3);

                    // status is fixed before the teardown.
                    status = needrespond;
                    ulRet = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx581 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx590 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // The channel is closed; success is logged with Tx626.
                    ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx622 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx626 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    break;
                // ISO 14230 with fast initialisation on a K-line channel. The filter, request and
                // read loop run only when the initialisation ioctl succeeds. Otherwise status is
                // set to false and the case goes straight to the teardown.
                case Variables_globales.ProtocolType.ISO14230_fast:
                    // Preparation
                    Variables_globales.ulChannelID = 0;
                    Variables_globales.canality_protocole = Localizer.Tx343;
                    // The K-line channel opens at 10400 baud with connect flags 0. The slow-init
                    // ISO14230 case opens an identical channel and differs only in its
                    // initialisation step.
                    ulRet = WrapperGodiagJ2534.ConnectChannel(Variables_globales.ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.ISO14230, 0, 10400, out Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx554 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx591 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // These clears run before the initialisation. A second pair follows the
                    // filter, inside the success branch.
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    // Fast Init active
                    PASSTHRU_MSG Fastmsg = new PASSTHRU_MSG(4128);
                    PASSTHRU_MSG Fastresp = new PASSTHRU_MSG(4128);
                    // Fastmsg sets ProtocolID as the literal 4 and TxFlags as 0, where the rest of
                    // this case uses the ProtocolID and PassthroughTxMsgFlags enums.
                    Fastmsg.ProtocolID = 4;
                    Fastmsg.TxFlags = 0;
                    Fastmsg.Data[0] = 0xc1;
                    Fastmsg.Data[1] = 0x33;
                    Fastmsg.Data[2] = 0xf1;
                    Fastmsg.Data[3] = 0x81;
                    // The four bytes C1 33 F1 81 are passed with DataSize 4. Their second and
                    // third bytes, 33 and F1, are also the second and third bytes of the request
                    // sent later.
                    Fastmsg.DataSize = 4;
                    // ExecuteIoctlMessage takes Fastmsg and returns a message through the out
                    // argument Fastresp. On failure, status becomes false and the filter, request
                    // and read loop are all skipped; the teardown below still runs.
                    ulRet = WrapperGodiagJ2534.ExecuteIoctlMessage(Variables_globales.ulChannelID, Fastmsg, out Fastresp);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx593 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                        status = false;
                    }
                    else
                    {
                        // The success line also includes the return code, which at this point is
                        // STATUS_NOERROR.
                        String sOk = Localizer.Tx594 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sOk, false);
                        String ScanToolData = string.Empty;
                        // Formatting Fastresp is wrapped in try/catch. If reading its bytes
                        // throws, for example when DataSize is larger than the Data array, only
                        // Tx596 is logged and the case continues with the filter.
                        try
                        {
                            ScanToolData = Localizer.Tx573 + Fastresp.Timestamp.ToString() + Localizer.Tx574 + Fastresp.DataSize.ToString();
                            ScanToolData = ScanToolData + Localizer.Tx575;
                            for (int n = 0; n < Fastresp.DataSize; n++)
                                ScanToolData = ScanToolData + Fastresp.Data[n].ToString("x2") + Localizer.Tx557;
                            Variables_globales.Scrive_Form(Localizer.Tx595 + ScanToolData, true);
                        }
                        catch
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx596, true);
                        }
                        // After the initialisation, up to 5 frames are read into reponse with 100
                        // as the timeout argument. Only their count is logged and the frames are
                        // not examined. The queue clears after the filter drop anything still
                        // pending.
                        NumMsgs = 5;
                        ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out reponse, ref NumMsgs, 100);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs.ToString(), false);
                        Mo1Msg = new PASSTHRU_MSG(4128);
                        Mi1Msg = new PASSTHRU_MSG(4128);
                        Mo1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO14230;
                        Mo1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                        Mo1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        Mo1Msg.Timestamp = 0;
                        Mo1Msg.DataSize = 3;
                        Mo1Msg.ExtraDataIndex = 0;
                        Mo1Msg.Data[0] = 0x00; // mask
                        Mo1Msg.Data[1] = 0xff;
                        // The mask 00 FF 00 compares only the second byte of a K-line frame. With
                        // the pattern 00 F1 00, a reply whose second byte is F1 passes whatever
                        // its first and third bytes are. The request C2 33 F1 has 33 in that
                        // position and does not pass.
                        Mo1Msg.Data[2] = 0x00;
                        Mi1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO14230;
                        Mi1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                        Mi1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        Mi1Msg.Timestamp = 0;
                        Mi1Msg.DataSize = 3;
                        Mi1Msg.ExtraDataIndex = 0;
                        Mi1Msg.Data[0] = 0x00;
                        Mi1Msg.Data[1] = 0xf1; // tester
                        Mi1Msg.Data[2] = 0x00;
                        Maddmsg = new PASSTHRU_MSG(4128);
                        Maddmsg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO14230;
                        Maddmsg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                        Maddmsg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        Maddmsg.Timestamp = 0;
                        Maddmsg.DataSize = 3;
                        Maddmsg.ExtraDataIndex = 0;
                        Maddmsg.Data[0] = 0x00;
                        Maddmsg.Data[1] = 0x00;
                        Maddmsg.Data[2] = 0x00;
                        // Installed as a three-byte pass filter; its id replaces any ulFilterId
                        // from an earlier call.
                        ulRet = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, Mo1Msg, Mi1Msg, Maddmsg, out Variables_globales.ulFilterId);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx564 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx598, false);
                            Variables_globales.Scrive_Form(Localizer.Tx586 + Variables_globales.ulFilterId.ToString(), false);
                        }
                        ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx563, false);
                        }
                        ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx568, false);
                        }
                        cmd1Msg = new PASSTHRU_MSG[1] { new PASSTHRU_MSG(4128) };
                        cmd1Msg[0].ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO14230;
                        cmd1Msg[0].TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        cmd1Msg[0].Data[0] = 0xc2;
                        cmd1Msg[0].Data[1] = 0x33;
                        cmd1Msg[0].Data[2] = 0xf1; // tester
                        cmd1Msg[0].Data[3] = 0x01;
                        cmd1Msg[0].Data[4] = 0x00;
                        // These five bytes are the whole frame handed to WriteMessages, so
                        // DataSize is set directly to 5, rather than being computed from a payload
                        // list plus four identifier bytes as in the CAN cases.
                        cmd1Msg[0].DataSize = 5;
                        NumMsgs = 1;
                        ulRet = WrapperGodiagJ2534.WriteMessages(Variables_globales.ulChannelID, cmd1Msg, ref NumMsgs, 500);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx587 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx599, false);
                        }
                        // This retry loop sits inside the initialisation success branch, so it
                        // never runs after a failed initialisation.
                        tent = 0;
                        needrespond = false;
                        do
                        {
                            NumMsgs0 = 8;
                            WrapperGodiagJ2534.PASSTHRU_MSG[] msgs;
                            ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out msgs, ref NumMsgs0, 1000);
                            if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                            {
                                String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                                Variables_globales.Scrive_Form(sErr, false);
                            }
                            Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs0.ToString(), false);
                            if (NumMsgs0 >= 1)
                            {
                                for (int n0 = 0; n0 < NumMsgs0; n0++)
                                {
                                    WrapperGodiagJ2534.PASSTHRU_MSG Rmsg = msgs[n0];
                                    bool okm = true;
                                    if ((Rmsg.RxStatus & (uint)RxStatusFlags.TX_INDICATION) == (uint)RxStatusFlags.TX_INDICATION)
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx592, false);
                                        okm = false;
                                    }
                                    if ((Rmsg.RxStatus & (uint)RxStatusFlags.START_OF_MESSAGE) == (uint)RxStatusFlags.START_OF_MESSAGE)
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx572, false);
                                        okm = false;
                                    }
                                    if (okm)
                                    {
                                        mesg = Localizer.Tx573 + Rmsg.Timestamp.ToString() + Localizer.Tx574 + Rmsg.DataSize.ToString();
                                        mesg = mesg + Localizer.Tx575;
                                        for (int l = 0; l < Rmsg.DataSize; l++)
                                            mesg = mesg + Rmsg.Data[l].ToString("x2") + Localizer.Tx557;
                                        Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx576 + mesg, false);
                                        // Data[2] is the byte after the F1 that the filter
                                        // matched. A reply 83 F1 10 ... stores 10, as two
                                        // lower-case hex digits like the 29-bit entries.
                                        string resp_byte1 = Rmsg.Data[2].ToString("x2");
                                        // Converted with 4 as the second argument, the value used
                                        // by both ISO14230 cases.
                                        string TxtMsg = Variables_globales.Trame_PASSTHRU_MSG_to_string(Rmsg, 4);
                                        Variables_globales.Scrive_Form(Localizer.Tx577 + TxtMsg, false);
                                        StoreKeyBlock(TxtMsg, 0);
                                        if (Variables_globales.premier_reponseOBD)
                                        {
                                            needrespond |= ret;
                                            Variables_globales.Scrive_Form(Localizer.Tx578, false);
                                            Variables_globales.premier_reponseOBD_nb++;
                                            Variables_globales.premier_reponseOBD_mm.Add(resp_byte1);
                                        }
                                        else
                                        {
                                            Variables_globales.Scrive_Form(Localizer.Tx579, false);
                                        }
                                    }
                                }
                            }
                            else
                            {   // read messages failed ?!
                                Variables_globales.Scrive_Form(Localizer.Tx580, false);
                                needrespond = false;
                                tent += 1;
                            }
                        } while (!needrespond & tent < 3);
                        // status is set from needrespond only on this branch. After a failed
                        // initialisation it keeps the false value set above.
                        status = needrespond;
                    }

                    //// Stop and disconnect
                    ulRet = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx581 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx590 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // Both ISO14230 cases share Tx627 and Tx628 for the disconnect messages.
                    ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx627 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx628 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    break;
                // ISO 14230 with slow initialisation. The channel, filter, request and reply
                // handling are the same as in the fast case, but the initialisation goes through
                // ReadIoctlBytes, which returns two bytes instead of a reply message.
                case Variables_globales.ProtocolType.ISO14230_slow:
                    // Preparation
                    Variables_globales.ulChannelID = 0;
                    Variables_globales.canality_protocole = Localizer.Tx030;
                    // The same 10400 baud ISO14230 channel as the fast case.
                    ulRet = WrapperGodiagJ2534.ConnectChannel(Variables_globales.ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.ISO14230, 0, 10400, out Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx554 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx591 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    // Slow Init active
                    ulRet = WrapperGodiagJ2534.ReadIoctlBytes(Variables_globales.ulChannelID, out idhb, out idlb);
                    // ReadIoctlBytes fills idhb and idlb through out arguments. A failure sets
                    // status to false and skips everything up to the teardown. On success both
                    // bytes are logged as two lower-case hex digits, so a byte of 0x0A prints as
                    // 0a.
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx629 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                        status = false;
                    }
                    else
                    {
                        String sOk = Localizer.Tx602 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sOk, false);
                        Variables_globales.Scrive_Form(Localizer.Tx595 + idhb.ToString("x2") + Localizer.Tx557 + idlb.ToString("x2"), true);
                        // As in the fast case, up to 5 frames are read with 100 as the timeout
                        // argument, and only their count is logged.
                        NumMsgs = 5;
                        ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out reponse, ref NumMsgs, 100);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs.ToString(), false);
                        Mo1Msg = new PASSTHRU_MSG(4128);
                        Mi1Msg = new PASSTHRU_MSG(4128);
                        Mo1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO14230;
                        Mo1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                        Mo1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        Mo1Msg.Timestamp = 0;
                        Mo1Msg.DataSize = 3;
                        Mo1Msg.ExtraDataIndex = 0;
                        Mo1Msg.Data[0] = 0x00; // mask
                        Mo1Msg.Data[1] = 0xff;
                        // The same mask 00 FF 00 and pattern 00 F1 00 as the fast case: only the
                        // second byte is compared.
                        Mo1Msg.Data[2] = 0x00;
                        Mi1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO14230;
                        Mi1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                        Mi1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        Mi1Msg.Timestamp = 0;
                        Mi1Msg.DataSize = 3;
                        Mi1Msg.ExtraDataIndex = 0;
                        Mi1Msg.Data[0] = 0x00;
                        Mi1Msg.Data[1] = 0xf1; // tester
                        Mi1Msg.Data[2] = 0x00;
                        Maddmsg = new PASSTHRU_MSG(4128);
                        Maddmsg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO14230;
                        Maddmsg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                        Maddmsg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        Maddmsg.Timestamp = 0;
                        Maddmsg.DataSize = 3;
                        Maddmsg.ExtraDataIndex = 0;
                        Maddmsg.Data[0] = 0x00;
                        Maddmsg.Data[1] = 0x00;
                        Maddmsg.Data[2] = 0x00;
                        ulRet = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, Mo1Msg, Mi1Msg, Maddmsg, out Variables_globales.ulFilterId);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx564 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx598, false);
                            Variables_globales.Scrive_Form(Localizer.Tx586 + Variables_globales.ulFilterId.ToString(), false);
                        }
                        ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx563, false);
                        }
                        ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx568, false);
                        }
                        cmd1Msg = new PASSTHRU_MSG[1] { new PASSTHRU_MSG(4128) };
                        cmd1Msg[0].ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO14230;
                        cmd1Msg[0].TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        cmd1Msg[0].Data[0] = 0xc2;
                        cmd1Msg[0].Data[1] = 0x33;
                        cmd1Msg[0].Data[2] = 0xf1; // tester
                        cmd1Msg[0].Data[3] = 0x01;
                        cmd1Msg[0].Data[4] = 0x00;
                        // The same five-byte C2 33 F1 01 00 request as the fast case.
                        cmd1Msg[0].DataSize = 5;
                        NumMsgs = 1;
                        ulRet = WrapperGodiagJ2534.WriteMessages(Variables_globales.ulChannelID, cmd1Msg, ref NumMsgs, 500);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx587 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx599, false);
                        }
                        // Nested in the initialisation success branch like the fast case; the same
                        // three-empty-read limit applies.
                        tent = 0;
                        needrespond = false;
                        do
                        {
                            NumMsgs0 = 8;
                            WrapperGodiagJ2534.PASSTHRU_MSG[] msgs;
                            ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out msgs, ref NumMsgs0, 1000);
                            if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                            {
                                String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                                Variables_globales.Scrive_Form(sErr, false);
                            }
                            Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs0.ToString(), false);
                            if (NumMsgs0 >= 1)
                            {
                                for (int n0 = 0; n0 < NumMsgs0; n0++)
                                {
                                    WrapperGodiagJ2534.PASSTHRU_MSG Rmsg = msgs[n0];
                                    bool okm = true;
                                    if ((Rmsg.RxStatus & (uint)RxStatusFlags.TX_INDICATION) == (uint)RxStatusFlags.TX_INDICATION)
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx592, false);
                                        okm = false;
                                    }
                                    if ((Rmsg.RxStatus & (uint)RxStatusFlags.START_OF_MESSAGE) == (uint)RxStatusFlags.START_OF_MESSAGE)
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx572, false);
                                        okm = false;
                                    }
                                    if (okm)
                                    {
                                        mesg = Localizer.Tx573 + Rmsg.Timestamp.ToString() + Localizer.Tx574 + Rmsg.DataSize.ToString();
                                        mesg = mesg + Localizer.Tx575;
                                        for (int l = 0; l < Rmsg.DataSize; l++)
                                            mesg = mesg + Rmsg.Data[l].ToString("x2") + Localizer.Tx557;
                                        Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx576 + mesg, false);
                                        // Data[2], the third byte, is kept as two lower-case hex
                                        // digits.
                                        string resp_byte1 = Rmsg.Data[2].ToString("x2");
                                        // 4 again, as in the fast case.
                                        string TxtMsg = Variables_globales.Trame_PASSTHRU_MSG_to_string(Rmsg, 4);
                                        Variables_globales.Scrive_Form(Localizer.Tx577 + TxtMsg, false);
                                        StoreKeyBlock(TxtMsg, 0);
                                        if (Variables_globales.premier_reponseOBD)
                                        {
                                            needrespond |= ret;
                                            Variables_globales.Scrive_Form(Localizer.Tx578, false);
                                            Variables_globales.premier_reponseOBD_nb++;
                                            Variables_globales.premier_reponseOBD_mm.Add(resp_byte1);
                                        }
                                        else
                                        {
                                            Variables_globales.Scrive_Form(Localizer.Tx579, false);
                                        }
                                    }
                                }
                            }
                            else
                            {   // read messages failed ?!
                                Variables_globales.Scrive_Form(Localizer.Tx580, false);
                                needrespond = false;
                                tent += 1;
                            }
                        } while (!needrespond & tent < 3);
                        // status is set only when the initialisation succeeded.
                        status = needrespond;
                    }

                    //// Stop and disconnect
                    ulRet = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx581 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx590 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx627 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx628 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    break;
                // ISO 9141 on the K-line. It is initialised through ReadIoctlBytes like the
                // ISO14230 slow case, but has its own filter, request bytes and conversion
                // argument 3.
                case Variables_globales.ProtocolType.ISO9141:
                    // Preparation
                    Variables_globales.ulChannelID = 0;
                    Variables_globales.canality_protocole = Localizer.Tx031;
                    // ISO9141 protocol at 10400 baud with connect flags 0.
                    ulRet = WrapperGodiagJ2534.ConnectChannel(Variables_globales.ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.ISO9141, 0, 10400, out Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx554 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx603 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    // Slow Init active
                    ulRet = WrapperGodiagJ2534.ReadIoctlBytes(Variables_globales.ulChannelID, out idhb, out idlb);
                    // The same two-byte initialisation as the ISO14230 slow case. A failure sets
                    // status to false and skips to the teardown.
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx629 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                        status = false;
                    }
                    else
                    {
                        String sOk = Localizer.Tx602 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sOk, false);
                        Variables_globales.Scrive_Form(Localizer.Tx595 + idhb.ToString("x2") + Localizer.Tx557 + idlb.ToString("x2"), true);
                        NumMsgs = 5;
                        ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out reponse, ref NumMsgs, 100);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs.ToString(), false);
                        Mo1Msg = new PASSTHRU_MSG(4128);
                        Mi1Msg = new PASSTHRU_MSG(4128);
                        Mo1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO9141;
                        Mo1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                        Mo1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        Mo1Msg.Timestamp = 0;
                        Mo1Msg.DataSize = 3;
                        Mo1Msg.ExtraDataIndex = 0;
                        Mo1Msg.Data[0] = 0xff; // mask
                        Mo1Msg.Data[1] = 0xff;
                        // The mask FF FF 00 compares the first two bytes. With the pattern 48 6B
                        // 00, a reply starting 48 6B 10 passes and one starting 48 6A does not;
                        // the third byte is left free.
                        Mo1Msg.Data[2] = 0x00;
                        Mi1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO9141;
                        Mi1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                        Mi1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        Mi1Msg.Timestamp = 0;
                        Mi1Msg.DataSize = 3;
                        Mi1Msg.ExtraDataIndex = 0;
                        Mi1Msg.Data[0] = 0x48;
                        Mi1Msg.Data[1] = 0x6b;
                        Mi1Msg.Data[2] = 0x00;
                        Maddmsg = new PASSTHRU_MSG(4128);
                        Maddmsg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO9141;
                        Maddmsg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                        Maddmsg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        Maddmsg.Timestamp = 0;
                        Maddmsg.DataSize = 3;
                        Maddmsg.ExtraDataIndex = 0;
                        Maddmsg.Data[0] = 0x00;
                        Maddmsg.Data[1] = 0x00;
                        Maddmsg.Data[2] = 0x00;
                        // The pass filter's id replaces ulFilterId; a failure is only logged.
                        ulRet = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, Mo1Msg, Mi1Msg, Maddmsg, out Variables_globales.ulFilterId);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx564 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx604, false);
                            Variables_globales.Scrive_Form(Localizer.Tx586 + Variables_globales.ulFilterId.ToString(), false);
                        }
                        ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx563, false);
                        }
                        ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx568, false);
                        }
                        cmd1Msg = new PASSTHRU_MSG[1] { new PASSTHRU_MSG(4128) };
                        cmd1Msg[0].ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.ISO9141;
                        cmd1Msg[0].TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                        cmd1Msg[0].Data[0] = 0x68;
                        cmd1Msg[0].Data[1] = 0x6a;
                        cmd1Msg[0].Data[2] = 0xf1; // tester
                        cmd1Msg[0].Data[3] = 0x01;
                        cmd1Msg[0].Data[4] = 0x00;
                        // The request is 68 6A F1 01 00 with DataSize 5. Under the mask, its first
                        // two bytes give 68 6A, not 48 6B, so a frame with the request's own
                        // header does not pass the filter.
                        cmd1Msg[0].DataSize = 5;
                        NumMsgs = 1;
                        ulRet = WrapperGodiagJ2534.WriteMessages(Variables_globales.ulChannelID, cmd1Msg, ref NumMsgs, 500);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx587 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        else
                        {
                            Variables_globales.Scrive_Form(Localizer.Tx630, false);
                        }
                        // The loop state is reset inside the initialisation success branch.
                        tent = 0;
                        needrespond = false;
                        do
                        {
                            NumMsgs0 = 8;
                            WrapperGodiagJ2534.PASSTHRU_MSG[] msgs;
                            ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out msgs, ref NumMsgs0, 1000);
                            if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                            {
                                String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                                Variables_globales.Scrive_Form(sErr, false);
                            }
                            Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs0.ToString(), false);
                            if (NumMsgs0 >= 1)
                            {
                                for (int n0 = 0; n0 < NumMsgs0; n0++)
                                {
                                    WrapperGodiagJ2534.PASSTHRU_MSG Rmsg = msgs[n0];
                                    bool okm = true;
                                    if ((Rmsg.RxStatus & (uint)RxStatusFlags.TX_INDICATION) == (uint)RxStatusFlags.TX_INDICATION)
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx592, false);
                                        okm = false;
                                    }
                                    if ((Rmsg.RxStatus & (uint)RxStatusFlags.START_OF_MESSAGE) == (uint)RxStatusFlags.START_OF_MESSAGE)
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx572, false);
                                        okm = false;
                                    }
                                    if (okm)
                                    {
                                        mesg = Localizer.Tx573 + Rmsg.Timestamp.ToString() + Localizer.Tx574 + Rmsg.DataSize.ToString();
                                        mesg = mesg + Localizer.Tx575;
                                        for (int l = 0; l < Rmsg.DataSize; l++)
                                            mesg = mesg + Rmsg.Data[l].ToString("x2") + Localizer.Tx557;
                                        Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx576 + mesg, false);
                                        // Data[2] is the byte the filter leaves free: 48 6B 10 ...
                                        // stores 10.
                                        string resp_byte1 = Rmsg.Data[2].ToString("x2");
                                        // 3 is the conversion argument for this case.
                                        string TxtMsg = Variables_globales.Trame_PASSTHRU_MSG_to_string(Rmsg, 3);
                                        Variables_globales.Scrive_Form(Localizer.Tx577 + TxtMsg, false);
                                        StoreKeyBlock(TxtMsg, 0);
                                        if (Variables_globales.premier_reponseOBD)
                                        {
                                            needrespond |= ret;
                                            Variables_globales.Scrive_Form(Localizer.Tx578, false);
                                            Variables_globales.premier_reponseOBD_nb++;
                                            Variables_globales.premier_reponseOBD_mm.Add(resp_byte1);
                                        }
                                        else
                                        {
                                            Variables_globales.Scrive_Form(Localizer.Tx579, false);
                                        }
                                    }
                                }
                            }
                            else
                            {   // read messages failed ?!
                                Variables_globales.Scrive_Form(Localizer.Tx580, false);
                                needrespond = false;
                                tent += 1;
                            }
                        } while (!needrespond & tent < 3);
                        // status is set only after a successful initialisation.
                        status = needrespond;
                    }

                    //// Stop and disconnect
                    ulRet = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx581 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx590 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // A disconnect error uses Tx631, while success reuses Tx628 from the ISO14230
                    // cases.
                    ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx631 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx628 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    break;
                // SAE J1850 VPW has no initialisation step. Its filter and request use the same
                // bytes as the ISO9141 case.
                case Variables_globales.ProtocolType.SAEJ1850_VPW:
                    Variables_globales.canality_protocole = Localizer.Tx356;
                    Variables_globales.ulChannelID = 0;
                    // J1850VPW channel at 10416 bit/s with connect flags 0.
                    ulRet = WrapperGodiagJ2534.ConnectChannel(Variables_globales.ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.J1850VPW, 0, 10416, out Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx554 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx606 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    Mo1Msg = new PASSTHRU_MSG(4128);
                    Mi1Msg = new PASSTHRU_MSG(4128);
                    Mo1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.J1850VPW;
                    Mo1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mo1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Mo1Msg.Timestamp = 0;
                    Mo1Msg.DataSize = 3;
                    Mo1Msg.ExtraDataIndex = 0;
                    Mo1Msg.Data[0] = 0xff; // mask
                    Mo1Msg.Data[1] = 0xff;
                    // The mask FF FF 00 with the pattern 48 6B 00, as in ISO9141: the first two
                    // bytes must be 48 6B.
                    Mo1Msg.Data[2] = 0x00;
                    Mi1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.J1850VPW;
                    Mi1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mi1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Mi1Msg.Timestamp = 0;
                    Mi1Msg.DataSize = 3;
                    Mi1Msg.ExtraDataIndex = 0;
                    Mi1Msg.Data[0] = 0x48;
                    Mi1Msg.Data[1] = 0x6b;
                    Mi1Msg.Data[2] = 0x00;
                    Maddmsg = new PASSTHRU_MSG(4128);
                    Maddmsg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.J1850VPW;
                    Maddmsg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Maddmsg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Maddmsg.Timestamp = 0;
                    Maddmsg.DataSize = 3;
                    Maddmsg.ExtraDataIndex = 0;
                    Maddmsg.Data[0] = 0x00;
                    Maddmsg.Data[1] = 0x00;
                    Maddmsg.Data[2] = 0x00;
                    ulRet = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, Mo1Msg, Mi1Msg, Maddmsg, out Variables_globales.ulFilterId);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx564 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx632, false);
                        Variables_globales.Scrive_Form(Localizer.Tx586 + Variables_globales.ulFilterId.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    cmd1Msg = new PASSTHRU_MSG[1] { new PASSTHRU_MSG(4128) };
                    cmd1Msg[0].ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.J1850VPW;
                    cmd1Msg[0].TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    cmd1Msg[0].Data[0] = 0x68;
                    cmd1Msg[0].Data[1] = 0x6a;
                    cmd1Msg[0].Data[2] = 0xf1; // tester
                    cmd1Msg[0].Data[3] = 0x01;
                    cmd1Msg[0].Data[4] = 0x00;
                    // The request 68 6A F1 01 00 with DataSize 5, the same bytes as the ISO9141
                    // request.
                    cmd1Msg[0].DataSize = 5;
                    NumMsgs = 1;
                    ulRet = WrapperGodiagJ2534.WriteMessages(Variables_globales.ulChannelID, cmd1Msg, ref NumMsgs, 500);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx587 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx608, false);
                    }
                    // The loop state is reset; there is no initialisation branch around this loop.
                    tent = 0;
                    needrespond = false;
                    do
                    {
                        NumMsgs0 = 8;
                        WrapperGodiagJ2534.PASSTHRU_MSG[] msgs;
                        ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out msgs, ref NumMsgs0, 1000);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs0.ToString(), false);
                        if (NumMsgs0 >= 1)
                        {
                            for (int n0 = 0; n0 < NumMsgs0; n0++)
                            {
                                WrapperGodiagJ2534.PASSTHRU_MSG Rmsg = msgs[n0];
                                bool okm = true;
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.TX_INDICATION) == (uint)RxStatusFlags.TX_INDICATION)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx592, false);
                                    okm = false;
                                }
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.START_OF_MESSAGE) == (uint)RxStatusFlags.START_OF_MESSAGE)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx572, false);
                                    okm = false;
                                }
                                if (okm)
                                {
                                    mesg = Localizer.Tx573 + Rmsg.Timestamp.ToString() + Localizer.Tx574 + Rmsg.DataSize.ToString();
                                    mesg = mesg + Localizer.Tx575;
                                    for (int l = 0; l < Rmsg.DataSize; l++)
                                        mesg = mesg + Rmsg.Data[l].ToString("x2") + Localizer.Tx557;
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx576 + mesg, false);
                                    // Stores Data[2], for example 10 from a reply starting 48 6B
                                    // 10.
                                    string resp_byte1 = Rmsg.Data[2].ToString("x2");
                                    // The conversion argument for this case is 1.
                                    string TxtMsg = Variables_globales.Trame_PASSTHRU_MSG_to_string(Rmsg, 1);
                                    Variables_globales.Scrive_Form(Localizer.Tx577 + TxtMsg, false);
                                    StoreKeyBlock(TxtMsg, 0);
                                    if (Variables_globales.premier_reponseOBD)
                                    {
                                        needrespond |= ret;
                                        Variables_globales.Scrive_Form(Localizer.Tx578, false);
                                        Variables_globales.premier_reponseOBD_nb++;
                                        Variables_globales.premier_reponseOBD_mm.Add(resp_byte1);
                                    }
                                    else
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx579, false);
                                    }
                                }
                            }
                        }
                        else
                        {   // read messages failed ?!
                            Variables_globales.Scrive_Form(Localizer.Tx580, false);
                            needrespond = false;
                            tent += 1;
                        }
                    } while (!needrespond & tent < 3);
                    // status copies needrespond before the teardown.
                    status = needrespond;

                    //// Stop and disconnect
                    ulRet = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx581 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx590 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // The channel is closed; this case logs with Tx633 and Tx634.
                    ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx633 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx634 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    break;
                // SAE J1850 PWM. Before the filter, the channel's node address is configured and
                // one byte is passed to WriteIoctlByteBuffered. The filter and request then use 41
                // 6B and 61 6A where the VPW case uses 48 6B and 68 6A.
                case Variables_globales.ProtocolType.SAEJ1850_PWM:
                    Variables_globales.ulChannelID = 0;
                    Variables_globales.canality_protocole = Localizer.Tx357;
                    // J1850PWM channel at 41666 bit/s.
                    ulRet = WrapperGodiagJ2534.ConnectChannel(Variables_globales.ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.J1850PWM, 0, 41666, out Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx554 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx635 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }

                    // default gives a zeroed SCONFIG value before Parameter and Value are set;
                    // only this one parameter is passed to SetConfig.
                    SCONFIG S = default(SCONFIG);
                    S.Parameter = (uint)IoctlConfigId.NODE_ADDRESS;
                    // NODE_ADDRESS is set to 241, which is 0xF1, the same value written as the
                    // third byte of the request below.
                    S.Value = 241;
                    // A SetConfig failure is only logged and the case continues to the next ioctl.
                    ulRet = WrapperGodiagJ2534.SetConfig(Variables_globales.ulChannelID, S);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx610 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx611, false);
                    }
                    // WriteIoctlByteBuffered receives 0x6B, the value of the second byte in the
                    // response pattern below. Its result is logged and the case continues either
                    // way.
                    ulRet = WrapperGodiagJ2534.WriteIoctlByteBuffered(Variables_globales.ulChannelID, 0x6B);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx612 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx613, false);
                    }

                    Mo1Msg = new PASSTHRU_MSG(4128);
                    Mi1Msg = new PASSTHRU_MSG(4128);
                    Mo1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.J1850PWM;
                    Mo1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mo1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Mo1Msg.Timestamp = 0;
                    Mo1Msg.DataSize = 3;
                    Mo1Msg.ExtraDataIndex = 0;
                    Mo1Msg.Data[0] = 0xff; // mask
                    Mo1Msg.Data[1] = 0xff;
                    // The mask FF FF 00 covers the first two bytes.
                    Mo1Msg.Data[2] = 0x00;
                    Mi1Msg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.J1850PWM;
                    Mi1Msg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Mi1Msg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Mi1Msg.Timestamp = 0;
                    Mi1Msg.DataSize = 3;
                    Mi1Msg.ExtraDataIndex = 0;
                    Mi1Msg.Data[0] = 0x41;
                    Mi1Msg.Data[1] = 0x6b;
                    // With the pattern 41 6B 00, a reply starting 41 6B passes. The request's own
                    // header gives 61 6A under the mask and does not.
                    Mi1Msg.Data[2] = 0x00;
                    Maddmsg = new PASSTHRU_MSG(4128);
                    Maddmsg.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.J1850PWM;
                    Maddmsg.RxStatus = (uint)PassthroughIoctlIdFormFlags.NONE;
                    Maddmsg.TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    Maddmsg.Timestamp = 0;
                    Maddmsg.DataSize = 3;
                    Maddmsg.ExtraDataIndex = 0;
                    Maddmsg.Data[0] = 0x00;
                    Maddmsg.Data[1] = 0x00;
                    Maddmsg.Data[2] = 0x00;
                    // The pass filter's id replaces ulFilterId; a failure is only logged.
                    ulRet = WrapperGodiagJ2534.StartMessageFilter(Variables_globales.ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, Mo1Msg, Mi1Msg, Maddmsg, out Variables_globales.ulFilterId);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx564 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx636, false);
                        Variables_globales.Scrive_Form(Localizer.Tx586 + Variables_globales.ulFilterId.ToString(), false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearTxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx562 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx563, false);
                    }
                    ulRet = WrapperGodiagJ2534.ClearRxBuffer(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx567 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx568, false);
                    }
                    cmd1Msg = new PASSTHRU_MSG[1] { new PASSTHRU_MSG(4128) };
                    cmd1Msg[0].ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.J1850PWM;
                    cmd1Msg[0].TxFlags = (uint)PassthroughTxMsgFlags.NONE;
                    cmd1Msg[0].Data[0] = 0x61;
                    cmd1Msg[0].Data[1] = 0x6a;
                    cmd1Msg[0].Data[2] = 0xf1; // tester
                    cmd1Msg[0].Data[3] = 0x01;
                    cmd1Msg[0].Data[4] = 0x00;
                    // The request 61 6A F1 01 00 with DataSize 5.
                    cmd1Msg[0].DataSize = 5;
                    NumMsgs = 1;
                    ulRet = WrapperGodiagJ2534.WriteMessages(Variables_globales.ulChannelID, cmd1Msg, ref NumMsgs, 500);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx587 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx637, false);
                    }
                    // The loop state is reset; the retry rules match the other cases without
                    // IsBusy checks.
                    tent = 0;
                    needrespond = false;
                    do
                    {
                        NumMsgs0 = 8;
                        WrapperGodiagJ2534.PASSTHRU_MSG[] msgs;
                        ulRet = WrapperGodiagJ2534.ReadMessages(Variables_globales.ulChannelID, out msgs, ref NumMsgs0, 1000);
                        if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                        {
                            String sErr = Localizer.Tx553 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                            Variables_globales.Scrive_Form(sErr, false);
                        }
                        Variables_globales.Scrive_Form(Localizer.Tx571 + NumMsgs0.ToString(), false);
                        if (NumMsgs0 >= 1)
                        {
                            for (int n0 = 0; n0 < NumMsgs0; n0++)
                            {
                                WrapperGodiagJ2534.PASSTHRU_MSG Rmsg = msgs[n0];
                                bool okm = true;
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.TX_INDICATION) == (uint)RxStatusFlags.TX_INDICATION)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx592, false);
                                    okm = false;
                                }
                                if ((Rmsg.RxStatus & (uint)RxStatusFlags.START_OF_MESSAGE) == (uint)RxStatusFlags.START_OF_MESSAGE)
                                {
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx572, false);
                                    okm = false;
                                }
                                if (okm)
                                {
                                    mesg = Localizer.Tx573 + Rmsg.Timestamp.ToString() + Localizer.Tx574 + Rmsg.DataSize.ToString();
                                    mesg = mesg + Localizer.Tx575;
                                    for (int l = 0; l < Rmsg.DataSize; l++)
                                        mesg = mesg + Rmsg.Data[l].ToString("x2") + Localizer.Tx557;
                                    Variables_globales.Scrive_Form(Localizer.Tx550 + n0.ToString() + Localizer.Tx576 + mesg, false);
                                    // Data[2] again, as two lower-case hex digits.
                                    string resp_byte1 = Rmsg.Data[2].ToString("x2");
                                    // The conversion argument for this case is 2.
                                    string TxtMsg = Variables_globales.Trame_PASSTHRU_MSG_to_string(Rmsg, 2);
                                    Variables_globales.Scrive_Form(Localizer.Tx577 + TxtMsg, false);
                                    StoreKeyBlock(TxtMsg, 0);
                                    if (Variables_globales.premier_reponseOBD)
                                    {
                                        needrespond |= ret;
                                        Variables_globales.Scrive_Form(Localizer.Tx578, false);
                                        Variables_globales.premier_reponseOBD_nb++;
                                        Variables_globales.premier_reponseOBD_mm.Add(resp_byte1);
                                    }
                                    else
                                    {
                                        Variables_globales.Scrive_Form(Localizer.Tx579, false);
                                    }
                                }
                            }
                        }
                        else
                        {   // read messages failed ?!
                            Variables_globales.Scrive_Form(Localizer.Tx580, false);
                            needrespond = false;
                            tent += 1;
                        }
                    } while (!needrespond & tent < 3);
                    // status copies needrespond before the teardown.
                    status = needrespond;

                    //// Stop and disconnect
                    ulRet = WrapperGodiagJ2534.ClearMessageFilters(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx581 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx590 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    // The channel is closed; this case logs with Tx638 and Tx639.
                    ulRet = WrapperGodiagJ2534.Disconnect(Variables_globales.ulChannelID);
                    if (ulRet != (uint)ErrorCode.STATUS_NOERROR)
                    {
                        String sErr = Localizer.Tx638 + ulRet.ToString("X") + Localizer.Tx555 + ((ErrorCode)ulRet).ToString();
                        Variables_globales.Scrive_Form(sErr, false);
                    }
                    else
                    {
                        Variables_globales.Scrive_Form(Localizer.Tx639 + Variables_globales.ulChannelID.ToString(), false);
                    }
                    break;
                // Any ProtocolType value without a case lands here. No channel is opened and the
                // method returns false after logging the enum name between Tx615 and Tx616. The
                // opening Disconnect and the canality_mode update have already run by this point.
                default:
                    status = false;
                    Variables_globales.Scrive_Form(Localizer.Tx615 + pType.ToString() + Localizer.Tx616, false);
                    break;
            }
            // Every path reaches this return except the IsBusy exits of the CAN_11bit_500 case, so
            // status is the only result the caller receives from this method.
            return status;
        }
    }
}
