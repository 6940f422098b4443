using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObdDiagScanWpf
{
	public sealed partial class MenuPrincipal : Page
	{
		private SolidColorBrush lightGrayBrush = new SolidColorBrush(Colors.LightGray);

		public MenuPrincipal()
		{
			InitializeComponent();
		}

		#region preparation de l'affichage

		#region Preparation des boutons
		/// <summary>
		/// Wired to the page's Loaded event in the XAML, so this runs every time the menu is shown,
		/// not on a click. It adds the report entry only when rematchFis is null, clears the back
		/// stack and, outside demo mode, greys out views the vehicle does not support.
		/// </summary>
		private void Btn_report_Click(object sender, RoutedEventArgs e)
		{
			if (Variables_globales.rematchFis == null)
			{
				Variables_globales.TakeVehicleImage();
				ReportItem rapport_de_diagnostic = new ReportItem();
				// Titre du rapport
				rapport_de_diagnostic.Titre = "Rapport de diagnostique";
				rapport_de_diagnostic.ListeDesObjets = new List<object>();
				// Ajoute mode
				rapport_de_diagnostic.ListeDesObjets.Add("Mode : " + Variables_globales.InfosVehicule.ModeServices);
				// Ajoute VIN
				rapport_de_diagnostic.ListeDesObjets.Add("VIN : " + Variables_globales.InfosVehicule.Vin);
				// Ajoute Marque
				rapport_de_diagnostic.ListeDesObjets.Add("Marque : " + Variables_globales.InfosVehicule.Marque);
				// Ajoute type de véhicule
				rapport_de_diagnostic.ListeDesObjets.Add("Type de véhicule : " + Variables_globales.InfosVehicule.TypeVehicule);
				// Ajoute modèle
				if (!string.IsNullOrEmpty(Variables_globales.InfosVehicule.Modele))
				{
					rapport_de_diagnostic.ListeDesObjets.Add("Modèle : " + Variables_globales.InfosVehicule.Modele);
				}
				// Ajoute kilométrage
				if (!string.IsNullOrEmpty(Variables_globales.InfosVehicule.Kilometrage))
				{
					rapport_de_diagnostic.ListeDesObjets.Add("Kilométrage : " + Variables_globales.InfosVehicule.Kilometrage);
				}
				// Ajoute le rapport au gestionnaire de rapport
				Variables_globales.rematchFis.ListeReportItem.Add(rapport_de_diagnostic);
			}
			// Removing every back entry makes this menu the navigation root. After it runs,
			// CanGoBack is false, so Back from a sub-page can never go further than the menu.
			while (NavigationService.CanGoBack)
			{
				NavigationService.RemoveBackEntry();
			}
			// In demo mode no button is greyed, because every handler sends demo users to
			// Page_Accueil before checking any support flag.
			if (!Variables_globales.DemoMode)
			{
				if (!Variables_globales.Read_onglet_DTC_enable)
				{
					// Snow only changes the colour. The button stays enabled, and Btn_Freeze_Click
					// checks the same Read_onglet_DTC_enable flag and asks the user to confirm.
					FreezeButton.Background = Brushes.Snow;
				}
				if (!Variables_globales.Read_onglet_DTC_unconfirmed_enable)
				{
					UnconfirmedDtcButton.Background = Brushes.Snow;
				}
				if (!Variables_globales.Read_onglet_DTC_permanent_enable)
				{
					PermanentDtcButton.Background = Brushes.Snow;
				}
				// Only this button is actually disabled. That matches Btn_Dongle_Click, which
				// refuses a firmware update for GODIAG_J2534.
				if (Variables_globales.PcInterfaceVariante == Variables_globales.Interface.GODIAG_J2534)
				{
					InterfaceRestartButton.Background = Brushes.Snow;
					InterfaceRestartButton.IsEnabled = false;
				}
			}
		}
		/// <summary>
		/// Demo mode is checked first, so a demo user reaches Page_Accueil even with no adapter
		/// connected.
		/// </summary>
		private void Btn_Cap_Click(object sender, RoutedEventArgs e)
		{
			// MODE DEMO
			if (Variables_globales.DemoMode)
			{
				Page_Accueil accueilTemp = new Page_Accueil();
				NavigationService.Navigate(accueilTemp);
				return;
			}
			// DETECTION DU PASSAGE EN MODE
			if (!Variables_globales.is_adapter_connected)
			{
				// With no adapter, the user stays on the menu and the Registration window opens
				// modeless beside it.
				MessageBox.Show("Aucune interface ELM, VCI ou CAN ajouté, veuillez vérifier vos drivers.", "Information:", MessageBoxButton.OK, MessageBoxImage.Information);
				Registration registration = new Registration();
				registration.Show();
				registration.Activate();
				return;
			}
			Page_Monitor monitor = new Page_Monitor();
			NavigationService.Navigate(monitor);

		}
		/// <summary>
		/// Unlike the freeze, unconfirmed and permanent views, this view has no support flag to
		/// confirm.
		/// </summary>
		private void Btn_DTC_Click(object sender, RoutedEventArgs e)
		{
			// MODE DEMO
			if (Variables_globales.DemoMode)
			{
				Page_Accueil accueilTemp = new Page_Accueil();
				NavigationService.Navigate(accueilTemp);
				return;
			}
			// DETECTION DU PASSAGE EN MODE
			if (!Variables_globales.is_adapter_connected)
			{
				MessageBox.Show("Aucune interface ELM, VCI ou CAN ajouté, veuillez vérifier vos drivers.", "Information:", MessageBoxButton.OK, MessageBoxImage.Information);
				Registration registration = new Registration();
				registration.Show();
				registration.Activate();
				return;
			}
			Page_DTC dtc = new Page_DTC();
			NavigationService.Navigate(dtc);
		}
		/// <summary>
		/// The interface variant is checked before demo mode. USBCAN_2A and GODIAG_J2534 therefore
		/// get their message even in demo mode.
		/// </summary>
		private void Btn_Dongle_Click(object sender, RoutedEventArgs e)
		{
			// SI PASSAGE SUR USB--->bootmode
			if (Variables_globales.PcInterfaceVariante == Variables_globales.Interface.USBCAN_2A)
			{
				MessageBox.Show("Votre clé USB ne peux pas rentrer en mode bootloader! Veuillez débrancher cette dernière et la rebrancher!", "Information:", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			// SI PASSAGE SUR GODIAG.J2534 --->indisponible
			else if (Variables_globales.PcInterfaceVariante == Variables_globales.Interface.GODIAG_J2534)
			{
				MessageBox.Show("Votre GT100 n'est pas conçu pour utiliser la mise à jour du firmware depuis l'application! Veuillez effectuer cette opération seuelement depuis l'utilitaire de mise à jour!", "Information:", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			// SI ELM BLUETOOTH /USB ---->bootmode
			else
			{
				// MODE DEMO
				if (Variables_globales.DemoMode)
				{
					Page_Accueil Mdemonstration = new Page_Accueil();
					NavigationService.Navigate(Mdemonstration);
					return;
				}
				// DETECTION DU PASSAGE EN MODE
				if (!Variables_globales.is_adapter_connected)
				{
					MessageBox.Show("Aucune interface ELM, VCI ou CAN ajouté, veuillez vérifier vos drivers.", "Information:", MessageBoxButton.OK, MessageBoxImage.Information);
					Registration registration = new Registration();
					registration.Show();
					registration.Activate();
					return;
				}
				// PROCEDURE DE MISE A JOUR
				if (MessageBox.Show("ATTENTION!" + System.Environment.NewLine + "Si vous possédez un fichier de  configuration datalogger sauvegardé, " + System.Environment.NewLine + "rendez vous dans la catégorie settings pour transferer celui-ci!" + System.Environment.NewLine + System.Environment.NewLine + "Attention, une fois la procédure de mise à jour démarée vous ne pourrez plus annuler!", "Procedure de mise à jour", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
				{
					try
					{
						Variables_globales.refreshText("Procedure de mise à jour en cours", false);
						// The serial ports are released before the updater starts, so it can open
						// comPort itself. If Process.Start throws, the catch shows the error and
						// the application stays open with the ports disposed.
						Variables_globales.is_adapter.DisposeAllCommPorts();
						System.Diagnostics.ProcessStartInfo startupInfo = new System.Diagnostics.ProcessStartInfo();
						startupInfo.FileName = @"Sources\OBDiag.exe";
						startupInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
						// Port and Baudrate5 are separated by one space. With comPort "COM3" and
						// Baudrate5 38400, the arguments are "COM3 38400".
						startupInfo.Arguments = Variables_globales.comPort + " " + Variables_globales.Baudrate5;
						Process.Start(startupInfo);
						Variables_globales.quit_bus_scan = false;
						// Shutdown is reached only after Process.Start returns without throwing.
						Application.Current.Shutdown();

					}
					catch
					{
						MessageBox.Show("Impossible de trouver le fichier de mise à jour!", "Erreur:", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}
		}
		private void Btn_Param_Click(object sender, RoutedEventArgs e)
		{
			// MODE DEMO
			if (Variables_globales.DemoMode)
			{
				Page_Accueil MODEdemonstration = new Page_Accueil();
				NavigationService.Navigate(MODEdemonstration);
				return;
			}
			// DETECTION DU PASSAGE EN MODE
			if (!Variables_globales.is_adapter_connected)
			{
				MessageBox.Show("Aucune interface ELM, VCI ou CAN ajouté, veuillez vérifier vos drivers.", "Information:", MessageBoxButton.OK, MessageBoxImage.Information);
				Registration registration = new Registration();
				registration.Show();
				registration.Activate();
				return;
			}
			System.Diagnostics.ProcessStartInfo startupInfo = new System.Diagnostics.ProcessStartInfo();
			switch (Variables_globales.PcInterfaceVariante)
			{
				case Variables_globales.Interface.USBCAN_2A:
					// This blocks the UI thread for 500 ms before the status text changes.
					Thread.Sleep(500);
					Variables_globales.refreshText("Configuring USBCan-8970", false);
					startupInfo.FileName = Variables_globales.PATH_USBCAN8970 + @"\USBCAN.exe";
					break;
				case Variables_globales.Interface.GODIAG_J2534:
					Thread.Sleep(500);
					Variables_globales.refreshText("Configuring Godiag J2534 PassThru", false);
					try
					{
						// Fermeture de l'interface
						WrapperGodiagJ2534.CloseDevice(Variables_globales.J2534_DLL);
						Variables_globales.refreshText("Godiag J2534 configuration, done!", false);
					}
					catch
					{
						Variables_globales.refreshText("Godiag J2534 configuration failed!", false);
					}

					// This replaces the instance created before the switch, so nothing set on it
					// earlier is kept.
					startupInfo = new System.Diagnostics.ProcessStartInfo();
					startupInfo.FileName = Variables_globales.PATH_CONSOLE_SCAN;
					startupInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
					startupInfo.Arguments = Variables_globales.comPort + " " + Variables_globales.Baudrate5;
					startupInfo.Arguments += " " + Variables_globales.Scan_State_Login;
					break;
				default:
					Thread.Sleep(500);
					Variables_globales.refreshText("Configuring Elm327 adapter", false);
					try
					{
						// Close serial port
						Variables_globales.is_adapter.DisposeAllCommPorts();
					}
					catch { }
					startupInfo.FileName = Variables_globales.PATH_CONSOLE_SCAN;
					startupInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
					startupInfo.Arguments = Variables_globales.comPort + " " + Variables_globales.Baudrate5;
					// The argument layout is port, baud rate, Scan_State_Login, then an optional
					// client tag. An example is "COM3 38400 <login> CLT_STN_BT". Variants with no
					// case of their own get no tag.
					switch (Variables_globales.PcInterfaceVariante)
					{
						case Variables_globales.Interface.ELM_Usb_8bits:
							startupInfo.Arguments += " " + Variables_globales.Scan_State_Login + " " + "CLT_ELM_USB";
							break;
						case Variables_globales.Interface.ELM_Bluetooth_8bits:
							startupInfo.Arguments += " " + Variables_globales.Scan_State_Login + " " + "CLT_ELM_BT";
							break;
						case Variables_globales.Interface.STN_Usb_16_bits:
							startupInfo.Arguments += " " + Variables_globales.Scan_State_Login + " " + "CLT_STN_USB";
							break;
						case Variables_globales.Interface.STN_Bluetooth_16bits:
							startupInfo.Arguments += " " + Variables_globales.Scan_State_Login + " " + "CLT_STN_BT";
							break;
						default:
							startupInfo.Arguments += " " + Variables_globales.Scan_State_Login;
							break;
					}
					break;
			}
			// For every variant except the two STN ones, GODIAG_J2534 and USBCAN_2A, the method
			// ends after this dialog. The startupInfo built above is then never started, and the
			// serial port closed above is opened again.
			if (!(Variables_globales.PcInterfaceVariante == Variables_globales.Interface.STN_Usb_16_bits || Variables_globales.PcInterfaceVariante == Variables_globales.Interface.STN_Bluetooth_16bits || Variables_globales.PcInterfaceVariante == Variables_globales.Interface.GODIAG_J2534 || Variables_globales.PcInterfaceVariante == Variables_globales.Interface.USBCAN_2A))
			{
				string text;
				switch (Variables_globales.PcInterfaceVariante)
				{
					case Variables_globales.Interface.GODIAG_J2534:
					case Variables_globales.Interface.USBCAN_2A:
						text = "mode can brut";
						break;
					default:
						text = "bootmode";
						break;
				}
				DialogCanMonitor dialog_Can_Monitor = new DialogCanMonitor("Configuration", text, true);
				bool dialogResult = (bool)dialog_Can_Monitor.ShowDialog();
				Variables_globales.is_adapter.Open_port();
				return;
			}
			// Si pas de custom mode
			if (Variables_globales.CustomCommandsMode != 6 && Variables_globales.CustomCommandsMode != 7 && Variables_globales.CustomCommandsMode != 8
				&& Variables_globales.CustomCommandsMode != 9 && Variables_globales.CustomCommandsMode != 10)
			{
				DialogCanMonitor dialog_Can_Monitor = new DialogCanMonitor("Monitoring", "Godiag J2534 custom", false);
				bool dialogResult = (bool)dialog_Can_Monitor.ShowDialog();
				// The STN adapters get back the serial port closed above.
				if (Variables_globales.PcInterfaceVariante == Variables_globales.Interface.STN_Usb_16_bits || Variables_globales.PcInterfaceVariante == Variables_globales.Interface.STN_Bluetooth_16bits)
					Variables_globales.is_adapter.Open_port();
				return;
			}
			if (MessageBox.Show("Cliquez OK pour lancer la configuration!", "Procédure de configuration", MessageBoxButton.OK, MessageBoxImage.Question) == MessageBoxResult.OK)
			{
				try
				{
					Variables_globales.refreshText("Configuration en cours", false);
					try
					{
						Variables_globales.is_adapter.DisposeAllCommPorts();
					}
					catch { }

					int PC_Interface = (int)Variables_globales.PcInterfaceVariante;
					startupInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					// This replaces the arguments set in the switch, so Scan_State_Login and the
					// client tag are not passed. The interface goes as its enum's integer value.
					// For example, port COM3, baud 38400, mode 7 and interface value 2 give "COM3
					// 38400 7 2".
					startupInfo.Arguments = Variables_globales.comPort + " " + Variables_globales.Baudrate5 + " " + Variables_globales.CustomCommandsMode.ToString() + " " + PC_Interface.ToString();
					Process.Start(startupInfo);
					// The application closes right after the launch, so only the external tool
					// holds the adapter.
					Variables_globales.quit_bus_scan = false;
					Application.Current.Shutdown();

				}
				catch { /* can't find the application, nothing to do */}
			}
		}
		private void Btn_Freeze_Click(object sender, RoutedEventArgs e)
		{
			// MODE DEMO
			if (Variables_globales.DemoMode)
			{
				Page_Accueil accueilTemp = new Page_Accueil();
				NavigationService.Navigate(accueilTemp);
				return;
			}
			// An unsupported view can still be opened after Yes. This question comes before the
			// adapter check, so a user without an adapter answers it and then gets the driver
			// message.
			if (!Variables_globales.Read_onglet_DTC_enable)
			{
				if (MessageBox.Show("Cette option n'est pas supportée par votre calculateur. Voulez vous quand même faire une demande?", "Information:", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return;
				}
			}
			// DETECTION DU PASSAGE EN MODE
			if (!Variables_globales.is_adapter_connected)
			{
				MessageBox.Show("Aucune interface ELM, VCI ou CAN ajouté, veuillez vérifier vos drivers.", "Information:", MessageBoxButton.OK, MessageBoxImage.Information);
				Registration registration = new Registration();
				registration.Show();
				registration.Activate();
				return;
			}
			Page_Freeze freeze_frame = new Page_Freeze();
			NavigationService.Navigate(freeze_frame);
		}
		private void Btn_DTC_unconfirmedClick(object sender, RoutedEventArgs e)
		{
			// MODE DEMO
			if (Variables_globales.DemoMode)
			{
				Page_Accueil accueilTemp = new Page_Accueil();
				NavigationService.Navigate(accueilTemp);
				return;
			}
			if (!Variables_globales.Read_onglet_DTC_unconfirmed_enable)
			{
				if (MessageBox.Show("Cette option n'est pas supportée par votre calculateur. Voulez vous quand même faire une demande?", "Information:", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return;
				}
			}
			// DETECTION DU PASSAGE EN MODE
			if (!Variables_globales.is_adapter_connected)
			{
				MessageBox.Show("Aucune interface ELM, VCI ou CAN ajouté, veuillez vérifier vos drivers.", "Information:", MessageBoxButton.OK, MessageBoxImage.Information);
				Registration registration = new Registration();
				registration.Show();
				registration.Activate();
				return;
			}
			Page_DTC_unconfirmed dtc_Unconfirmed = new Page_DTC_unconfirmed();
			NavigationService.Navigate(dtc_Unconfirmed);
		}
		/// <summary>
		/// Same order as the freeze and unconfirmed handlers: demo mode, then the support flag
		/// question, then the adapter check.
		/// </summary>
		private void Btn_DTC_PermanentClick(object sender, RoutedEventArgs e)
		{
			if (Variables_globales.DemoMode)
			{
				Page_Accueil accueilTemp = new Page_Accueil();
				NavigationService.Navigate(accueilTemp);
				return;
			}
			if (!Variables_globales.Read_onglet_DTC_permanent_enable)
			{
				if (MessageBox.Show("Cette option n'est pas supportée par votre calculateur. Voulez vous quand même faire une demande?", "Information:", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return;
				}
			}
			// DETECTION DU PASSAGE EN MODE
			if (!Variables_globales.is_adapter_connected)
			{
				MessageBox.Show("Aucune interface ELM, VCI ou CAN ajouté, veuillez vérifier vos drivers.", "Information:", MessageBoxButton.OK, MessageBoxImage.Information);
				Registration registration = new Registration();
				registration.Show();
				registration.Activate();
				return;
			}
			DTC_permanent dtc_Permanent = new DTC_permanent();
			NavigationService.Navigate(dtc_Permanent);
		}
		#endregion

		#endregion
	}
}
