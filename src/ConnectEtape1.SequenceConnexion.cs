/*
 * Brings up a diagnostic link through the shared adapter in Variables_globales and records what
 * the adapter reports back. RunConnectionSequence first sends a fixed run of setup commands. It
 * then loops on a probe command until StoreKeyBlock accepts one of the reply lines, with one
 * optional fallback round when the attempts run out. After an accepted probe it counts the
 * expected units and reads a protocol digit from an adapter reply. It then repeats the probe to
 * collect unit addresses into EcuIdentifiers until their number matches EcuCount or five passes
 * fail. All state moves through static fields (Adapter, Responses, MessageCount, ReceiveStatus,
 * EcuCount, DetectedProtocol, MultiEcuMode): each Receive replaces the previous Responses, so
 * MessageCount must be reset before every read, and status text reaches StatusLabel only through
 * the page's Dispatcher.
 */
namespace ObdDiagScanWpf
{
    using System;
    using System.Threading;
    using System.Windows.Controls;

    public sealed partial class ConnectEtape1 : Page
    {
        /// <summary>
        /// Sends a fixed run of adapter setup commands, then probes the bus up to number_sequences
        /// times. There is always at least one probe, because the count is checked only after a
        /// failed one. Returns true as soon as a probe reply sets connectionValide, even when the unit count
        /// never matches. Returns false when every attempt fails, including the optional fallback
        /// round, or when anything throws.
        /// </summary>
        private bool RunConnectionSequence(Variables_globales.ProtocolType protocol, Variables_globales.ConnectionSettings settings, int number_sequences)
        {
            // Dispatcher.Invoke is synchronous, so the label is updated on the page's thread
            // before the method goes on to touch the adapter. The same call pattern is used for
            // every status change below.
            this.Dispatcher.Invoke(new ControlMessageAction(this.SetControlText), this.StatusLabel, Localizer.ge(617563296));
            // Guards the fallback round so it can run at most once. It is set as soon as that
            // round starts, so when its attempts also run out, the check at the end of the outer
            // loop breaks instead of starting another round.
            bool fallbackTried = false;
            // Working limit for the current round of probes. It starts as number_sequences and is
            // replaced by 3 when the fallback round begins. Example: with number_sequences = 2 and
            // a fallback available, at most 2 + 3 = 5 probes are sent.
            int maxAttempts = number_sequences;
            // Assigned only on the two false paths, after the outer loop breaks or in the catch.
            // Every success path returns true directly from inside the try.
            bool result;
            // The bare catch below turns any exception raised anywhere in the sequence into a
            // false result. Nothing is logged there, so the last Log entries written before the
            // throw are the only trace of where it happened.
            try
            {
                // Second status message, shown while the setup commands are being sent.
                this.Dispatcher.Invoke(new ControlMessageAction(this.SetControlText), this.StatusLabel, Localizer.ge(617563265));
                // Underlying integer of the requested enum value. It is appended to the
                // protocol-select command below and compared with 4 and 5 in the probe loop to
                // choose an extra command for the 16-bit STN interfaces.
                int protocolNumber = (int)protocol;
                // First of seven setup commands. Each one follows the same steps: Send, Log, reset
                // MessageCount, Receive, log the status on a nonzero code, then log each line
                // read. Reply content is never inspected, so a rejected setup command does not
                // stop the sequence.
                Variables_globales.Adapter.Send(Localizer.ge(617563363));
                Variables_globales.Log(Localizer.ge(617563363), true);
                // MessageCount is passed by ref and overwritten with the number of lines actually read. It
                // must be set back to the wanted count before every read; here that count is at
                // most 2 lines with the 3000 timeout argument.
                Variables_globales.MessageCount = 2u;
                // Receive returns a status code, and only zero is treated as clean. The out
                // argument replaces Responses, so the lines from the previous command are no
                // longer reachable after this call.
                Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, 3000u, false);
                // A nonzero status is only logged. MessageCount as returned still bounds the loop
                // below, so any lines that did arrive are logged as well.
                if (Variables_globales.ReceiveStatus != 0u)
                {
                    Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                    Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), false);
                }
                // Uses the MessageCount written back by Receive, so only the lines actually read
                // are logged. For example, if 2 lines are asked for and only 1 arrives, only index
                // 0 is logged.
                for (int i = 0; i < Variables_globales.MessageCount; i++)
                {
                    // Each reply line is logged with its index, its ElapsedMs and its Text, joined
                    // by Localizer separators.
                    Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                }
                // Second setup command, sent with no argument. It is handled in the same way as
                // the first.
                Variables_globales.Adapter.Send(Localizer.ge(617563199));
                Variables_globales.Log(Localizer.ge(617563199), true);
                Variables_globales.MessageCount = 2u;
                Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, 3000u, false);
                if (Variables_globales.ReceiveStatus != 0u)
                {
                    Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                    Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), false);
                }
                for (int i = 0; i < Variables_globales.MessageCount; i++)
                {
                    Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                }
                // Third setup command, handled in the same way; its reply is logged and otherwise
                // ignored.
                Variables_globales.Adapter.Send(Localizer.ge(617563179));
                Variables_globales.Log(Localizer.ge(617563179), true);
                Variables_globales.MessageCount = 2u;
                Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, 3000u, false);
                if (Variables_globales.ReceiveStatus != 0u)
                {
                    Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                    Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), false);
                }
                for (int i = 0; i < Variables_globales.MessageCount; i++)
                {
                    Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                }
                // Protocol-select command. The enum's integer value is appended as a decimal
                // string, so protocolNumber 4 sends the command text followed by "4".
                Variables_globales.Adapter.Send(Localizer.ge(617563159) + protocolNumber.ToString());
                // RequestedProtocol is written before the reply is read, so it holds the requested protocol
                // number even when the adapter rejects the command.
                Variables_globales.RequestedProtocol = protocolNumber;
                Variables_globales.Log(Localizer.ge(617563159) + protocolNumber.ToString(), true);
                Variables_globales.MessageCount = 2u;
                Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, 3000u, false);
                if (Variables_globales.ReceiveStatus != 0u)
                {
                    Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                    Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), false);
                }
                for (int i = 0; i < Variables_globales.MessageCount; i++)
                {
                    Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                }
                // Header is appended using its default ToString form, unlike Address two commands
                // later.
                Variables_globales.Adapter.Send(Localizer.ge(617563138) + settings.Header.ToString());
                Variables_globales.Log(Localizer.ge(617563138) + settings.Header.ToString(), true);
                Variables_globales.MessageCount = 2u;
                Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, 3000u, false);
                if (Variables_globales.ReceiveStatus != 0u)
                {
                    Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                    Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), false);
                }
                for (int i = 0; i < Variables_globales.MessageCount; i++)
                {
                    Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                }
                // Address is formatted with a format string taken from Localizer, so the command
                // carries that form rather than the default ToString output.
                Variables_globales.Adapter.Send(Localizer.ge(617563150) + settings.Address.ToString(Localizer.ge(617576892)));
                // Logs the same formatted string that was sent, so the log matches the command
                // byte for byte.
                Variables_globales.Log(Localizer.ge(617563150) + settings.Address.ToString(Localizer.ge(617576892)), true);
                Variables_globales.MessageCount = 2u;
                Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, 3000u, false);
                if (Variables_globales.ReceiveStatus != 0u)
                {
                    Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                    Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                }
                for (int i = 0; i < Variables_globales.MessageCount; i++)
                {
                    Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, false);
                }
                // Last setup command. After its reply is logged, control passes to the probe loop.
                Variables_globales.Adapter.Send(Localizer.ge(617563257));
                Variables_globales.Log(Localizer.ge(617563257), true);
                Variables_globales.MessageCount = 2u;
                Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, 3000u, false);
                if (Variables_globales.ReceiveStatus != 0u)
                {
                    Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                    Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), false);
                }
                for (int i = 0; i < Variables_globales.MessageCount; i++)
                {
                    Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                }
                // Counts failed probes in the current round. It is reset to 0 when the fallback
                // round starts, and reset again later to count the address-collection passes once
                // a probe has been accepted.
                int attempt = 0;
                // Left only by a return true on the success path or by the break once the attempts
                // are used up and no fallback round applies.
                while (true)
                {
                    // Adapter.Flush runs at the top of every pass and again right before the
                    // probe, so the probe is always sent after any protocol-specific extra command
                    // and its wait.
                    Variables_globales.Adapter.Flush();
                    Variables_globales.Log(Localizer.ge(617563237), false);
                    // In the normal round the label shows the requested protocol name, with an
                    // attempt number from the second probe on. In the fallback round it shows only
                    // a counter.
                    if (!fallbackTried)
                    {
                        if (attempt == 0)
                        {
                            // attempt is 0 only for the first probe of the normal round, so this
                            // message carries no number.
                            this.Dispatcher.Invoke(new ControlMessageAction(this.SetControlText), this.StatusLabel, Localizer.ge(617563224) + protocol.ToString() + Localizer.ge(617563541));
                        }
                        else
                        {
                            // Example: after two failed probes attempt is 2, and the label shows
                            // the protocol name followed by 2.
                            this.Dispatcher.Invoke(new ControlMessageAction(this.SetControlText), this.StatusLabel, Localizer.ge(617563224) + protocol.ToString() + Localizer.ge(617563634) + attempt.ToString() + Localizer.ge(617563623));
                        }
                    }
                    else
                    {
                        // The fallback round starts with attempt reset to 0, so attempt + 1 makes
                        // the first fallback probe display 1.
                        this.Dispatcher.Invoke(new ControlMessageAction(this.SetControlText), new object[]
                        {
                            this.StatusLabel,
                            Localizer.ge(617563630) + (attempt + 1).ToString()
                        });
                    }
                    // The non-short-circuit & and | act on plain comparisons here, so the result
                    // is the same as with && and ||. The extra command is sent only for
                    // protocolNumber 4 on one of the two STN 16-bit interfaces.
                    if (protocolNumber == 4 & (Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.STN_Bluetooth_16bits | Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.STN_Usb_16_bits))
                    {
                        Variables_globales.Adapter.Send(Localizer.ge(617563452));
                        Variables_globales.Log(Localizer.ge(617563452), true);
                        // Only one line is asked for, read with LongTimeout. The reply is logged
                        // but not checked, and ReceiveStatus is not logged in this block.
                        Variables_globales.MessageCount = 1u;
                        Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.LongTimeout, false);
                        for (int i = 0; i < Variables_globales.MessageCount; i++)
                        {
                            Variables_globales.Log(Localizer.ge(617572388) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                        }
                        // Blocks the calling thread for 500 ms after the extra command, before the
                        // probe is sent. This happens on every attempt of both rounds.
                        Thread.Sleep(500);
                    }
                    // Same pattern for protocolNumber 5 with a different command. Because
                    // protocolNumber cannot be 4 and 5 at once, at most one of these two blocks
                    // runs per attempt.
                    if (protocolNumber == 5 & (Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.STN_Bluetooth_16bits | Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.STN_Usb_16_bits))
                    {
                        Variables_globales.Adapter.Send(Localizer.ge(617563432));
                        Variables_globales.Log(Localizer.ge(617563432), true);
                        Variables_globales.MessageCount = 1u;
                        Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.LongTimeout, false);
                        for (int i = 0; i < Variables_globales.MessageCount; i++)
                        {
                            Variables_globales.Log(Localizer.ge(617572388) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                        }
                        Thread.Sleep(500);
                    }
                    Variables_globales.Adapter.Flush();
                    // Probe command. The address-collection passes below send this same command
                    // again, so both stages read the same kind of reply.
                    Variables_globales.Adapter.Send(Localizer.ge(617576486));
                    Variables_globales.Log(Localizer.ge(617576486), true);
                    // Eight lines are asked for with LongTimeout. The MessageCount returned here
                    // bounds both the acceptance scan and the EcuCount tally that follows.
                    Variables_globales.MessageCount = 8u;
                    Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.LongTimeout, false);
                    if (Variables_globales.ReceiveStatus != 0u)
                    {
                        Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                        Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                    }
                    for (int i = 0; i < Variables_globales.MessageCount; i++)
                    {
                        Variables_globales.Log(Localizer.ge(617572388) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                    }
                    // Index of the reply line being offered to StoreKeyBlock.
                    int lineIndex = 0;
                    // Stops at the first line after which connectionValide is true, so lineIndex still points
                    // at that line when it is logged below. The flag is cleared first, so only StoreKeyBlock
                    // accepting a line of this read ends the scan early.
                    Variables_globales.connectionValide = false;
                    while (lineIndex < Variables_globales.MessageCount & !Variables_globales.connectionValide)
                    {
                        // A line whose Text is null is not passed to StoreKeyBlock, and the scan
                        // moves on to the next line.
                        if (Variables_globales.Responses[lineIndex].Text != null)
                        {
                            // The second argument is always 0 here. The only effect of this call
                            // that the loop looks at is the value of connectionValide afterwards.
                            this.StoreKeyBlock(Variables_globales.Responses[lineIndex].Text, 0);
                        }
                        else
                        {
                            // Keeps the flag false for a null line, so the check just below does
                            // not break and lineIndex advances.
                            Variables_globales.connectionValide = false;
                        }
                        // Breaking here, before lineIndex++, is what leaves lineIndex on the
                        // accepted line for the log call further down.
                        if (Variables_globales.connectionValide)
                        {
                            break;
                        }
                        lineIndex++;
                    }
                    // connectionValide true means a reply was accepted. Every path below ends in return true,
                    // whatever the unit count turns out to be.
                    if (Variables_globales.connectionValide)
                    {
                        // Logs the accepted line using lineIndex as the scan left it.
                        Variables_globales.Log(Localizer.ge(617563412) + Variables_globales.Responses[lineIndex].Text, true);
                        // EcuCount is the expected unit count: the number of probe lines containing the
                        // marker text. Later passes must find exactly this many addresses.
                        Variables_globales.EcuCount = 0;
                        // The tally scans all MessageCount lines, not only those up to lineIndex.
                        // Example: 3 reply lines, 2 of which contain the marker, give EcuCount 2.
                        for (int i = 0; i < Variables_globales.MessageCount; i++)
                        {
                            if (Variables_globales.Responses[i].Text.Contains(Localizer.ge(617563406)))
                            {
                                Variables_globales.EcuCount++;
                            }
                        }
                        // Records the expected unit count before the protocol query replaces
                        // Responses.
                        Variables_globales.Log(Localizer.ge(617563514) + Variables_globales.EcuCount.ToString(), false);
                        // Query command whose single-line reply, read with ShortTimeout, supplies
                        // the protocol digit parsed below.
                        Variables_globales.Adapter.Send(Localizer.ge(617563481));
                        Variables_globales.Log(Localizer.ge(617563481), true);
                        Variables_globales.MessageCount = 1u;
                        Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                        if (Variables_globales.ReceiveStatus != 0u)
                        {
                            Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                            Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), false);
                        }
                        // Responses[0] is read here without checking MessageCount, and the same
                        // line is parsed for the protocol digit.
                        Variables_globales.Log(Localizer.ge(617563460) + Variables_globales.Responses[0].Text, true);
                        // The protocol comes from the last character of the first reply line, read
                        // as one hex digit. '0' to '9' give 0 to 9 and 'A' to 'C' give 10 to 12,
                        // so a line ending in 'B' sets DetectedProtocol to 11. Lower-case letters and any other
                        // character give -1.
                        char[] protocolChars = Variables_globales.Responses[0].Text.ToCharArray();
                        // With an empty reply text, protocolChars has no elements, indexing at -1
                        // throws, and the outer catch makes the method return false even though a
                        // probe was accepted.
                        char lastChar = protocolChars[protocolChars.Length - 1];
                        // DetectedProtocol comes from the adapter's reply, not from the protocol
                        // argument, and it alone selects the address-parsing branch below. It can
                        // therefore differ from RequestedProtocol.
                        switch (lastChar)
                        {
                            case '0':
                                Variables_globales.DetectedProtocol = 0;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617564117);
                                break;
                            case '1':
                                Variables_globales.DetectedProtocol = 1;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617564150);
                                break;
                            case '2':
                                Variables_globales.DetectedProtocol = 2;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617564055);
                                break;
                            case '3':
                                Variables_globales.DetectedProtocol = 3;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617564064);
                                break;
                            case '4':
                                Variables_globales.DetectedProtocol = 4;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617563716);
                                break;
                            case '5':
                                Variables_globales.DetectedProtocol = 5;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617563758);
                                break;
                            case '6':
                                Variables_globales.DetectedProtocol = 6;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617563658);
                                break;
                            case '7':
                                Variables_globales.DetectedProtocol = 7;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617563686);
                                break;
                            case '8':
                                Variables_globales.DetectedProtocol = 8;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617563841);
                                break;
                            case '9':
                                Variables_globales.DetectedProtocol = 9;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617563900);
                                break;
                            case 'A':
                                Variables_globales.DetectedProtocol = 10;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617563796);
                                break;
                            case 'B':
                                Variables_globales.DetectedProtocol = 11;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617563812);
                                break;
                            case 'C':
                                Variables_globales.DetectedProtocol = 12;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617563828);
                                break;
                            // Covers lower-case letters, 'D' to 'F' and any other character. The
                            // resulting -1 later takes the path that skips address collection.
                            default:
                                Variables_globales.DetectedProtocol = -1;
                                Variables_globales.DetectedProtocolName = Localizer.ge(617564107);
                                break;
                        }
                        // Logs the resolved protocol name before the next command overwrites
                        // Responses.
                        Variables_globales.Log(Localizer.ge(617563939) + Variables_globales.DetectedProtocolName, false);
                        // Follow-up command, one line read with ShortTimeout. Its reply is only
                        // logged.
                        Variables_globales.Adapter.Send(Localizer.ge(617563930));
                        Variables_globales.Log(Localizer.ge(617563930), true);
                        Variables_globales.MessageCount = 1u;
                        Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                        if (Variables_globales.ReceiveStatus != 0u)
                        {
                            Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                            Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), false);
                        }
                        Variables_globales.Log(Localizer.ge(617563460) + Variables_globales.Responses[0].Text, true);
                        // Reused as the address-pass counter, so address matching gets its own
                        // limit of five passes, separate from the probe attempts.
                        attempt = 0;
                        // Each pass resends the probe and parses its fresh reply. The loop is left
                        // by break when the count matches; the give-up and no-collection paths
                        // return true.
                        while (true)
                        {
                            // Reset on each pass, with the list, so only the addresses found in
                            // this pass are kept and compared with EcuCount.
                            int ecuCount = 0;
                            // EcuIdentifiers is cleared together with the ecuCount reset above, so
                            // a failed pass leaves no addresses behind for the next one.
                            Variables_globales.EcuIdentifiers.Clear();
                            // Same probe command as in the probe loop, sent again for each
                            // collection pass.
                            Variables_globales.Adapter.Send(Localizer.ge(617576486));
                            Variables_globales.Log(Localizer.ge(617576486), true);
                            // Eight lines again with LongTimeout, matching the read that set
                            // EcuCount.
                            Variables_globales.MessageCount = 8u;
                            Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.LongTimeout, false);
                            if (Variables_globales.ReceiveStatus != 0u)
                            {
                                Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                                Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                            }
                            for (int i = 0; i < Variables_globales.MessageCount; i++)
                            {
                                Variables_globales.Log(Localizer.ge(617572388) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                            }
                            // DetectedProtocol selects how addresses are pulled from each line. For 6 and 8,
                            // every space-separated token of 3 or more characters counts. For 7
                            // and 9, field 3 is taken when field 2 matches a marker. For 4 and 5,
                            // field 2 is taken when field 1 matches that marker. For 1, 2 and 3,
                            // field 2 is taken when field 1 matches a different marker.
                            if (Variables_globales.DetectedProtocol == 6 | Variables_globales.DetectedProtocol == 8)
                            {
                                // Split on a single space yields empty strings between runs of
                                // spaces, and those are dropped by the length test along with
                                // short tokens. Example: "ABC 12 3456" adds "ABC" and "3456",
                                // giving ecuCount 2.
                                for (int i = 0; i < Variables_globales.MessageCount; i++)
                                {
                                    foreach (string token in Variables_globales.Responses[i].Text.Split(new char[]
                                    {
                                        ' '
                                    }))
                                    {
                                        // Tokens of length 0 to 2 are ignored. Every other token
                                        // on every line counts, with no marker check.
                                        if (token.Length >= 3)
                                        {
                                            Variables_globales.Log(Localizer.ge(617563910) + token, true);
                                            Variables_globales.EcuIdentifiers.Add(token);
                                            ecuCount++;
                                        }
                                    }
                                }
                                // A count that differs from EcuCount repeats the pass. On the fifth
                                // mismatch (attempt reaches 5), EcuCount is forced to 1, MultiEcuMode is cleared
                                // and the Localizer.ge(617564334) command is sent. The method
                                // still returns true.
                                if (ecuCount != Variables_globales.EcuCount)
                                {
                                    // Logged on each mismatching pass, before the attempt counter
                                    // is raised.
                                    Variables_globales.Log(Localizer.ge(617564030), false);
                                    // Passes 1 to 4 with a mismatch retry. The fifth mismatch
                                    // reaches the give-up steps below.
                                    attempt++;
                                    if (attempt < 5)
                                    {
                                        // Goes back to the top of the inner loop: ecuCount and
                                        // EcuIdentifiers are reset and the probe is sent again.
                                        continue;
                                    }
                                    // On giving up, EcuIdentifiers is not cleared, so it keeps
                                    // whatever the fifth pass added even though EcuCount is now 1.
                                    Variables_globales.EcuCount = 1;
                                    Variables_globales.Log(Localizer.ge(617563975), false);
                                    Variables_globales.Adapter.Send(Localizer.ge(617564334));
                                    Variables_globales.Log(Localizer.ge(617564334), true);
                                    Variables_globales.MessageCount = 1u;
                                    Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                                    if (Variables_globales.ReceiveStatus != 0u)
                                    {
                                        Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                                        Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                                    }
                                    // Logs the first line of the reply to the give-up command.
                                    Variables_globales.Log(Localizer.ge(617563460) + Variables_globales.Responses[0].Text, true);
                                    // Single-unit mode is set before returning, matching the
                                    // outcome of the single-unit case after the loop.
                                    Variables_globales.MultiEcuMode = false;
                                    return true;
                                }
                                // A matching count ends collection. The break leaves the inner
                                // loop and control goes to the MultiEcuMode decision after it.
                                Variables_globales.Log(Localizer.ge(617564314), true);
                                break;
                            }
                            else if (Variables_globales.DetectedProtocol == 9 | Variables_globales.DetectedProtocol == 7)
                            {
                                // For 7 and 9, the marker is expected in field 2 and the address
                                // in field 3 of each line.
                                for (int i = 0; i < Variables_globales.MessageCount; i++)
                                {
                                    // Split on a single space, so two spaces in a row produce an
                                    // empty field and shift the fields that follow.
                                    string[] fields = Variables_globales.Responses[i].Text.Split(new char[]
                                    {
                                        ' '
                                    });
                                    // The try is per line. A line with fewer than 3 fields throws
                                    // at fields[2]. A matching line with exactly 3 fields throws
                                    // at fields[3] before Add, so nothing is added for it. Either
                                    // way the line is logged and the next line is parsed.
                                    try
                                    {
                                        // Example: fields [a, b, marker, c] add "c" and raise
                                        // ecuCount by 1. Fields [a, b, other, c] add nothing.
                                        if (fields[2] == Localizer.ge(617564393))
                                        {
                                            Variables_globales.Log(Localizer.ge(617564368) + fields[3], true);
                                            Variables_globales.EcuIdentifiers.Add(fields[3]);
                                            ecuCount++;
                                        }
                                    }
                                    catch
                                    {
                                        Variables_globales.Log(Localizer.ge(617564213) + Variables_globales.Responses[i].Text, true);
                                    }
                                }
                                // Same five-pass rule as the 6 and 8 branch, with logging of its
                                // own.
                                if (ecuCount != Variables_globales.EcuCount)
                                {
                                    Variables_globales.Log(Localizer.ge(617564030), true);
                                    attempt++;
                                    if (attempt < 5)
                                    {
                                        continue;
                                    }
                                    Variables_globales.EcuCount = 1;
                                    Variables_globales.Log(Localizer.ge(617563975), true);
                                    Variables_globales.Adapter.Send(Localizer.ge(617564334));
                                    Variables_globales.Log(Localizer.ge(617564334), true);
                                    Variables_globales.MessageCount = 1u;
                                    Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                                    if (Variables_globales.ReceiveStatus != 0u)
                                    {
                                        Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                                        Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                                    }
                                    Variables_globales.Log(Localizer.ge(617563460) + Variables_globales.Responses[0].Text, true);
                                    Variables_globales.MultiEcuMode = false;
                                    return true;
                                }
                                // Count matched: logged, then the break leads to the MultiEcuMode
                                // decision.
                                Variables_globales.Log(Localizer.ge(617564169), true);
                                break;
                            }
                            else if (Variables_globales.DetectedProtocol == 5 | Variables_globales.DetectedProtocol == 4)
                            {
                                // For 4 and 5, the same marker as for 7 and 9 is looked for one
                                // field earlier, at field 1, and the address is taken from field
                                // 2.
                                for (int i = 0; i < Variables_globales.MessageCount; i++)
                                {
                                    string[] fields = Variables_globales.Responses[i].Text.Split(new char[]
                                    {
                                        ' '
                                    });
                                    // Lines with fewer than 2 fields throw at fields[1]. Matching
                                    // lines with exactly 2 fields throw at fields[2]. Both are
                                    // logged and skipped, and the other lines are still parsed.
                                    try
                                    {
                                        if (fields[1] == Localizer.ge(617564393))
                                        {
                                            Variables_globales.Log(Localizer.ge(617564225) + fields[2], true);
                                            Variables_globales.EcuIdentifiers.Add(fields[2]);
                                            ecuCount++;
                                        }
                                    }
                                    catch
                                    {
                                        Variables_globales.Log(Localizer.ge(617564604) + Variables_globales.Responses[i].Text, true);
                                    }
                                }
                                // Same five-pass rule, with log texts specific to this branch.
                                if (ecuCount != Variables_globales.EcuCount)
                                {
                                    Variables_globales.Log(Localizer.ge(617564559), true);
                                    attempt++;
                                    if (attempt < 5)
                                    {
                                        continue;
                                    }
                                    Variables_globales.EcuCount = 1;
                                    Variables_globales.Log(Localizer.ge(617564635), true);
                                    Variables_globales.Adapter.Send(Localizer.ge(617564334));
                                    Variables_globales.Log(Localizer.ge(617564334), true);
                                    Variables_globales.MessageCount = 1u;
                                    Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                                    if (Variables_globales.ReceiveStatus != 0u)
                                    {
                                        Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                                        Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                                    }
                                    Variables_globales.Log(Localizer.ge(617563460) + Variables_globales.Responses[0].Text, true);
                                    Variables_globales.MultiEcuMode = false;
                                    return true;
                                }
                                // Count matched for 4 or 5. After the break these protocols can
                                // end in MultiEcuMode when EcuCount is above 1.
                                Variables_globales.Log(Localizer.ge(617564453), true);
                                break;
                            }
                            else if (Variables_globales.DetectedProtocol == 3)
                            {
                                // Iterates every element of Responses rather than the first MessageCount lines
                                // used by the branches above.
                                foreach (ResponseLine line in Variables_globales.Responses)
                                {
                                    // Protocol 3 tests field 1 against a marker different from the
                                    // one used for 4, 5, 7 and 9, and takes field 2 as the
                                    // address.
                                    string[] fields = line.Text.Split(new char[]
                                    {
                                        ' '
                                    });
                                    // Per-line try: short lines are logged with their text and
                                    // skipped, and the loop goes on to the next element.
                                    try
                                    {
                                        // Example: fields [x, marker, y] add "y" to
                                        // EcuIdentifiers.
                                        if (fields[1] == Localizer.ge(617564543))
                                        {
                                            Variables_globales.Log(Localizer.ge(617564518) + fields[2], true);
                                            Variables_globales.EcuIdentifiers.Add(fields[2]);
                                            ecuCount++;
                                        }
                                    }
                                    catch
                                    {
                                        Variables_globales.Log(Localizer.ge(617564604) + line.Text, true);
                                    }
                                }
                                // Same five-pass rule, with log texts specific to protocol 3.
                                if (ecuCount != Variables_globales.EcuCount)
                                {
                                    Variables_globales.Log(Localizer.ge(617564480), true);
                                    attempt++;
                                    if (attempt < 5)
                                    {
                                        continue;
                                    }
                                    Variables_globales.EcuCount = 1;
                                    Variables_globales.Log(Localizer.ge(617564818), true);
                                    Variables_globales.Adapter.Send(Localizer.ge(617564334));
                                    Variables_globales.Log(Localizer.ge(617564334), true);
                                    Variables_globales.MessageCount = 1u;
                                    Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                                    if (Variables_globales.ReceiveStatus != 0u)
                                    {
                                        Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
                                        Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                                    }
                                    Variables_globales.Log(Localizer.ge(617563460) + Variables_globales.Responses[0].Text, true);
                                    Variables_globales.MultiEcuMode = false;
                                    return true;
                                }
                                // Count matched for protocol 3. The break leads to the
                                // MultiEcuMode decision.
                                Variables_globales.Log(Localizer.ge(617564898), true);
                                break;
                            }
                            else
                            {
                                // Every DetectedProtocol that reaches here other than 1 and 2 (that is 0, 10 to
                                // 12 and -1) skips address collection. EcuCount becomes 1, MultiEcuMode is
                                // cleared, and the method returns true without adding anything to
                                // EcuIdentifiers.
                                if (!(Variables_globales.DetectedProtocol == 1 | Variables_globales.DetectedProtocol == 2))
                                {
                                    // The probe for this pass has already been sent and read
                                    // above. Its lines are logged but not parsed on this path.
                                    Variables_globales.Log(Localizer.ge(617565063), true);
                                    // Forced to 1 whatever the tally after the accepted probe was.
                                    Variables_globales.EcuCount = 1;
                                    Variables_globales.Adapter.Send(Localizer.ge(617564334));
                                    Variables_globales.Log(Localizer.ge(617564334), true);
                                    Variables_globales.MessageCount = 1u;
                                    Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                                    if (Variables_globales.ReceiveStatus != 0u)
                                    {
                                        Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
                                        Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                                    }
                                    Variables_globales.Log(Localizer.ge(617563460) + Variables_globales.Responses[0].Text, true);
                                    Variables_globales.MultiEcuMode = false;
                                    return true;
                                }
                                // Protocols 1 and 2 reach this point. They use the same marker and
                                // field positions as protocol 3 and also go over every element of
                                // Responses.
                                foreach (ResponseLine line in Variables_globales.Responses)
                                {
                                    string[] fields = line.Text.Split(new char[]
                                    {
                                        ' '
                                    });
                                    try
                                    {
                                        // Example: fields [x, marker, y] add "y" and raise
                                        // ecuCount.
                                        if (fields[1] == Localizer.ge(617564543))
                                        {
                                            Variables_globales.Log(Localizer.ge(617564724) + fields[2], true);
                                            Variables_globales.EcuIdentifiers.Add(fields[2]);
                                            ecuCount++;
                                        }
                                    }
                                    catch
                                    {
                                        Variables_globales.Log(Localizer.ge(617564604) + line.Text, true);
                                    }
                                }
                                // The order is inverted compared with the other branches: a match
                                // breaks first, and a mismatch falls through to the counter.
                                if (ecuCount == Variables_globales.EcuCount)
                                {
                                    Variables_globales.Log(Localizer.ge(617564750), true);
                                    break;
                                }
                                Variables_globales.Log(Localizer.ge(617564690), true);
                                // When attempt is still below 5, the if below is skipped and the
                                // inner while loops back for another pass.
                                attempt++;
                                // Fifth mismatch for protocols 1 and 2: the same give-up steps as
                                // in the other branches.
                                if (attempt >= 5)
                                {
                                    Variables_globales.EcuCount = 1;
                                    Variables_globales.Log(Localizer.ge(617564797), true);
                                    Variables_globales.Adapter.Send(Localizer.ge(617564334));
                                    Variables_globales.Log(Localizer.ge(617564334), true);
                                    Variables_globales.MessageCount = 1u;
                                    Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                                    if (Variables_globales.ReceiveStatus != 0u)
                                    {
                                        Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
                                        Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                                    }
                                    Variables_globales.Log(Localizer.ge(617563460) + Variables_globales.Responses[0].Text, true);
                                    Variables_globales.MultiEcuMode = false;
                                    return true;
                                }
                            }
                        }
                        // MultiEcuMode ends true only when more than one unit was expected and DetectedProtocol is 1 to
                        // 5. With DetectedProtocol 6 to 9, or a single expected unit, MultiEcuMode is cleared and the
                        // Localizer.ge(617564334) command is sent, as on the give-up paths above.
                        if (Variables_globales.EcuCount <= 1 || (Variables_globales.DetectedProtocol != 1 && Variables_globales.DetectedProtocol != 2 && Variables_globales.DetectedProtocol != 3 && Variables_globales.DetectedProtocol != 4 && Variables_globales.DetectedProtocol != 5))
                        {
                            // Single-unit outcome. The same command as on the give-up paths is
                            // sent, with one line read at ShortTimeout.
                            Variables_globales.MultiEcuMode = false;
                            Variables_globales.Adapter.Send(Localizer.ge(617564334));
                            Variables_globales.Log(Localizer.ge(617564334), true);
                            Variables_globales.MessageCount = 1u;
                            Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                            if (Variables_globales.ReceiveStatus != 0u)
                            {
                                Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
                                Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                            }
                            // Logs the first line of that command's reply; Responses[0] is read
                            // without checking MessageCount.
                            Variables_globales.Log(Localizer.ge(617563460) + Variables_globales.Responses[0].Text, true);
                        }
                        else
                        {
                            // The only place MultiEcuMode is set to true. In that case the
                            // single-unit command is not sent.
                            Variables_globales.MultiEcuMode = true;
                        }
                        // Success return after collection, whichever MultiEcuMode outcome was
                        // chosen.
                        return true;
                    }
                    // Reached when no reply line set connectionValide; the first reply line is logged before
                    // the attempt is counted.
                    Variables_globales.Log(Localizer.ge(617564978) + Variables_globales.Responses[0].Text, true);
                    // Counts one failed probe in the current round.
                    attempt++;
                    // Example: with number_sequences 3, probes at attempt 0, 1 and 2 fail, attempt
                    // becomes 3, and the round ends.
                    if (attempt >= maxAttempts)
                    {
                        // The fallback needs Constructeur_Soft_configuration.Var_Constr_reg to contain one of two marker strings. Without
                        // them, or for any protocol other than ISO14230_fast, ISO14230_slow and
                        // ISO9141, the loop ends and the method returns false.
                        bool fallbackAvailable = Variables_globales.Constructeur_Soft_configuration.Var_Constr_reg.Contains(Localizer.ge(617564968)) || Variables_globales.Constructeur_Soft_configuration.Var_Constr_reg.Contains(Localizer.ge(617564954));
                        // fallbackTried is tested first, so once the fallback round has also run
                        // out, the loop breaks whatever the protocol or configuration.
                        if (fallbackTried || !fallbackAvailable || (protocol != Variables_globales.ProtocolType.ISO14230_fast && protocol != Variables_globales.ProtocolType.ISO14230_slow && protocol != Variables_globales.ProtocolType.ISO9141))
                        {
                            // Leaves the outer loop; the method then returns false.
                            break;
                        }
                        // Set before the fallback commands are sent, so the round counts as used
                        // even if those commands fail silently.
                        fallbackTried = true;
                        // Three log lines mark the start of the fallback round; the first and
                        // third use the same text around the middle one.
                        Variables_globales.Log(Localizer.ge(617564932), true);
                        Variables_globales.Log(Localizer.ge(617565023), true);
                        Variables_globales.Log(Localizer.ge(617564932), true);
                        // First of three fallback commands. Each reads one line with ShortTimeout,
                        // and its reply is only logged, as in the setup run.
                        Variables_globales.Adapter.Send(Localizer.ge(617565330));
                        Variables_globales.Log(Localizer.ge(617565330), true);
                        Variables_globales.MessageCount = 1u;
                        Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                        if (Variables_globales.ReceiveStatus != 0u)
                        {
                            Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
                            Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                        }
                        for (int i = 0; i < Variables_globales.MessageCount; i++)
                        {
                            Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                        }
                        // Second fallback command, handled in the same way.
                        Variables_globales.Adapter.Send(Localizer.ge(617565313));
                        Variables_globales.Log(Localizer.ge(617565313), true);
                        Variables_globales.MessageCount = 1u;
                        Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                        if (Variables_globales.ReceiveStatus != 0u)
                        {
                            Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
                            Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                        }
                        for (int i = 0; i < Variables_globales.MessageCount; i++)
                        {
                            Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                        }
                        // Third fallback command. After it, the probe loop starts again with the
                        // new limits.
                        Variables_globales.Adapter.Send(Localizer.ge(617565428));
                        Variables_globales.Log(Localizer.ge(617565428), true);
                        Variables_globales.MessageCount = 1u;
                        Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
                        if (Variables_globales.ReceiveStatus != 0u)
                        {
                            Variables_globales.Log(Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
                            Variables_globales.Log(Localizer.ge(617563375) + Variables_globales.MessageCount.ToString(), true);
                        }
                        for (int i = 0; i < Variables_globales.MessageCount; i++)
                        {
                            Variables_globales.Log(Localizer.ge(617563343) + i.ToString() + Localizer.ge(617572372) + Variables_globales.Responses[i].ElapsedMs.ToString() + Localizer.ge(617572362) + Variables_globales.Responses[i].Text, true);
                        }
                        // The fallback round allows 3 probes, whatever number_sequences was.
                        maxAttempts = 3;
                        // Restarting at 0 makes the fallback status message start at 1 and gives
                        // the round its full 3 probes.
                        attempt = 0;
                    }
                }
                // Reached only through the break, after every probe in both rounds failed or when
                // no fallback round applied.
                result = false;
            }
            catch
            {
                // Any exception from the adapter calls or the parsing ends here. The shared fields
                // keep whatever values they held when it was thrown.
                result = false;
            }
            // Single exit for the false outcomes. The true outcomes return earlier from inside the
            // try.
            return result;
        }
    }
}
