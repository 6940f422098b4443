using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
	public sealed partial class ConnectEtape1
	{
		/// <summary>
		/// Sends the setup commands in a fixed order. Each step retries until it succeeds or until
		/// nbreTentative attempts are used, and then moves on either way. Any exception not caught inside a
		/// step shows a message box and shuts the application down.
		/// </summary>
		private void RunConnectSequence2()
		{
			Variables_globales.writeInTrace("麝艟悞杳臟麯湿笓杘艞麞");
			ControlMessageAction setText = new ControlMessageAction(SetControlText);

			// Envoi message ATZ 
			try
			{
				int nbr_essai = 0;
				bool found = false;
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					// Dispatcher.Invoke runs SetControlText on the UI thread and waits for it to
					// finish before the command exchange continues.
					Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATZ " });   // envoi OBD

					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATZ
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					// The ATZ, ATE0 and ATH1 steps succeed only when the reply decodes as bitmap
					// block 0, 1 or 2. Any other reply counts as a failed attempt.
					StoreKeyBlock(data, 0);
					if (Variables_globales.connectionValide == true)
					{
						Variables_globales.Log("啜 ATZ Echange OK = " + data, true);
						Variables_globales.divObjPub.ProtocoleCarr1 = data;
						break;
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr1 = "啕 KO 覂觀";
					nbr_essai = nbr_essai + 1;
					// The count is checked after it is incremented, so every step makes at least
					// one attempt even when nbreTentative is zero or negative.
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					// Called only between failed attempts. It is not called after a success or
					// after the last failed attempt.
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				// The attempt counter is shared by all steps, so it must be reset before each new
				// loop.
				nbr_essai = 0;

				// Envoi message ATE0
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATE0 " });   // envoi OBD

					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATE0
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					StoreKeyBlock(data, 1);
					if (Variables_globales.connectionValide == true)
					{
						Variables_globales.Log("啜 ATZ Echange OK = " + data, true);
						Variables_globales.divObjPub.ProtocoleCarr2 = data;
						break;
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr2 = "啕 KO 觀觏";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				nbr_essai = 0;

				// Envoi message ATH1
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATH1 " });   // envoi OBD

					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATH1
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					StoreKeyBlock(data, 2);
					if (Variables_globales.connectionValide == true)
					{
						Variables_globales.Log("啜 ATZ Echange OK = " + data, true);
						Variables_globales.divObjPub.ProtocoleCarr3 = data;
						break;
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr3 = "啕 KO 覂觀";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				// This runs after the three bitmap steps whatever their outcome, so the last flag
				// of PID_available is false from here on.
				Variables_globales.PID_available[Variables_globales.PID_available.Length - 1] = false; // echange par defaut
				nbr_essai = 0;

				// Envoi message ATH3
				Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATH3 " });   // envoi OBD
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATH3
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					// StoreKeyBlock is not called for this step. The success test below reads connectionValide
					// as InitProtocole(data) leaves it.
					Variables_globales.InitProtocole(data);
					if (Variables_globales.connectionValide == true)
					{
						try
						{
							Variables_globales.Log("啜 ATZ Echange OK = " + data + " - Protocole OBD = " + Variables_globales.ecumasteraddr, true);
							Variables_globales.divObjPub.ProtocoleCarr4 = data;
							break;
						}
						catch
						{
							break;
						}
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr4 = "啕 KO 覂觀";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				nbr_essai = 0;

				// Envoi message ATSP0
				Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATSP0 " });   // envoi OBD
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATSP0
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					// A null reply throws here, which ends in the outer catch and shuts the
					// application down. Success means the reply contains "SEARCHING".
					Variables_globales.protocole5Valide = data.Contains("SEARCHING");
					if (Variables_globales.protocole5Valide == true)
					{
						// found is set before the try. If the logging or the store below throws,
						// the catch still breaks, so the step counts as done.
						found = true;
						try
						{
							Variables_globales.Log("啜 ATZ Echange OK = " + data + " - Protocole OBD = " + Variables_globales.ecumasteraddr, true);
							Variables_globales.Log("脪 Protocole OBD = Detection en cours", false);
							Variables_globales.divObjPub.ProtocoleCarr5 = data;
							break;
						}
						catch
						{
							break;
						}
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr5 = "啕 KO 覂觀";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				// Only this step's found is tested. It is reset below so that each later step
				// starts from false.
				if (found == false)
				{
					Variables_globales.Log("脧 Protocole OBD barrette d'entrgistrement", false);
				}
				nbr_essai = 0;
				found = false;

				// Envoi message ATDPN
				Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATDPN " });   // envoi OBD
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATDPN
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					// Success means the reply contains "UNABLE TO CONNECT". Unlike the other steps
					// from ATSP0 on, no global flag keeps the result; it is only logged and
					// stored.
					if (data.Contains("UNABLE TO CONNECT") == true)
					{
						found = true;
						try
						{
							Variables_globales.Log("啜 ATZ Echange OK = " + data, true);
							Variables_globales.Log("脪 Protocole OBD = Connection impossibla", false);
							Variables_globales.divObjPub.ProtocoleCarr6 = data;
							break;
						}
						catch
						{
							break;
						}
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr6 = "啕 KO 觀脝";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				if (found == false)
				{
					Variables_globales.Log("脧 Protocole OBD barrette d'entrgistrement", false);
				}
				nbr_essai = 0;
				found = false;

				// Envoi message ATSH3 B0 10 F1
				Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATSH3 B0 10 F1 " });   // envoi OBD
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATSH3 B0 10 F1
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					Variables_globales.protocole7Valide = data.Contains("OK");
					if (Variables_globales.protocole7Valide == true)
					{
						found = true;
						try
						{
							Variables_globales.Log("啜 ATZ Echange OK = " + data + " - Protocole OBD = " + Variables_globales.ecumasteraddr, true);
							Variables_globales.Log("脪 Protocole OBD = Detection en cours", false);
							Variables_globales.divObjPub.ProtocoleCarr7 = data;
							break;
						}
						catch
						{
							break;
						}
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr7 = "啕 KO 觀觀";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				if (found == false)
				{
					Variables_globales.Log("脧 Protocole OBD barrette d'entrgistrement", false);
				}
				nbr_essai = 0;
				found = false;

				// Envoi message ATSH3C B0 10 F1
				Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATSH3C B0 10 F1 " });   // envoi OBD
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATSH3C B0 10 F1
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					Variables_globales.protocole8Valide = data.Contains("STOPPED");
					if (Variables_globales.protocole8Valide == true)
					{
						found = true;
						try
						{
							Variables_globales.Log("啜 ATZ Echange OK = " + data + " - Protocole OBD = " + Variables_globales.ecumasteraddr, true);
							Variables_globales.Log("脪 Protocole OBD = Detection en cours", false);
							Variables_globales.divObjPub.ProtocoleCarr8 = data;
							break;
						}
						catch
						{
							break;
						}
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr8 = "啕 KO CAN_MSZ";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				if (found == false)
				{
					Variables_globales.Log("脧 Protocole OBD barrette d'entrgistrement", false);
				}
				nbr_essai = 0;
				found = false;

				// Envoi message ATMA
				Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATMA " });   // envoi OBD
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATMA
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					// The ATMA step runs twice. The first result is kept in protocole9Valide and the second in
					// protocole11Valide, so the two results are not merged.
					Variables_globales.protocole9Valide = data.Contains("ACT");
					if (Variables_globales.protocole9Valide == true)
					{
						found = true;
						try
						{
							Variables_globales.Log("啜 ATZ Echange OK = " + data + " - Protocole OBD = " + Variables_globales.ecumasteraddr, true);
							Variables_globales.Log("脪 Protocole OBD = Detection en cours", false);
							Variables_globales.divObjPub.ProtocoleCarr9 = data;
							break;
						}
						catch
						{
							break;
						}
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr9 = "啕 KO 觀观";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				if (found == false)
				{
					Variables_globales.Log("\n", false);
				}
				nbr_essai = 0;
				found = false;

				// Envoi message ATSH3 A0 2F 11
				Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATSH3 A0 2F 11 " });   // envoi OBD
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATSH3 A0 2F 11
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					Variables_globales.protocole10Valide = data.Contains("STOPPED");
					if (Variables_globales.protocole10Valide == true)
					{
						found = true;
						try
						{
							Variables_globales.Log("啜 ATZ Echange OK = " + data + " - Protocole OBD = " + Variables_globales.ecumasteraddr, true);
							Variables_globales.Log("脪 Protocole OBD = Detection en cours", false);
							Variables_globales.divObjPub.ProtocoleCarr10 = data;
							break;
						}
						catch
						{
							break;
						}
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr10 = "啕 KO";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				if (found == false)
				{
					Variables_globales.Log("脧 Protocole OBD barrette d'entrgistrement", false);
				}
				nbr_essai = 0;
				found = false;

				// Envoi message ATMA
				Dispatcher.Invoke(setText, new object[] { StatusLabel, " ATMA " });   // envoi OBD
				while (true)
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");
					Variables_globales.Log("麝艟悞杳臟麯湿笓杘艞麞", true);
					string data;
					// lecture des donn忙es du vehicule apr峄s envoi ATMA
					CanAdapter.LireReponse(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out data, Variables_globales.ShortTimeout);
					Variables_globales.protocole11Valide = data.Contains("ACT");
					if (Variables_globales.protocole11Valide == true)
					{
						found = true;
						try
						{
							Variables_globales.Log("啜 ATZ Echange OK = " + data + " - Protocole OBD = " + Variables_globales.ecumasteraddr, true);
							Variables_globales.Log("脪 Protocole OBD = Detection en cours", false);
							Variables_globales.divObjPub.ProtocoleCarr11 = data;
							break;
						}
						catch
						{
							break;
						}
					}
					// erreur de lecture
					Variables_globales.Log("啕 EXP 藶峹 = " + data, true);
					Variables_globales.divObjPub.ProtocoleCarr11 = "啕 KO 觀虜";
					nbr_essai = nbr_essai + 1;
					if (nbr_essai >= Variables_globales.nbreTentative)
					{
						break;
					}
					CanAdapter.Reinitialiser(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
				}
				if (found == false)
				{
					Variables_globales.Log("\n", false);
				}

				// Runs even when every step has failed, because failures only end the retry loops.
				Variables_globales.ClosePort();
				Variables_globales.Sauvegarde_ECU_TYPE_protocoleVALABLE_defaut();
			}
			catch
			{
				MessageBox.Show("EXP Utilisation Sous Programme mm", "Interface FENROREX", MessageBoxButton.OK, MessageBoxImage.Error);
				Variables_globales.DemanderAvantDeQuitter = false;
				Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Decodes one reply carrying four bitmap bytes into 32 flags of PID_available and reports the
		/// outcome in connectionValide. Every early return sets connectionValide to false, and connectionValide becomes true only after
		/// all 32 flags are written. A typical reply is "41 00 BE 1F A8 13": a five-character
		/// header plus a separator, then four two-digit bytes.
		/// </summary>
		private void StoreKeyBlock(string response, int blockIndex)
		{
			string buffer = response;

			// An empty reply fails at once. A null reply is not caught by this test and throws at
			// the Length check below, so it reaches the caller's catch.
			if (response == string.Empty)
			{
				Variables_globales.connectionValide = false;
				return;
			}

			int byte_qty = 4; // 32 capteurs sur 4 octets
			// 5 + 3 * 4 - 1 = 16 characters is the minimum accepted. The sample reply "41 00 BE 1F
			// A8 13" is 17 characters.
			int response_length = 5 + 3 * byte_qty - 1;

			if (response.Length < response_length)
			{
				Variables_globales.connectionValide = false;
				return;
			}

			string response_ok = response.Substring(0, 5); // header
			// Blocks 0, 1 and 2 are checked against BornesBlocsPID[0], BornesBlocsPID[2] and BornesBlocsPID[4]. Only the even
			// entries of BornesBlocsPID are used here.
			string Resp_ok = "41 " + Variables_globales.BornesBlocsPID[blockIndex * 2];
			if (response_ok != Resp_ok)
			{
				Variables_globales.connectionValide = false;
				return;
			}

			//6th char from x bit is begining of frame
			buffer = response.Substring(6, response.Length - 6);

			//make array from characters
			int[] temp = new int[byte_qty];
			// Bytes are read at offsets 0, 3, 6 and 9 of the buffer, two characters each, skipping
			// the separating spaces.
			for (int i = 0; i < byte_qty; i++)
			{
				temp[i] = Variables_globales.Convert_Hexa_Decimal(buffer.Substring(i * 3, 2));
			}

			//переобразуем полученные байты в значения капитеров
			for (int i = 0; i < 4; i++)
			{
				// The mask starts at 0x80 and halves each pass, so n = 0 reads the top bit and the
				// shift by 7 - n brings every bit down to 0 or 1.
				int x = 128;
				int y = 0;
				for (int n = 0; n < 8; n++)
				{
					y = temp[i] & x;
					y = y >> (7 - n);
					// The bits go most significant first, offset by one. Block 0 fills PID_available[1..32],
					// block 1 fills PID_available[33..64] and block 2 fills PID_available[65..96]; PID_available[0] is never
					// written here. For example, 0xBE in byte 0 of block 0 gives PID_available[1..8] = T F T
					// T T T T F.
					Variables_globales.PID_available[blockIndex * 32 + i * 8 + n + 1] = Convert.ToBoolean(y);
					x = x / 2;
				}
			}
			Variables_globales.connectionValide = true;
		}

		/************************************************************
        * 
        *              Initialisation OBD-2 Standard
        * 
        * Input   : /
        * 
        * Output  : True = Connexion OK
        *           False = Connexion no OK
        * 
        ***********************************************************/
		public bool RunBootCommands()
		{
			// Every adapter command follows the same pattern: log it, send it, set MessageCount to 1, read
			// the reply, and log the error text and count when ReceiveStatus is non-zero.
			try
			{
				//Select Protocol 
				Variables_globales.Log("easyls / iso / all / obd2", true);
				Variables_globales.Adapter.Send("easyls / iso / all / obd2");
				// MessageCount is passed by ref, so it is set back to 1 before each read in case the
				// previous call changed it.
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), false);
				}

				// This reads Responses[0] even when ReceiveStatus reported an error. If Responses is null or empty, it
				// throws and the method returns false.
				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, true);

				// Select CAN
				Variables_globales.Log("can_negotiation", true);
				Variables_globales.Adapter.Send("can_negotiation");
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), false);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, false);

				// protocole de connection
				Variables_globales.Log("protocol = " + Variables_globales.EcuRetenu, true);
				Variables_globales.Adapter.Send("protocol = " + Variables_globales.EcuRetenu);
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), false);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, false);

				Variables_globales.Log("iso_segment_a_tx_id", true);
				Variables_globales.Adapter.Send("iso_segment_a_tx_id");
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), false);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, true);

				Variables_globales.Log("iso_segment_b_tx_id = " + Variables_globales.EcuRetenu + " 10 F1", true);
				Variables_globales.Adapter.Send("iso_segment_b_tx_id = " + Variables_globales.EcuRetenu + " 10 F1");
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), false);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, true);

				Variables_globales.Log("iso_segment_b_rx_id = " + Variables_globales.EcuRetenu + " 10 F1", true);
				Variables_globales.Adapter.Send("iso_segment_b_rx_id = " + Variables_globales.EcuRetenu + " 10 F1");
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), false);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), false);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, true);

				// effacer buffer
				Variables_globales.Adapter.Flush();

				// Connection au v認hicule
				int nbr_essai = 0;
				// Makes at most 5 attempts and always at least one. The loop ends as soon as
				// StoreKeyBlock decodes block 0.
				do
				{
					// clear vehicle receive buffer
					Variables_globales.Adapter.Send("麝艟悞杳臟麯湿笓杘艞麞");

					// Data
					Variables_globales.Log("Message Envoy=", true);
					ResponseLine com = Variables_globales.ReadAdapterResponse();
					StoreKeyBlock(com.Text, 0);
					nbr_essai = nbr_essai + 1;
				} while ((Variables_globales.connectionValide == false) && (nbr_essai < 5));

				if (Variables_globales.connectionValide == true)
				{
					Variables_globales.Log("Echange Requete Vitesse Moteur OK", false);
				}
				else
				{
					Variables_globales.Log("Echange Requete Vitesse Moteur NO OK", false);
				}
				return Variables_globales.connectionValide;
			}
			catch
			{
				Variables_globales.Log("EXP Utilisation Sous Programme alh", false);
				return false; // Invalide connection
			}
		}

		/************************************************************
        * 
        *              Initialisation OBD-2
        * 
        * Input   : /
        * 
        * Output  : True = Connexion OK
        *           False = Connexion no OK
        * 
        ***********************************************************/
		public bool ReceiveSecurityKeyA()
		{
			// Sends the request on the bus configured below. It accepts the first received frame
			// only if the last two hex digits of its id equal EcuRetenu, then decodes block 0 from its
			// data bytes.
			try
			{
				//Conversion Adresse source
				int source_int = Variables_globales.Convert_Hexa_Decimal(Variables_globales.EcuRetenu);
				Variables_globales.EnteteRequetes = "68 6A F1 " + source_int.ToString("X2") + " 10 F1";

				//Conversion Entete
				uint header = ((uint)0x18DAF1 << 8) + (uint)Variables_globales.Convert_Hexa_Decimal(Variables_globales.EcuRetenu) << 3;

				/* flags = ISO-15765 frame settings */
				uint flags = (uint)(0x00000000);

				//Init Segment Vehicule
				if (Variables_globales.DetectedProtocol == 0x07)
				{
					// header is ((0x18DAF1 << 8) + Convert_Hexa_Decimal(EcuRetenu)) << 3, because + binds tighter than
					// <<, so the shift applies to the sum. If Convert_Hexa_Decimal returns 0x10: 0x18DAF110 << 3 =
					// 0xC6D78880. When DetectedProtocol is neither 0x07 nor 0x09, no init call is made.
					Variables_globales.configurer_can(500, header, flags);
				}
				else if (Variables_globales.DetectedProtocol == 0x09)
				{
					Variables_globales.configurer_can(250, header, flags);
				}

				int nbr_essai = 0;
				do
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");

					Variables_globales.Log("Envoi : " + Variables_globales.EnteteRequetes + "01 00 21 5F ", true);

					CanAdapter.CanFrame[] frames;
					uint num_msg = CanAdapter.LireTrames(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out frames, 1000u);
					Variables_globales.Log("num_msg = " + num_msg.ToString(), false);

					if (num_msg > 0)
					{
						string temp_data_id = frames[0].Identifiant.ToString("X8");

						temp_data_id = temp_data_id + '\n' + frames[0].Longueur.ToString("X2") + ' ';
						for (int j = 0; j < frames[0].Longueur; j++)
						{
							temp_data_id = temp_data_id + " 0x" + frames[0].Donnees[j].ToString("X2");
						}
						Variables_globales.Log(temp_data_id, false);

						// This is an exact string comparison against upper-case "X8" output, so
						// EcuRetenu must be written in upper-case hex to match.
						if ((frames[0].Identifiant.ToString("X8").Substring(6, 2)) != Variables_globales.EcuRetenu)
						{
							Variables_globales.Log("Connexion Vehicule non OK", false);
							Variables_globales.connectionValide = false;
						}
						else
						{
							string en = string.Empty;
							for (int i = 0; i < 6; i++)
							{
								// Data bytes Donnees[1..6] are joined, skipping Donnees[0]. For example, 06
								// 41 00 BE 1F A8 13 becomes "41 00 BE 1F A8 13", which is the
								// layout StoreKeyBlock expects. If Donnees holds fewer than 7 bytes,
								// this throws and the method returns false.
								en = en + frames[0].Donnees[i + 1].ToString("X2") + " ";
							}
							en = en.TrimEnd();
							Variables_globales.Log("Echange Requete Vitesse Moteur = " + en, false);
							StoreKeyBlock(en, 0);
						}
					}
					else
					{
						Variables_globales.connectionValide = false;
					}
					nbr_essai = nbr_essai + 1;
				} while ((Variables_globales.connectionValide == false) && (nbr_essai < 5));

				if (Variables_globales.connectionValide == true)
				{
					Variables_globales.Log("Echange Requete Vitesse Moteur OK", true);
				}
				else
				{
					Variables_globales.Log("Echange Requete Vitesse Moteur NO OK", true);
				}

				return Variables_globales.connectionValide;
			}
			catch
			{
				Variables_globales.Log("EXP Utilisation Sous Programme ali", true);
				return false;
			}
		}

		/************************************************************
         * 
         *              Initialisation OBD-2
         * 
         * Input   : /
         * 
         * Output  : True = Connexion OK
         *           False = Connexion no OK
         * 
         ***********************************************************/
		public bool ReceiveSecurityKeyB()
		{
			// Same exchange as ReceiveSecurityKeyA, with a different header and a different id
			// check. EcuRetenu must be at least three characters long, or the Substring calls throw.
			try
			{
				//Conversion Adresse source
				int source_int = Variables_globales.Convert_Hexa_Decimal(Variables_globales.EcuRetenu.Substring(1, 2)) - 8;
				Variables_globales.EnteteRequetes = "C1 33 F1 " + source_int.ToString("X2");

				//Conversion Entete
				uint header = (uint)((Variables_globales.Convert_Hexa_Decimal(" " + Variables_globales.EcuRetenu.Substring(0, 1)) << 8) +
						   Variables_globales.Convert_Hexa_Decimal(Variables_globales.EcuRetenu.Substring(1, 2)) << 21);

				/* flags = ISO-15765 frame settings */
				uint flags = (uint)(0x00000000);

				// Initialisation
				if (Variables_globales.DetectedProtocol == 0x06)
				{
					// header is ((Convert_Hexa_Decimal(first char) << 8) + Convert_Hexa_Decimal(next two chars)) << 21, computed in
					// int and then cast. For example, 0x7 and 0xE8 give 0x7E8 << 21 = 0xFD000000.
					// Bits shifted past bit 31 are dropped, and the cast keeps the bit pattern.
					// Only DetectedProtocol values 0x06 and 0x08 trigger an init call.
					Variables_globales.configurer_can(500, header, flags);
				}
				else if (Variables_globales.DetectedProtocol == 0x08)
				{
					Variables_globales.configurer_can(250, header, flags);
				}

				int nbr_essai = 0;
				do
				{
					// clear vehicle receive buffer
					CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, "麝艟悞杳臟麯湿笓杘艞麞");

					Variables_globales.Log("Envoi : " + Variables_globales.EnteteRequetes + "01 00 21 5F ", true);

					CanAdapter.CanFrame[] frames;
					uint num_msg = CanAdapter.LireTrames(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out frames, 1000u);
					Variables_globales.Log("num_msg = " + num_msg.ToString(), false);

					if (num_msg > 0)
					{
						string temp_data_id = frames[0].Identifiant.ToString("X8");

						temp_data_id = temp_data_id + '\n' + frames[0].Longueur.ToString("X2") + ' ';
						for (int j = 0; j < frames[0].Longueur; j++)
						{
							temp_data_id = temp_data_id + " 0x" + frames[0].Donnees[j].ToString("X2");
						}
						Variables_globales.Log(temp_data_id, false);

						// The whole 3-digit id must equal EcuRetenu ("7E8") exactly, unlike
						// ReceiveSecurityKeyA, which compares only the last two digits.
						if ((frames[0].Identifiant.ToString("X3")) != Variables_globales.EcuRetenu)
						{
							Variables_globales.Log("Connexion Vehicule non OK", false);
							Variables_globales.connectionValide = false;
						}
						else
						{
							string en = string.Empty;
							for (int i = 0; i < 6; i++)
							{
								en = en + frames[0].Donnees[i + 1].ToString("X2") + " ";
							}
							en = en.TrimEnd();
							Variables_globales.Log("Echange Requete Vitesse Moteur = " + en, false);
							StoreKeyBlock(en, 0);
						}
					}
					else
					{
						Variables_globales.connectionValide = false;
					}
					nbr_essai = nbr_essai + 1;
				} while ((Variables_globales.connectionValide == false) && (nbr_essai < 5));

				if (Variables_globales.connectionValide == true)
				{
					Variables_globales.Log("Echange Requete Vitesse Moteur OK", true);
				}
				else
				{
					Variables_globales.Log("Echange Requete Vitesse Moteur NO OK", true);
				}
				return Variables_globales.connectionValide;
			}
			catch
			{
				Variables_globales.Log("EXP Utilisation Sous Programme ali", true);
				return false;
			}
		}

		/************************************************************
        * 
        *              Initialisation OBD-2
        * 
        * Input   : /
        * 
        * Output  : True = Connexion OK
        *           False = Connexion no OK
        * 
        ***********************************************************/
		public bool RunFallbackInit()
		{
			// Same command pattern as RunBootCommands, with two extra requests built from EnteteRequetes. EnteteRequetes
			// is computed before the protocol command, so both requests below include it.
			try
			{
				//Select Protocol 
				Variables_globales.Log("easyls / iso / all / obd2", true);
				Variables_globales.Adapter.Send("easyls / iso / all / obd2");
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), true);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, true);

				// Select CAN
				Variables_globales.Log("can_negotiation", true);
				Variables_globales.Adapter.Send("can_negotiation");
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), true);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, true);

				//Conversion Adresse source
				int source_int = Variables_globales.Convert_Hexa_Decimal(Variables_globales.EcuRetenu.Substring(1, 2)) - 8;
				Variables_globales.EnteteRequetes = "C1 33 F1 " + source_int.ToString("X2");

				// protocole de connection
				Variables_globales.Log("protocol = " + Variables_globales.EcuRetenu, true);
				Variables_globales.Adapter.Send("protocol = " + Variables_globales.EcuRetenu);
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), true);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, true);

				// Envoi requete
				Variables_globales.Log("02 30 00 B0 " + Variables_globales.EnteteRequetes, true);
				Variables_globales.Adapter.Send("02 30 00 B0 " + Variables_globales.EnteteRequetes);
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), true);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, true);

				Variables_globales.Log(Localizer.ge(617568544) + Variables_globales.EnteteRequetes, true);
				Variables_globales.Adapter.Send(Localizer.ge(617568544) + Variables_globales.EnteteRequetes);
				Variables_globales.MessageCount = 1;
				Variables_globales.ReceiveStatus = Variables_globales.Adapter.Receive(out Variables_globales.Responses, ref Variables_globales.MessageCount, Variables_globales.ShortTimeout, false);
				if (Variables_globales.ReceiveStatus != 0)
				{
					Variables_globales.Log("msg = " + Variables_globales.Adapter.GetStatusText(Variables_globales.ReceiveStatus), true);
					Variables_globales.Log("card_qty = " + Variables_globales.MessageCount.ToString(), true);
				}

				Variables_globales.Log("Conducteur = " + Variables_globales.Responses[0].Text, true);

				// effacer buffer
				Variables_globales.Adapter.Flush();

				// Connection au v認hicule
				int nbr_essai = 0;
				// Makes at most 5 attempts and always at least one. The result is connectionValide as left by
				// the last StoreKeyBlock call.
				do
				{
					// clear vehicle receive buffer
					Variables_globales.Adapter.Send("麝艟悞杳臟麯湿笓杘艞麞");

					// Data
					Variables_globales.Log("Message Envoy=", true);
					ResponseLine com = Variables_globales.ReadAdapterResponse();
					StoreKeyBlock(com.Text, 0);
					nbr_essai = nbr_essai + 1;
				} while ((Variables_globales.connectionValide == false) && (nbr_essai < 5));

				if (Variables_globales.connectionValide == true)
				{
					Variables_globales.Log("Echange Requete Vitesse Moteur OK", true);
				}
				else
				{
					Variables_globales.Log("Echange Requete Vitesse Moteur NO OK", true);
				}
				return Variables_globales.connectionValide;
			}
			catch
			{
				Variables_globales.Log("EXP Utilisation Sous Programme ali", true);
				return false;
			}
		}
	}
}
