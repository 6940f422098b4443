/*
 * Start page where the user picks one of two adapter types with the J2534 and B16 buttons. At
 * construction it reads the saved adapter from the current user's registry into
 * Variables_globales.InterfaceEnregistree and preselects it when it matches one of the two known
 * values. SelectedAdapter holds the current choice: the button handlers set it and highlight their
 * button. ContinueButton_Click then writes it back to the registry and navigates to the page for
 * that adapter.
 */
namespace ObdDiagScanWpf
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	
	public sealed partial class Page_Accueil : Page
	{
		/// <summary>
		/// Background for the chosen button; every path that sets it on one button gives the other
		/// NormalBrush.
		/// </summary>
		private SolidColorBrush HighlightBrush = new SolidColorBrush(Colors.Yellow);
		
		private SolidColorBrush NormalBrush = new SolidColorBrush(Colors.White);
		
		/// <summary>
		/// Empty until a button is clicked or a saved value matches; those are the points where
		/// this page enables Continue.
		/// </summary>
		private string SelectedAdapter = string.Empty;
		
		public Page_Accueil()
		{
			this.InitializeComponent();
			this.B16Button.Background = this.NormalBrush;
			this.J2534Button.Background = this.NormalBrush;
            Variables_globales.InterfaceEnregistree = this.ReadSavedAdapter();
            // With nothing saved, the buttons stay white and the constructor returns after
            // logging. A saved value matching neither adapter is logged and also leaves both
            // buttons white.
            if (string.IsNullOrEmpty(Variables_globales.InterfaceEnregistree))
            {
                Variables_globales.Log(Localizer.ge(617603276), false);
                return;
            }
            Variables_globales.Log(Localizer.ge(617603082) + Variables_globales.InterfaceEnregistree, false);
            string adapter = Variables_globales.InterfaceEnregistree;
			if (adapter == Localizer.ge(617603172))
			{
				this.SelectedAdapter = Localizer.ge(617603172);
				this.ContinueButton.IsEnabled = true;
				this.B16Button.Background = this.NormalBrush;
				this.J2534Button.Background = this.HighlightBrush;
			}
			else if (adapter == Localizer.ge(617603154))
			{
				this.SelectedAdapter = Localizer.ge(617603154);
				this.ContinueButton.IsEnabled = true;
				this.B16Button.Background = this.HighlightBrush;
				this.J2534Button.Background = this.NormalBrush;
			}
			else
			{
				this.B16Button.Background = this.NormalBrush;
				this.J2534Button.Background = this.NormalBrush;
                Variables_globales.Log(Localizer.ge(617603138), false);
			}
		}
		
		/// <summary>
		/// Stores SelectedAdapter under the subkey and value name that ReadSavedAdapter reads,
		/// ignoring any registry error, then logs and navigates to the matching page. A value
		/// matching neither adapter leaves the page where it is.
		/// </summary>
		private void ContinueButton_Click(object sender, RoutedEventArgs e)
		{
            Microsoft.Win32.RegistryKey key;
            key = Microsoft.Win32.Registry.CurrentUser;
            try
			{
				Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(Localizer.ge(617571472), true);
				if (key2 == null)
				{
					key2 = key.CreateSubKey(Localizer.ge(617571472));
				}
				key2.SetValue(Localizer.ge(617547352), this.SelectedAdapter);
			}
			catch
			{
			}
			finally
			{
				key.Close();
			}
			string adapter = this.SelectedAdapter;
			if (adapter == Localizer.ge(617603172))
			{
				Variables_globales.Log(Localizer.ge(617603499), false);
				Variables_globales.Log(Localizer.ge(617603459), false);
				Variables_globales.Log(Localizer.ge(617603499), false);
				ObdDiagScanWpf.Page_Choix_J2534_ELM Page_Modele = new ObdDiagScanWpf.Page_Choix_J2534_ELM();
				this.NavigationService.Navigate(Page_Modele);
			}
			else if (adapter == Localizer.ge(617603154))
			{
				Variables_globales.Log(Localizer.ge(617603579), false);
				Variables_globales.Log(Localizer.ge(617603541), false);
				Variables_globales.Log(Localizer.ge(617603579), false);
				ObdDiagScanWpf.Page_Choix_B16_ZENTEVEL Page_Modele = new ObdDiagScanWpf.Page_Choix_B16_ZENTEVEL();
				this.NavigationService.Navigate(Page_Modele);
			}
		}
		
		private void J2534Button_Click(object sender, RoutedEventArgs e)
		{
            this.SelectedAdapter = Localizer.ge(617603172);
            this.MessageLabel.Content = Localizer.ge(617603383);
			this.B16Button.Background = this.NormalBrush;
			this.J2534Button.Background = this.HighlightBrush;
			this.ContinueButton.IsEnabled = true;
		}
		
		private void B16Button_Click(object sender, RoutedEventArgs e)
		{
            this.SelectedAdapter = Localizer.ge(617603154);
            this.MessageLabel.Content = Localizer.ge(617603344);
			this.B16Button.Background = this.HighlightBrush;
			this.J2534Button.Background = this.NormalBrush;
			this.ContinueButton.IsEnabled = true;
		}
		
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			return;
		}
		
		private void SetControlText(Control o, string text)
		{
			Label Label2 = o as Label;
			Label2.Content = text;
			return;
		}
		
		/// <summary>
		/// Returns the stored adapter value or an empty string. A missing subkey makes OpenSubKey
		/// return null and the next call throw, and a non-string value makes the cast throw; both
		/// end in the catch. A missing value returns null, which the constructor treats like empty.
		/// </summary>
		protected string ReadSavedAdapter()
		{
            Microsoft.Win32.RegistryKey key;
            key = Microsoft.Win32.Registry.CurrentUser;
            try
			{
				Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(Localizer.ge(617571472), true);
				string valeur = (string)key2.GetValue(Localizer.ge(617547352));
				return valeur;
			}
			catch
			{
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Delegate whose signature matches SetControlText.
		/// </summary>
		private delegate void ControlTextUpdater(Control p0, string p1);
	}
}
