/*
 * Brings up a link between a diagnostic adapter and a vehicle's control units, and reports whether
 * any unit answered. ConnectToEcu drives the whole exchange through shared Variables_globales
 * state. Each step sends a command through Adapter, reads replies into Responses with MessageCount
 * as the line limit and count, and writes both to the log. A fixed setup sequence runs once. Then
 * a loop repeats a query until a reply line satisfies StoreKeyBlock, or until the retry budget
 * runs out; that budget can be extended once by an alternate init. On success the method derives
 * the protocol number, the unit count, the unit identifiers and MultiEcuMode, and leaves them in
 * those shared fields, while status text reaches the page's StatusLabel through Dispatcher.Invoke.
 */
#pragma warning disable 1591

namespace ObdDiagScanWpf
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    
    
    public sealed partial class ConnectEtape1 : System.Windows.Controls.Page
    {
        
        /// <summary>
        /// Returns true once a reply to the detection query satisfies StoreKeyBlock and the
        /// follow-up steps finish. It returns false when the retries run out or any exception is
        /// thrown. protocol selects the command sent at setup and the extra steps done on each try.
        /// settings supplies the header and address text. maxAttempts is the number of failed tries
        /// allowed before the alternate init or giving up. A value of 0 or less still allows one
        /// try, because attempt is 1 after the first failure and already meets the limit. The
        /// results are left in Variables_globales fields rather than returned.
        /// </summary>
        private bool ConnectToEcu(Variables_globales.ProtocolType protocol, Variables_globales.ConnectionSettings settings, int maxAttempts) {
            // One delegate serves every status update below. Dispatcher.Invoke runs it on the
            // page's dispatcher thread and waits for it to finish, so each label change is done
            // before the next adapter command is sent.
            ConnectEtape1.ControlMessageAction setText = new ConnectEtape1.ControlMessageAction(SetControlText);
            
            // First status text, shown before any command is sent to the adapter.
            this.Dispatcher.Invoke(setText, StatusLabel, Localizer.GetString(617565415));
            // Set once the alternate init sequence has run. It keeps that sequence to a single run
            // per call and switches the status text to its 1-based retry form.
            bool alternateInitDone = false;
            // Working copy of maxAttempts, kept separate because the alternate init replaces it
            // with 3 while the parameter keeps its original value.
            int attemptLimit = maxAttempts;
            // Everything from here on sits inside one try block. Any exception, whether from an
            // adapter call or from indexing a reply, ends the method with false and leaves the
            // status label as last set.
            try {
                // Second status text, shown while the setup commands below are sent.
                this.Dispatcher.Invoke(setText, StatusLabel,
                    Localizer.GetString(617563265));
                // The enum's underlying integer. It is used both as text appended to the protocol
                // command and in the numeric checks for codes 4, 5, 6 and 8 below.
                int protocolCode = ((int) (protocol));
                // Each setup step follows one pattern: send a command, log it, set MessageCount to
                // the number of lines wanted, call Receive with a 3000 ms timeout, then log any
                // error and every line received. The three steps before the protocol command take
                // no input from the parameters.
                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617563363));
                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563363),
                    true);
                // MessageCount is passed by ref and Responses by out, so each Receive overwrites
                // both. The loops after it read MessageCount as the number of valid entries in
                // Responses. Setting it to 2 before the call asks for at most two lines.
                ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                    3000, false);
                // A nonzero status is only logged, together with the line count. Setup carries on
                // with the next command, so a failed setup step does not by itself end the
                // connection attempt.
                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                }
                // Logs each received line as its index, its elapsed milliseconds and its text.
                // When Receive reports zero lines the loop body never runs.
                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                        true);
                }
                // Second fixed setup command, handled exactly like the first, with the same
                // two-line limit and 3000 ms timeout.
                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617563199));
                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563199),
                    true);
                ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                    3000, false);
                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                }
                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                        true);
                }
                // Third fixed setup command. As with the two before it, its replies are logged and
                // otherwise unused.
                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617563179));
                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563179),
                    true);
                ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                    3000, false);
                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                }
                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                        true);
                }


                // The protocol command is the localized prefix followed by the decimal protocol
                // code. A protocol whose value is 6 therefore sends the prefix plus the text 6.
                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617563159) + protocolCode.ToString());
                // Stored so that DetectedProtocol can fall back to this requested value if the
                // later protocol query returns an unrecognised last character.
                ObdDiagScanWpf.Variables_globales.RequestedProtocol = protocolCode;
                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563159) + protocolCode.ToString(), true);
                ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                    3000, false);
                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                }
                for (int i = 0;
                    i < ObdDiagScanWpf.Variables_globales.MessageCount;
                    i++) {

                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                        true);
                }

                // Protocol codes 6 and 8 get three extra setup commands. The single | evaluates
                // both comparisons, which has no side effect here.
                if (protocolCode == 6 | protocolCode == 8) {
                    ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617565385));
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617565385), true);
                    ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                    ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                        3000, false);
                    if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                        ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                    }
                    for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                            true);
                    }

                    // Second extra command for codes 6 and 8, with the same two-line read and
                    // logging as above.
                    ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617565241));
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617565241), true);
                    ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                    ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                        3000, false);
                    if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                        ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                    }
                    for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                            true);
                    }
                                                            


                        // This is the same command that is sent before most of the true returns
                        // below, and after the per-try extras for codes 4 and 5.
                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617564334));
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564334), true);
                        ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                            3000, false);
                        if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                            ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                        }
                        for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                                true);
                        }
                                                                           


                    
                    }

                // settings.Header is appended as given, with no formatting or check, so whatever
                // text it holds is sent unchanged.
                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617563138) + settings.Header);
                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563138) + settings.Header, true);
                ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                    3000, false);
                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                }
                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                        true);
                }
                // settings.Address is formatted by its own ToString, using a format string taken
                // from the localizer. The same expression is computed again for the log line, so
                // the log shows exactly the text that was sent.
                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617563150) + settings.Address.ToString(Localizer.GetString(617576892)));
                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563150) + settings.Address.ToString(Localizer.GetString(617576892)),
                    true);
                ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                    3000, false);
                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , true);
                }
                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                        false);
                }

                // Last setup command. After it the code enters the detection loop, which never
                // repeats any setup step, not even after the alternate init.
                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617563257));
                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563257),
                    true);
                ObdDiagScanWpf.Variables_globales.MessageCount = 2;
                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                    3000, false);
                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                }
                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                        true);
                }


                // Counts failed detection tries in the outer loop and is compared against
                // attemptLimit. The success branch resets it and reuses it for identifier passes.
                // That branch always returns, so the two uses never mix.
                int attempt = 0;

                // The loop ends only through one of the returns in the success branch, or through
                // the break taken when the retries are used up and no alternate init is left. That
                // break reaches the return false after the loop.
                while (true) {
                    // The status text has three forms. The first try has its own text. A retry
                    // shows attempt, the number of failures so far. Tries after the alternate init
                    // show attempt + 1, so the first of them reads 1.
                    if (!alternateInitDone) {
                        if (attempt == 0) {
                            this.Dispatcher.Invoke(setText, StatusLabel, Localizer.GetString(617563224) + protocol + Localizer.GetString(617563541));
                        } else {
                            this.Dispatcher.Invoke(setText, StatusLabel,
                                Localizer.GetString(617563224) + protocol + Localizer.GetString(617563634) + attempt.ToString() + Localizer.GetString(617563623));
                        }
                    } else {
                        this.Dispatcher.Invoke(setText, StatusLabel,
                            Localizer.GetString(617563630) + ((attempt + 1).ToString()));
                    }


                    // For codes 4 and 5, each try starts with three steps: an extra command read
                    // with LongTimeout, a 500 ms pause, then the command also sent before
                    // returning. The status of that first read is not checked.
                    if (protocolCode == 4 | protocolCode == 5) {
                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617565221));
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617565221), true);
                        // Only one reply line is requested here, unlike the two-line reads of the
                        // setup phase.
                        ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                            ObdDiagScanWpf.Variables_globales.LongTimeout, false);

                        for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617572388) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                                true);
                        }

                        // Blocks the calling thread for 500 ms between the two commands, on every
                        // try for codes 4 and 5.
                        Thread.Sleep(500);

                        // Its reply is read with the fixed 3000 ms timeout, and the error status
                        // is logged as in the setup steps.
                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617564334));
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564334), true);
                        ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                            3000, false);
                        if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                            ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                        }
                        for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                                true);
                        }

                    }
                    // Clears the adapter's buffer just before the detection query is sent, so the
                    // up to eight lines read next are read after that clear.
                    ObdDiagScanWpf.Variables_globales.Adapter.ClearBuffer();
                    ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617576486));
                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617576486),
                        true);
                    // Up to eight lines are allowed here because more than one unit may answer.
                    // The final true argument is passed only on this query and on its repeat in
                    // the identifier loop.
                    ObdDiagScanWpf.Variables_globales.MessageCount = 8;
                    ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                        ObdDiagScanWpf.Variables_globales.LongTimeout, true);
                    if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                        ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , true);
                    }
                    for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617572388) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                            true);
                    }
                    // The scan stops at the first line for which StoreKeyBlock leaves VinFound
                    // true, so index then points at that line and is used to log it below.
                    // VinFound is cleared first, so an earlier connection does not count.
                    ObdDiagScanWpf.Variables_globales.VinFound = false;
                    int index = 0;
                    // The & evaluates both sides, but the right side only reads VinFound, so no
                    // element past MessageCount is touched. A null line is passed over by keeping
                    // VinFound false, so the scan moves to the next line.
                    while (index < ObdDiagScanWpf.Variables_globales.MessageCount & !ObdDiagScanWpf.Variables_globales.VinFound) {
                        if (ObdDiagScanWpf.Variables_globales.Responses[index].Text != null) {
                            StoreKeyBlock(ObdDiagScanWpf.Variables_globales.Responses[index].Text, 0);
                        } else {
                            ObdDiagScanWpf.Variables_globales.VinFound = false;
                        }
                        if (!ObdDiagScanWpf.Variables_globales.VinFound) {
                            index++;
                        }
                    }
                    // On success, index is the first accepted line, and that line is logged. When
                    // no line was accepted, index ends equal to MessageCount and the else branch
                    // is taken.
                    if (ObdDiagScanWpf.Variables_globales.VinFound) {
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563412) + ObdDiagScanWpf.Variables_globales.Responses[index].Text, true);

                        // EcuCount is rebuilt from the same reply: every line containing the
                        // localized marker adds one. For example, eight lines of which three
                        // contain it give EcuCount 3, the number of identifiers the loop below
                        // must find.
                        ObdDiagScanWpf.Variables_globales.EcuCount = 0;
                        // Declared here and reset at the start of each identifier pass. It counts
                        // the identifiers added during that pass.
                        int ecuReplies;
                        for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                            if (ObdDiagScanWpf.Variables_globales.Responses[i].Text.Contains(Localizer.GetString(617563406))) {
                                ObdDiagScanWpf.Variables_globales.EcuCount++;
                            }
                        }
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563514) + ObdDiagScanWpf.Variables_globales.EcuCount, false);
                        // The reply to this query is a single line read with ShortTimeout. Only
                        // its last character is used, to pick the protocol.
                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617563481));
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563481),
                            true);
                        ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                            ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                        if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                            ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                        }
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563460) + ObdDiagScanWpf.Variables_globales.Responses[0].Text, true);



                        // Only the last character of the first reply line is examined. An empty
                        // reply has no last character, so the indexing throws and the outer catch
                        // returns false.
                        char[] chars = ObdDiagScanWpf.Variables_globales.Responses[0].Text.ToCharArray();
                        // The character is read as an uppercase hexadecimal digit: '0' to '9' give
                        // 0 to 9, and 'A', 'B' and 'C' give 10, 11 and 12, each with its own
                        // localized name. A reply ending in 'B' therefore sets DetectedProtocol to
                        // 11.
                        switch (chars[(chars.Length - 1)]) {
                            case 'C':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 12;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617563828);
                                break;
                            case 'B':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 11;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617563812);
                                break;
                            case 'A':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 10;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617563796);
                                break;
                            case '9':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 9;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617563900);
                                break;
                            case '8':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 8;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617563841);
                                break;
                            case '7':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 7;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617563686);
                                break;
                            case '6':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 6;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617563658);
                                break;
                            case '5':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 5;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617563758);
                                break;
                            case '4':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 4;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617563716);
                                break;
                            case '3':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 3;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617564064);
                                break;
                            case '2':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 2;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617564055);
                                break;
                            case '1':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 1;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617564150);
                                break;
                            case '0':
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = 0;
                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = Localizer.GetString(617564117);
                                break;
                            // Any other last character, including lowercase letters, is logged and
                            // falls back to the protocol code sent during setup.
                            default:
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617565228), false);
                                ObdDiagScanWpf.Variables_globales.DetectedProtocol = ObdDiagScanWpf.Variables_globales.RequestedProtocol;
                                // The name comes from the enum's ToString. That gives the member
                                // name when the value matches a member, and the number as text
                                // when it does not.
                                ObdDiagScanWpf.Variables_globales.ProtocolType detected = ((ObdDiagScanWpf.Variables_globales.ProtocolType) (ObdDiagScanWpf.Variables_globales.DetectedProtocol));

                                ObdDiagScanWpf.Variables_globales.DetectedProtocolName = detected.ToString();
                                break;
                        }
                        // Logs the chosen name, whichever way it was set.
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563939) + ObdDiagScanWpf.Variables_globales.DetectedProtocolName, false);


                        // One more single-line command before the identifier loop. Its status and
                        // reply are only logged.
                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617563930));
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563930),
                            true);
                        ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                            ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                        if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                            ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , false);
                        }
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563460) + ObdDiagScanWpf.Variables_globales.Responses[0].Text, true);

                        // attempt now counts identifier passes whose count disagrees with
                        // EcuCount. The outer try count is no longer needed, because every path
                        // through this branch returns.
                        attempt = 0;
                        // Each pass repeats the detection query and parses unit identifiers
                        // according to the detected protocol. A pass that finds exactly EcuCount
                        // identifiers breaks out. Five passes with a different count, or a
                        // protocol with no parser, return true with EcuCount forced to 1.
                        while (true) {
                            // The counter and the shared identifier list both start empty on each
                            // pass, so identifiers from a rejected pass are not kept.
                            ecuReplies = 0;
                            ObdDiagScanWpf.Variables_globales.EcuIdentifiers.Clear();
                            ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617576486));
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617576486), true);
                            ObdDiagScanWpf.Variables_globales.MessageCount = 8;
                            ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                ObdDiagScanWpf.Variables_globales.LongTimeout, true);
                            if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , true);
                            }
                            for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617572388) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                                    true);
                            }


                            // Codes 6 and 8: every space-separated token of three or more
                            // characters, in every line, counts as an identifier. For a line 'AB
                            // 1234 C' only '1234' qualifies, and a line with two such tokens adds
                            // two.
                            if (ObdDiagScanWpf.Variables_globales.DetectedProtocol == 6 | ObdDiagScanWpf.Variables_globales.DetectedProtocol == 8) {
                                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                                    // Splitting on single spaces yields empty tokens where spaces
                                    // repeat. Those are shorter than three characters and are
                                    // skipped.
                                    string[] parts = ObdDiagScanWpf.Variables_globales.Responses[i].Text.Split(' ');
                                    foreach (string part in parts) {
                                        if (part.Length >= 3) {
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563910) + part, true);
                                            ObdDiagScanWpf.Variables_globales.EcuIdentifiers.Add(part);
                                            ecuReplies++;
                                        }
                                    }
                                }
                                // A count that differs from EcuCount means the pass is repeated.
                                // On the fifth such pass the code stops matching: it sets EcuCount
                                // to 1, sends the closing command, clears MultiEcuMode and returns
                                // true. The identifiers kept are then those of the fifth pass.
                                if (ecuReplies != ObdDiagScanWpf.Variables_globales.EcuCount) {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564030), false);
                                    attempt++;
                                    if (attempt >= 5) {
                                        ObdDiagScanWpf.Variables_globales.EcuCount = 1;
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563975), false);
                                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617564334));
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564334), true);
                                        ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                            ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                                        if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                            ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , true);
                                        }
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563460) + ObdDiagScanWpf.Variables_globales.Responses[0].Text,
                                            true);
                                        // MultiEcuMode is cleared on every early return, so only
                                        // the decision after the loop can set it.
                                        ObdDiagScanWpf.Variables_globales.MultiEcuMode = false;
                                        return true;

                                    }
                                } else {
                                    // The counts match, so this pass's identifier list stands, and
                                    // the code goes on to the multi-unit decision after the loop.
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564314), true);
                                    break;
                                }
                            } else if (ObdDiagScanWpf.Variables_globales.DetectedProtocol == 9 | ObdDiagScanWpf.Variables_globales.DetectedProtocol == 7) {
                                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                                    string[] parts = ObdDiagScanWpf.Variables_globales.Responses[i].Text.Split(' ');

                                    // A line with too few tokens makes the indexing throw
                                    // IndexOutOfRangeException. The catch logs the line and moves
                                    // on, so one short line does not end the pass.
                                    try {
                                        if (parts[2] == Localizer.GetString(617564393))
                                        {
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564368) + parts[3], true);
                                            ObdDiagScanWpf.Variables_globales.EcuIdentifiers.Add(parts[3]);
                                            ecuReplies++;
                                        }
                                    } catch {
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564213) + ObdDiagScanWpf.Variables_globales.Responses[i].Text, true);
                                    }


                                }
                                // Same retry rule as for codes 6 and 8: up to five passes with a
                                // wrong count, then a single-unit return.
                                if (ecuReplies != ObdDiagScanWpf.Variables_globales.EcuCount) {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564030), true);
                                    attempt++;
                                    if (attempt >= 5) {
                                        ObdDiagScanWpf.Variables_globales.EcuCount = 1;
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563975), true);
                                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617564334));
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564334), true);
                                        ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                            ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                                        if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                            ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount, true);
                                        }
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563460) + ObdDiagScanWpf.Variables_globales.Responses[0].Text,
                                            true);
                                        ObdDiagScanWpf.Variables_globales.MultiEcuMode = false;
                                        return true;
                                    }
                                } else {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564169), true);
                                    break;
                                }

                            } else if (ObdDiagScanWpf.Variables_globales.DetectedProtocol == 5 | ObdDiagScanWpf.Variables_globales.DetectedProtocol == 4) {
                                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                                    string[] parts = ObdDiagScanWpf.Variables_globales.Responses[i].Text.Split(' ');

                                    try {


                                        if (parts[1] == Localizer.GetString(617564393))
                                        {
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564225) + parts[2], true);
                                            ObdDiagScanWpf.Variables_globales.EcuIdentifiers.Add(parts[2]);
                                            ecuReplies++;
                                        }
                                    } catch {
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564604) + ObdDiagScanWpf.Variables_globales.Responses[i].Text, true);
                                    }
                                }
                                // A mismatch here follows the same five-pass rule, with its own
                                // log texts.
                                if (ecuReplies != ObdDiagScanWpf.Variables_globales.EcuCount) {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564559), true);
                                    attempt++;
                                    if (attempt >= 5) {
                                        ObdDiagScanWpf.Variables_globales.EcuCount = 1;
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564635), true);
                                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617564334));
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564334), true);
                                        ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                            ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                                        if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                            ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount, true);
                                        }
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563460) + ObdDiagScanWpf.Variables_globales.Responses[0].Text,
                                            true);
                                        ObdDiagScanWpf.Variables_globales.MultiEcuMode = false;
                                        return true;
                                    }
                                } else {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564453), true);
                                    break;
                                }

                            } else if (ObdDiagScanWpf.Variables_globales.DetectedProtocol == 3) {
                                foreach (ObdDiagScanWpf.ResponseLine line in ObdDiagScanWpf.Variables_globales.Responses) {
                                    string[] parts = line.Text.Split(' ');

                                    try {


                                        if (parts[1] == Localizer.GetString(617564543))
                                        {
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564518) + parts[2], true);
                                            ObdDiagScanWpf.Variables_globales.EcuIdentifiers.Add(parts[2]);
                                            ecuReplies++;
                                        }
                                    } catch {
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564604) + line.Text, true);
                                    }
                                }
                                // Same five-pass retry rule for code 3, ending in a single-unit
                                // return with EcuCount 1.
                                if (ecuReplies != ObdDiagScanWpf.Variables_globales.EcuCount) {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564480), true);
                                    attempt++;
                                    if (attempt >= 5) {
                                        ObdDiagScanWpf.Variables_globales.EcuCount = 1;
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564818), true);
                                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617564334));
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564334), true);
                                        ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                            ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                                        if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                            ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), true);
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount, true);
                                        }
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563460) + ObdDiagScanWpf.Variables_globales.Responses[0].Text,
                                            true);
                                        ObdDiagScanWpf.Variables_globales.MultiEcuMode = false;
                                        return true;
                                    }
                                } else {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564898), true);
                                    break;
                                }
                            } else if (ObdDiagScanWpf.Variables_globales.DetectedProtocol == 1 | ObdDiagScanWpf.Variables_globales.DetectedProtocol == 2) {
                                foreach (ObdDiagScanWpf.ResponseLine line in ObdDiagScanWpf.Variables_globales.Responses) {
                                    string[] parts = line.Text.Split(' ');

                                    try {


                                        if (parts[1] == Localizer.GetString(617564543))
                                        {
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564724) + parts[2], true);
                                            ObdDiagScanWpf.Variables_globales.EcuIdentifiers.Add(parts[2]);
                                            ecuReplies++;
                                        }
                                    }

                                    catch {
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564604) + line.Text, true);
                                    }
                                }

                                if (ecuReplies != ObdDiagScanWpf.Variables_globales.EcuCount) {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564690), true);
                                    attempt++;
                                    if (attempt >= 5) {
                                        ObdDiagScanWpf.Variables_globales.EcuCount = 1;
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564797), true);
                                        ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617564334));
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564334), true);
                                        ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                                        ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                            ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                                        if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                            ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), true);
                                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount, true);
                                        }
                                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563460) + ObdDiagScanWpf.Variables_globales.Responses[0].Text,
                                            true);
                                        ObdDiagScanWpf.Variables_globales.MultiEcuMode = false;
                                        return true;

                                    }
                                } else {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564750), true);
                                    break;
                                }

                            } else {
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617565063), true);
                                ObdDiagScanWpf.Variables_globales.EcuCount = 1;
                                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617564334));
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564334), true);
                                ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                    ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), true);
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount, true);
                                }
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563460) + ObdDiagScanWpf.Variables_globales.Responses[0].Text,
                                    true);
                                ObdDiagScanWpf.Variables_globales.MultiEcuMode = false;
                                return true;

                            }
                        }
                        // Reached only after a pass whose identifier count equalled EcuCount.
                        // MultiEcuMode is set only when there is more than one unit on codes 1 to
                        // 5, and in that case the closing command is not sent. For example,
                        // EcuCount 2 on code 3 sets the mode, while EcuCount 2 on code 6 clears it
                        // and sends the command.
                        if (ObdDiagScanWpf.Variables_globales.EcuCount > 1 & (ObdDiagScanWpf.Variables_globales.DetectedProtocol == 1 | ObdDiagScanWpf.Variables_globales.DetectedProtocol == 2 | ObdDiagScanWpf.Variables_globales.DetectedProtocol == 3 | ObdDiagScanWpf.Variables_globales.DetectedProtocol == 4 |
                                                                         ObdDiagScanWpf.Variables_globales.DetectedProtocol == 5)
                        ) {

                            ObdDiagScanWpf.Variables_globales.MultiEcuMode = true;
                        } else {
                            ObdDiagScanWpf.Variables_globales.MultiEcuMode = false;
                            // Single-unit path: sends the same closing command as the early
                            // returns, reads one line with ShortTimeout and logs it.
                            ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617564334));
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564334), true);
                            ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                            ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                            if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), false);
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount , true);
                            }
                            ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563460) + ObdDiagScanWpf.Variables_globales.Responses[0].Text, true);
                        }
                        // Success is reported whatever status the closing command returned; only
                        // the detection query decides the result.
                        return true;

                    } else {
                        // No line was accepted, so the first reply line is logged and the try is
                        // counted.
                        ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564978) + ObdDiagScanWpf.Variables_globales.Responses[0].Text, true);
                        attempt++;
                        // With maxAttempts 3, tries 1 to 3 fail, and attempt reaches 3 on the
                        // third failure, which meets this check. The loop then either runs the
                        // alternate init once or breaks.
                        if (attempt >= attemptLimit) {
                            // The alternate init is used only once per call, and only when two
                            // conditions hold. AdapterInfo.Version must contain one of two
                            // localized texts. protocol must be ISO14230_fast, ISO14230_slow or
                            // ISO9141. Any other protocol or adapter version goes straight to the
                            // break and false.
                            if (alternateInitDone == false && ((ObdDiagScanWpf.Variables_globales.AdapterInfo.Version.Contains(Localizer.GetString(617564968)) |
                                                  ObdDiagScanWpf.Variables_globales.AdapterInfo.Version.Contains(Localizer.GetString(617564954)))) && ((ObdDiagScanWpf.Variables_globales.ProtocolType.ISO14230_fast == protocol) |
                                                                                                         (ObdDiagScanWpf.Variables_globales.ProtocolType.ISO14230_slow == protocol) |
                                                                                                         (ObdDiagScanWpf.Variables_globales.ProtocolType.ISO9141 == protocol)
                                )) {
                                // Set before the sequence runs, so a second exhausted budget can
                                // no longer enter this branch and ends in the break.
                                alternateInitDone = true;
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564932), true);
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617565023),
                                    true);
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617564932), true);
                                // Three single-line commands, read with ShortTimeout and logged
                                // like the setup steps. Their status does not decide anything.
                                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617565330));
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617565330),
                                    true);
                                ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                    ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), true);
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount, true);
                                }
                                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                                        true);
                                }
                                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617565313));
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617565313), true);
                                ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                    ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), true);
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount, true);
                                }
                                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                                        true);
                                }
                                ObdDiagScanWpf.Variables_globales.Adapter.Send(Localizer.GetString(617565428));
                                ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617565428), true);
                                ObdDiagScanWpf.Variables_globales.MessageCount = 1;
                                ObdDiagScanWpf.Variables_globales.ReceiveStatus = ObdDiagScanWpf.Variables_globales.Adapter.Receive(out ObdDiagScanWpf.Variables_globales.Responses, ref ObdDiagScanWpf.Variables_globales.MessageCount,
                                    ObdDiagScanWpf.Variables_globales.ShortTimeout, false);
                                if (ObdDiagScanWpf.Variables_globales.ReceiveStatus != 0) {
                                    ObdDiagScanWpf.Variables_globales.Log(ObdDiagScanWpf.Variables_globales.Adapter.GetErrorText(ObdDiagScanWpf.Variables_globales.ReceiveStatus), true);
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563375) + ObdDiagScanWpf.Variables_globales.MessageCount, true);
                                }
                                for (int i = 0; i < ObdDiagScanWpf.Variables_globales.MessageCount; i++) {
                                    ObdDiagScanWpf.Variables_globales.Log(Localizer.GetString(617563343) + i + Localizer.GetString(617572372) + ObdDiagScanWpf.Variables_globales.Responses[i].ElapsedMs + Localizer.GetString(617572362) + ObdDiagScanWpf.Variables_globales.Responses[i].Text,
                                        true);
                                }
                                // After the alternate init, three more tries are allowed, counted
                                // from zero, and the status text switches to its 1-based form.
                                // With maxAttempts 2, for example, the total is two tries, then
                                // the alternate init, then up to three more.
                                attemptLimit = 3;
                                attempt = 0;
                            } else {
                                // The budget is used up and no alternate init is left, so this
                                // leaves the outer loop and returns false.
                                break;
                            }
                        }
                    }
                }
                // Only reached through that break. DetectedProtocol, EcuCount and MultiEcuMode are
                // not written on this path, so they keep whatever values they held before the
                // call.
                return false;
            } catch {
                return false;
            }
        }
    }
}

#pragma warning restore 1591
