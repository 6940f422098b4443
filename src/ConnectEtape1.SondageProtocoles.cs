/*
 * Runs a fixed series of probe steps over the diagnostic link and records each outcome in the
 * shared Variables_globales.divObjPub fields ProtocoleCarr1 to ProtocoleCarr11. Each step sends
 * one localized command, logs it, reads the reply, and judges success either from the
 * connectionValide flag or from a substring test on the reply. A failed step is retried up to
 * Variables_globales.nbreTentative times, with a reinitialization between attempts.
 * RunConnectSequence goes through Variables_globales.SendCommand and ReadResponse and closes the
 * port at the end. RunConnectSequenceExtended drives Variables_globales.ELMchip, runs the steps in
 * another order and adds two unretried commands for some TypeMoteur values. Both report progress
 * to StatusLabel through the Dispatcher, save through Sauvegarde_ECU_TYPE_protocoleVALABLE_defaut,
 * and shut the application down on any uncaught exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour ConnectEtape1.xaml
    /// </summary>
    public sealed partial class ConnectEtape1 : Page
    {
        /// <summary>
        /// Probes eleven steps in numeric order (1 to 11), writing either the raw reply or a
        /// localized failure text into ProtocoleCarrN for each. For steps 5 and 7 to 11 it also
        /// sets the matching protocoleNValide flag. A step that fails all its attempts does not
        /// stop the sequence; the next step still runs. Steps 1 to 3 feed their replies to
        /// StoreKeyBlock with indexes 0, 1 and 2, and step 4 passes its reply to InitProtocole.
        /// </summary>
        private void RunConnectSequence()
        {
            // Opens the journal entry for this run before any command is sent;
            // RunConnectSequenceExtended writes no such opening entry.
            Variables_globales.writeToJournalErreurPart1(Localizer.GetString(617565311));
            // The same delegate is reused for every status update below. Each Dispatcher.Invoke
            // runs SetControlText on the page's dispatcher thread and waits for it to finish
            // before the probing continues.
            ControlMessageAction connectPageEtape1Delegate = new ControlMessageAction(SetControlText);
            try
            {
                // recv and i are shared by every step. i is reset to 0 before each new loop, so
                // each step gets its own full attempt budget.
                string recv;
                int i = 0;
                // Retry pattern used by every step: send, read, test, and break on success. On
                // failure, count the attempt, break once i reaches nbreTentative, and otherwise
                // reinitialize and try again. With nbreTentative = 3, a step that keeps failing
                // makes three attempts and calls InitProtocole twice, because the break comes
                // before the reinitialization on the last attempt. With nbreTentative of 0 or
                // less, i is 1 after the first failure, so exactly one attempt is made.
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617576486));
                    Variables_globales.journalErreur(Localizer.GetString(617576486), true);
                    // In steps 1 to 3 the status text is pushed inside the loop, so it is re-sent
                    // on every attempt. From step 4 onward it is pushed once, before the loop.
                    this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565263));
                    recv = Variables_globales.ReadResponse().Text;
                    // Index 0 ties this reply to the first of the three StoreKeyBlock slots; steps
                    // 2 and 3 use 1 and 2. connectionValide is read right after this call, so the
                    // step's outcome depends on the state that call and the reply leave in that
                    // flag.
                    StoreKeyBlock(recv, 0);
                    if (Variables_globales.connectionValide)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617563412) + recv, true);
                        // On success the raw reply text itself is kept as the step's result.
                        Variables_globales.divObjPub.ProtocoleCarr1 = recv;
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    // The failure text is written on every failed attempt, not only the last. A
                    // later successful attempt overwrites it with the reply.
                    Variables_globales.divObjPub.ProtocoleCarr1 = Localizer.GetString(617565614);
                    i++;
                    // Attempts are counted only on failure, so this comparison decides whether
                    // another attempt is made.
                    if (i >= Variables_globales.nbreTentative)
                    {
                        break; //on sort
                    }
                    // Reinitializes with no argument before the next attempt. This is never
                    // reached after a success or after the final failed attempt.
                    Variables_globales.InitProtocole();
                }

                // Step 2: same pattern as step 1, with its own command and status text,
                // StoreKeyBlock slot 1, and result stored in ProtocoleCarr2.
                i = 0;
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617565597));
                    Variables_globales.journalErreur(Localizer.GetString(617565597), true);
                    this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565577));
                    recv = Variables_globales.ReadResponse().Text;
                    // Slot 1 of StoreKeyBlock; connectionValide is again read immediately
                    // afterwards to judge this step.
                    StoreKeyBlock(recv, 1);
                    if (Variables_globales.connectionValide)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617563412) + recv, true);
                        // ProtocoleCarr2 receives the raw reply on success, or the step-2 failure
                        // text below on each failed attempt.
                        Variables_globales.divObjPub.ProtocoleCarr2 = recv;
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr2 = Localizer.GetString(617565672);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                // Step 3: same pattern with StoreKeyBlock slot 2, and the result stored in
                // ProtocoleCarr3.
                i = 0;
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617565663));
                    Variables_globales.journalErreur(Localizer.GetString(617565663), true);
                    this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565643));
                    recv = Variables_globales.ReadResponse().Text;
                    // Slot 2 is the last StoreKeyBlock index used. Steps 4 to 11 test their
                    // replies in other ways.
                    StoreKeyBlock(recv, 2);
                    if (Variables_globales.connectionValide)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617563412) + recv, true);
                        Variables_globales.divObjPub.ProtocoleCarr3 = recv;
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr3 = Localizer.GetString(617565482);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                // Clears the last entry of ProtocolStates before step 4. If the array were empty,
                // Length - 1 would be -1 and the index would throw, sending control to the outer
                // catch and shutting the application down.
                Variables_globales.ProtocolStates[Variables_globales.ProtocolStates.Length - 1] = false;
                i = 0;
                // From here on, each step's status text is shown once before its loop rather than
                // on every attempt.
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565465));
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617565560));
                    Variables_globales.journalErreur(Localizer.GetString(617565560), true);
                    recv = Variables_globales.ReadResponse().Text;
                    // Step 4 hands the reply to the InitProtocole overload that takes it.
                    // connectionValide is then read to judge the step. On failure, the no-argument
                    // InitProtocole further down runs as well before the retry.
                    Variables_globales.InitProtocole(recv);
                    if (Variables_globales.connectionValide)
                    {
                        // Any exception thrown while logging or storing the result is discarded,
                        // and the break after it still runs, so a successful step is never retried
                        // or turned into the outer shutdown path by this logging.
                        try
                        {
                            // The success entry for step 4 and the later steps also appends
                            // ecumasteraddr after a localized separator; steps 1 to 3 log only the
                            // reply.
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.divObjPub.ProtocoleCarr4 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    // The step-4 failure text goes into ProtocoleCarr4 each failed attempt,
                    // following the same overwrite rule as the earlier steps.
                    Variables_globales.divObjPub.ProtocoleCarr4 = Localizer.GetString(617565521);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                i = 0;
                // Step 5: success means the reply contains a fixed localized substring. The result
                // of that test is stored in protocole5Valide on every attempt.
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565504));
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617565852));
                    Variables_globales.journalErreur(Localizer.GetString(617565852), true);
                    recv = Variables_globales.ReadResponse().Text;
                    // Because the flag is reassigned on each attempt, after the loop it holds the
                    // outcome of the last reply read. For example, it is true if the second of
                    // three attempts matched, and false if all attempts failed.
                    Variables_globales.protocole5Valide = recv.Contains(Localizer.GetString(617565832));
                    if (Variables_globales.protocole5Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            // A second journal entry, written with false as the flag argument,
                            // marks the step-5 success separately from the reply log above it.
                            Variables_globales.journalErreur(Localizer.GetString(617565940), false);
                            Variables_globales.divObjPub.ProtocoleCarr5 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr5 = Localizer.GetString(617565916);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        // From step 5 onward, running out of attempts also writes a dedicated
                        // journal entry; steps 1 to 4 give up silently apart from the per-attempt
                        // failure log.
                        Variables_globales.journalErreur(Localizer.GetString(617565901), false);
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                i = 0;
                // Step 6: judged by a substring test like steps 5 and 7 to 11, but no protocole6
                // flag is set. Only ProtocoleCarr6 records the outcome.
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565721));
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617565800));
                    Variables_globales.journalErreur(Localizer.GetString(617565800), true);
                    recv = Variables_globales.ReadResponse().Text;
                    // A case-sensitive ordinal String.Contains on the reply. A reply that differs
                    // only in case or spacing counts as a failure.
                    if (recv.Contains(Localizer.GetString(617565783)))
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv, true);
                            Variables_globales.journalErreur(Localizer.GetString(617565790), false);
                            Variables_globales.divObjPub.ProtocoleCarr6 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    // Failure text for step 6; it stays in ProtocoleCarr6 if every attempt fails.
                    Variables_globales.divObjPub.ProtocoleCarr6 = Localizer.GetString(617566113);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617566098), false);
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                i = 0;
                // Step 7: substring test stored in protocole7Valide, with the result in
                // ProtocoleCarr7.
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617566201));
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617565995));
                    Variables_globales.journalErreur(Localizer.GetString(617565995), true);
                    recv = Variables_globales.ReadResponse().Text;
                    // The flag is reassigned each attempt, so its final value reflects the last
                    // reply read in this step.
                    Variables_globales.protocole7Valide = recv.Contains(Localizer.GetString(617565972));
                    if (Variables_globales.protocole7Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617565957), false);
                            Variables_globales.divObjPub.ProtocoleCarr7 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr7 = Localizer.GetString(617566033);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617566018), false);
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                i = 0;
                // Step 8: same structure, with protocole8Valide and ProtocoleCarr8.
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617566354));
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617566445));
                    Variables_globales.journalErreur(Localizer.GetString(617566445), true);
                    recv = Variables_globales.ReadResponse().Text;
                    // protocole8Valide follows the substring test on each attempt's reply.
                    Variables_globales.protocole8Valide = recv.Contains(Localizer.GetString(617566425));
                    if (Variables_globales.protocole8Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617566405), false);
                            Variables_globales.divObjPub.ProtocoleCarr8 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr8 = Localizer.GetString(617566228);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617566213), false);
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                i = 0;
                // Step 9: same structure, with protocole9Valide and ProtocoleCarr9.
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617566296));
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617566599));
                    Variables_globales.journalErreur(Localizer.GetString(617566599), true);
                    recv = Variables_globales.ReadResponse().Text;
                    // protocole9Valide is set from this attempt's reply before the branch reads
                    // it.
                    Variables_globales.protocole9Valide = recv.Contains(Localizer.GetString(617566606));
                    if (Variables_globales.protocole9Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617566709), false);
                            Variables_globales.divObjPub.ProtocoleCarr9 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr9 = Localizer.GetString(617566666);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617566523), false);
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                i = 0;
                // Step 10: same structure, with protocole10Valide and ProtocoleCarr10.
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617566476));
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617566897));
                    Variables_globales.journalErreur(Localizer.GetString(617566897), true);
                    recv = Variables_globales.ReadResponse().Text;
                    // protocole10Valide is set from the current reply before the success branch is
                    // chosen.
                    Variables_globales.protocole10Valide = recv.Contains(Localizer.GetString(617566909));
                    if (Variables_globales.protocole10Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617566889), false);
                            Variables_globales.divObjPub.ProtocoleCarr10 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr10 = Localizer.GetString(617566970);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617566955), false);
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                i = 0;
                // Step 11, the last step: same structure, with protocole11Valide and
                // ProtocoleCarr11.
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617566776));
                while (true)
                {
                    Variables_globales.SendCommand(Localizer.GetString(617566847));
                    Variables_globales.journalErreur(Localizer.GetString(617566847), true);
                    recv = Variables_globales.ReadResponse().Text;
                    // protocole11Valide ends holding the result of the last reply read in this
                    // step.
                    Variables_globales.protocole11Valide = recv.Contains(Localizer.GetString(617566822));
                    if (Variables_globales.protocole11Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617566829), false);
                            Variables_globales.divObjPub.ProtocoleCarr11 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr11 = Localizer.GetString(617567166);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        // On the final failed attempt the same failure text is written to
                        // ProtocoleCarr11 again before the dedicated exhaustion entry is logged.
                        Variables_globales.divObjPub.ProtocoleCarr11 = Localizer.GetString(617567166);
                        Variables_globales.journalErreur(Localizer.GetString(617567151), false);
                        break; //on sort
                    }
                    Variables_globales.InitProtocole();
                }

                // The port is closed only after all eleven steps have run normally. An exception
                // anywhere above skips this call and goes to the catch block instead.
                Variables_globales.ClosePort();
                // Persists the results gathered above. It runs after ClosePort, so nothing it does
                // can use the port through this method.
                Variables_globales.Sauvegarde_ECU_TYPE_protocoleVALABLE_defaut();
            }
            catch
            {
                // Any exception from a send, read, StoreKeyBlock, InitProtocole or Dispatcher call
                // lands here. The user is shown an error box, which blocks until dismissed.
                MessageBox.Show(Localizer.GetString(617567228), Localizer.GetString(617567414), MessageBoxButton.OK, MessageBoxImage.Error);
                // FermerProg is cleared before shutdown is requested, so code that reads it during
                // shutdown sees false.
                Variables_globales.FermerProg = false;
                // Requests application shutdown; the probing results gathered so far are not saved
                // on this path.
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Same probe-and-retry scheme as RunConnectSequence, but driven through
        /// Variables_globales.ELMchip and ReadAdapterResponse, with ELMchip.Reset between attempts
        /// instead of InitProtocole. The order runs steps 1 to 5, then 7, 8 and 10, then steps 6, 9
        /// and 11. Two extra unretried commands are inserted for TypeMoteur 6 to 9. The method does
        /// not close the port and pushes a final status text after saving.
        /// </summary>
        private void RunConnectSequenceExtended()
        {
            // Shared delegate for all status updates in this method, invoked synchronously on the
            // page's dispatcher thread.
            ControlMessageAction connectPageEtape1Delegate = new ControlMessageAction(SetControlText);
            try
            {
                // Resets the adapter once before the first step. Later resets happen only between
                // failed attempts, never after a success.
                Variables_globales.ELMchip.Reset();
                string recv;
                int i = 0;
                while (true)
                {
                    // Commands go through ELMchip.SendCommand here, while replies are read back
                    // through Variables_globales.ReadAdapterResponse.
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617576486));
                    Variables_globales.journalErreur(Localizer.GetString(617576486), true);
                    this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565263));
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // Step 1 fills StoreKeyBlock slot 0 exactly as in RunConnectSequence, and
                    // connectionValide is read right after to judge the step.
                    StoreKeyBlock(recv, 0);
                    if (Variables_globales.connectionValide)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617563412) + recv, true);
                        Variables_globales.divObjPub.ProtocoleCarr1 = recv;
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr1 = Localizer.GetString(617565614);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        break; //on sort
                    }
                    // Adapter reset before the next attempt. With nbreTentative = 3 and three
                    // failures, this runs twice.
                    Variables_globales.ELMchip.Reset();
                }

                // Step 2: StoreKeyBlock slot 1 and ProtocoleCarr2. Here the sent command is not
                // written to the journal, only the outcome below.
                i = 0;
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617565597));
                    this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565577));
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // Slot 1 of StoreKeyBlock, followed immediately by the connectionValide test.
                    StoreKeyBlock(recv, 1);
                    if (Variables_globales.connectionValide)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617563412) + recv, true);
                        Variables_globales.divObjPub.ProtocoleCarr2 = recv;
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr2 = Localizer.GetString(617565672);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                // Step 3: StoreKeyBlock slot 2 and ProtocoleCarr3, with the status update repeated
                // on every attempt as in steps 1 and 2.
                i = 0;
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617565663));
                    Variables_globales.journalErreur(Localizer.GetString(617565663), true);
                    this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565643));
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    StoreKeyBlock(recv, 2);
                    if (Variables_globales.connectionValide)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617563412) + recv, true);
                        Variables_globales.divObjPub.ProtocoleCarr3 = recv;
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr3 = Localizer.GetString(617565482);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                // Step 4: the reply is passed to InitProtocole and then judged by
                // connectionValide. This method does not clear any ProtocolStates entry before
                // this step.
                i = 0;
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565465));
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617565560));
                    Variables_globales.journalErreur(Localizer.GetString(617565560), true);
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // The only InitProtocole call in this method. Between attempts the adapter is
                    // reset instead.
                    Variables_globales.InitProtocole(recv);
                    if (Variables_globales.connectionValide)
                    {
                        // Exceptions from logging or storing are swallowed so the success break
                        // still happens.
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.divObjPub.ProtocoleCarr4 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr4 = Localizer.GetString(617565521);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                i = 0;
                // Step 5: substring test stored in protocole5Valide, with the same texts and
                // dedicated exhaustion entry as in RunConnectSequence.
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617565504));
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617565852));
                    Variables_globales.journalErreur(Localizer.GetString(617565852), true);
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // Reassigned each attempt, so the flag reflects the last reply read.
                    Variables_globales.protocole5Valide = recv.Contains(Localizer.GetString(617565832));
                    if (Variables_globales.protocole5Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617565940), false);
                            Variables_globales.divObjPub.ProtocoleCarr5 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr5 = Localizer.GetString(617565916);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617565901), false);
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                // Step 7 follows step 5 directly here. Step 6 is moved after step 10 and the first
                // extra command. The status text differs from the one RunConnectSequence shows for
                // this step.
                i = 0;
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617567407));
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617565995));
                    Variables_globales.journalErreur(Localizer.GetString(617565995), true);
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // protocole7Valide is set from this attempt's substring test.
                    Variables_globales.protocole7Valide = recv.Contains(Localizer.GetString(617565972));
                    if (Variables_globales.protocole7Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617565957), false);
                            Variables_globales.divObjPub.ProtocoleCarr7 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr7 = Localizer.GetString(617566033);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617566018), false);
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                // Step 8: substring test into protocole8Valide, result into ProtocoleCarr8, with
                // its own status text for this method.
                i = 0;
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617567449));
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617566445));
                    Variables_globales.journalErreur(Localizer.GetString(617566445), true);
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // protocole8Valide is reassigned on every attempt.
                    Variables_globales.protocole8Valide = recv.Contains(Localizer.GetString(617566425));
                    if (Variables_globales.protocole8Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617566405), false);
                            Variables_globales.divObjPub.ProtocoleCarr8 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr8 = Localizer.GetString(617566228);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617566213), false);
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                // Step 10 runs before steps 6 and 9 in this method.
                i = 0;
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617567252));
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617566897));
                    Variables_globales.journalErreur(Localizer.GetString(617566897), true);
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // protocole10Valide follows the current reply's substring test.
                    Variables_globales.protocole10Valide = recv.Contains(Localizer.GetString(617566909));
                    if (Variables_globales.protocole10Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617566889), false);
                            Variables_globales.divObjPub.ProtocoleCarr10 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr10 = Localizer.GetString(617566970);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617566955), false);
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                // Runs only when TypeMoteur is 6, 7, 8 or 9. The non-short-circuit | evaluates all
                // four comparisons, which have no side effects, so the result equals a || chain.
                // The extra command is sent once, its reply is only logged, and no flag or
                // ProtocoleCarr field depends on it.
                if ((Variables_globales.TypeMoteur == 6) | (Variables_globales.TypeMoteur == 7) | (Variables_globales.TypeMoteur == 9) | (Variables_globales.TypeMoteur == 8))
                {
                    Variables_globales.writeToJournalErreurPart1(Localizer.GetString(617567321));
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617563930));
                    Variables_globales.journalErreur(Localizer.GetString(617563930), true);
                    // The reply is read so it can be logged and does not carry over into the next
                    // step's read.
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    Variables_globales.journalErreur(Localizer.GetString(617567673) + recv, true);
                }

                // Step 6: the same substring test as in RunConnectSequence. On success and on
                // exhaustion, it logs entries that differ from that method's.
                i = 0;
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617567657));
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617565800));
                    Variables_globales.journalErreur(Localizer.GetString(617565800), true);
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // Success needs the reply to contain the expected substring; no protocole6
                    // flag is set, only ProtocoleCarr6.
                    if (recv.Contains(Localizer.GetString(617565783)))
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv, true);
                            Variables_globales.journalErreur(Localizer.GetString(617567736), false);
                            Variables_globales.divObjPub.ProtocoleCarr6 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr6 = Localizer.GetString(617566113);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617567686), false);
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                // Step 9 reuses the status text RunConnectSequence shows for its step 9.
                i = 0;
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617566296));
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617566599));
                    Variables_globales.journalErreur(Localizer.GetString(617566599), true);
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // protocole9Valide is set from each attempt's reply before branching.
                    Variables_globales.protocole9Valide = recv.Contains(Localizer.GetString(617566606));
                    if (Variables_globales.protocole9Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617566709), false);
                            Variables_globales.divObjPub.ProtocoleCarr9 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr9 = Localizer.GetString(617566666);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617566523), false);
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                // Step 11: the last retried step, with protocole11Valide and ProtocoleCarr11.
                i = 0;
                this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617567504));
                while (true)
                {
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617566847));
                    Variables_globales.journalErreur(Localizer.GetString(617566847), true);
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    // protocole11Valide holds the last reply's result when the loop ends.
                    Variables_globales.protocole11Valide = recv.Contains(Localizer.GetString(617566822));
                    if (Variables_globales.protocole11Valide)
                    {
                        try
                        {
                            Variables_globales.journalErreur(Localizer.GetString(617563412) + recv + Localizer.GetString(617565540) + Variables_globales.ecumasteraddr, true);
                            Variables_globales.journalErreur(Localizer.GetString(617566829), false);
                            Variables_globales.divObjPub.ProtocoleCarr11 = recv;
                        }
                        catch
                        {
                        }
                        break; //on sort
                    }
                    Variables_globales.journalErreur(Localizer.GetString(617564978) + recv, true);
                    Variables_globales.divObjPub.ProtocoleCarr11 = Localizer.GetString(617567166);
                    i++;
                    if (i >= Variables_globales.nbreTentative)
                    {
                        Variables_globales.journalErreur(Localizer.GetString(617567151), false);
                        break; //on sort
                    }
                    Variables_globales.ELMchip.Reset();
                }

                // Second extra command for the same TypeMoteur values, sent once after step 11.
                // Its reply is only logged.
                if ((Variables_globales.TypeMoteur == 6) | (Variables_globales.TypeMoteur == 7) | (Variables_globales.TypeMoteur == 9) | (Variables_globales.TypeMoteur == 8))
                {
                    Variables_globales.writeToJournalErreurPart1(Localizer.GetString(617567575));
                    Variables_globales.ELMchip.SendCommand(Localizer.GetString(617564334));
                    Variables_globales.journalErreur(Localizer.GetString(617564334), true);
                    recv = Variables_globales.ReadAdapterResponse().Text;
                    Variables_globales.journalErreur(Localizer.GetString(617567673) + recv, true);
                }

                // Saves the collected results. No ClosePort call is made in this method, unlike
                // RunConnectSequence.
                Variables_globales.Sauvegarde_ECU_TYPE_protocoleVALABLE_defaut();
                // The final status update has its own empty catch, so an exception from it is
                // dropped rather than reaching the outer handler that shuts the application down
                // after saving.
                try
                {
                    this.Dispatcher.Invoke(connectPageEtape1Delegate, StatusLabel, Localizer.GetString(617567921));
                }
                catch
                {
                }
            }
            catch
            {
                // This handler writes a journal entry before showing the error box; otherwise it
                // ends like RunConnectSequence's handler, clearing FermerProg and requesting
                // shutdown without saving.
                Variables_globales.writeToJournalErreurPart1(Localizer.GetString(617567897));
                MessageBox.Show(Localizer.GetString(617567228), Localizer.GetString(617567414), MessageBoxButton.OK, MessageBoxImage.Error);
                Variables_globales.FermerProg = false;
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
