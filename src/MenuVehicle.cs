namespace ObdDiagScanWpf
{
	using HtmlAgilityPack;
	using System;
	using System.ComponentModel;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Imaging;
	
	public sealed partial class MenuVehicle : Page
	{
		/// <summary>
		/// Each lookup stage sets RequestUrl and TargetElementId, starts a worker running
		/// DownloadList, and reads ParsedLines and LoadFailed in its completion handler. All four
		/// stages share these fields, so DownloadList runs one lookup at a time and only the
		/// latest worker's completion handler reads them.
		/// </summary>
		public HtmlWeb WebLoader;
		
		public HtmlDocument PageDocument;
		
		public string ImagePath;
		
		public string ReservedText;

        private BackgroundWorker Worker;
		
		public string RequestUrl;
		
		public string[] ParsedLines;
		
		public string TargetElementId;
		
		public bool LoadFailed;
		
		public bool ExtendedMode;
		
		/// <summary>
		/// Parallel to EngineLabels: index i here is the key for the label at index i there. Both
		/// arrays must keep the same length and order.
		/// </summary>
		public static string[] EngineKeys = new string[] {
				Localizer.ge(617552280),
				Localizer.ge(617558346),
				Localizer.ge(617558338),
				Localizer.ge(617552256),
				Localizer.ge(617552264),
				Localizer.ge(617552368),
				Localizer.ge(617552376),
				Localizer.ge(617552352)};
		
		public static string[] EngineLabels = new string[] {
				Localizer.ge(617552360),
				Localizer.ge(617552346),
				Localizer.ge(617552326),
				Localizer.ge(617552182),
				Localizer.ge(617552162),
				Localizer.ge(617552146),
				Localizer.ge(617552129),
				Localizer.ge(617552143)};
				
		/// <summary>
		/// Years run from 2022 down to 1996, newest first: 27 entries.
		/// </summary>
		public MenuVehicle()
		{
			this.InitializeComponent();
			this.YearList.IsEnabled = false;
			this.YearList.Items.Clear();
			for (int i = 2022; i >= 1996; i--)
			{
				this.YearList.Items.Add(i.ToString());
			}
			this.YearList.SelectedIndex = -1;
			this.YearList.IsEnabled = true;
			this.StatusLabel.Content = Localizer.ge(617551975);
            // If the image cannot be loaded, the error is ignored and the page shows no picture.
            ImagePath = System.IO.Directory.GetCurrentDirectory() + Localizer.ge(617552316) + Variables_globales.Constructeur_Soft_configuration.Var_Constr_image_nom_fichier;
            try
            {
                BitmapImage imageSource = new BitmapImage(new Uri(ImagePath));
                this.VehicleImage.Source = imageSource;
            }
            catch
            {
            }
            // The engine and trim groups stay hidden until extended mode is confirmed.
            this.ExtendedGroup.Visibility = Visibility.Hidden;
			this.ModelGroup.Visibility = Visibility.Hidden;
			this.ExtendedMode = false;
		}
		
		/// <summary>
		/// Runs on the worker thread, so it touches no controls. Any exception, including a missing
		/// element, sets LoadFailed instead of reaching the UI.
		/// </summary>
		private void DownloadList(object sender, DoWorkEventArgs e)
		{
			lock (this)
			try
			{
				this.WebLoader = new HtmlWeb();
				this.PageDocument = this.WebLoader.Load(this.RequestUrl);
				// The result is discarded. If any of the three nested elements is missing, the
				// null dereference throws and the load counts as failed.
				this.PageDocument.DocumentNode.Element(Localizer.ge(617552249)).Element(Localizer.ge(617552230)).Element(Localizer.ge(617552211));
				// Returns null when the id is absent, so the InnerText read throws and the load
				// counts as failed.
				HtmlNode node = this.PageDocument.GetElementbyId(this.TargetElementId);
                string text = node.InnerText;
				this.ParsedLines = Regex.Split(text, Localizer.ge(617552223));
				// Line breaks and tabs become spaces, then each piece is trimmed. This lets items
				// match saved values and EngineKeys exactly.
				for (int i = 0; i <= (this.ParsedLines.Length - 1); i++)
				{
					this.ParsedLines[i] = this.ParsedLines[i].Replace('\r', ' ');
					this.ParsedLines[i] = this.ParsedLines[i].Replace('\n', ' ');
					this.ParsedLines[i] = this.ParsedLines[i].Replace('\t', ' ');
					this.ParsedLines[i] = this.ParsedLines[i].Trim();
				}
				this.LoadFailed = false;
			} catch {
				this.LoadFailed = true;
			}
		}
		
		private void YearList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.ContinueButton.IsEnabled = false;
			// If the box was checked, clearing it raises ExtendedCheckBox_Unchecked, which hides
			// the extra groups and leaves extended mode.
			this.ExtendedCheckBox.IsChecked = new bool?(false);
			this.YearList.ScrollIntoView(this.YearList.SelectedItem);
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			this.MakeList.IsEnabled = false;
			this.MakeList.Items.Clear();
			this.ModelList.IsEnabled = false;
			this.ModelList.Items.Clear();
			this.EngineList.IsEnabled = false;
			this.EngineList.Items.Clear();
			this.TrimList.IsEnabled = false;
			this.TrimList.Items.Clear();
			string year = ((string)(this.YearList.SelectedItem));
            string market = Variables_globales.Constructeur_Soft_configuration.Var_Constr_reg;
			// Extended mode is offered only for years before 2022.
			if (System.Convert.ToInt32(year) < 2022)
			{
				this.ExtendedCheckBox.IsEnabled = true;
			} else
			{
				this.ExtendedCheckBox.IsEnabled = false;
			}
			if (!string.IsNullOrEmpty(year))
			{
				this.RequestUrl = Localizer.ge(617552197) + year + Localizer.ge(617552516) + market;
				this.TargetElementId = Localizer.ge(617552629);
				this.StatusLabel.Content = Localizer.ge(617552623);
				this.Worker = new BackgroundWorker();
				this.Worker.DoWork += this.DownloadList;
				this.Worker.RunWorkerCompleted += this.MakesLoaded;
				this.Worker.RunWorkerAsync();
			}
		}
		
		/// <summary>
		/// Runs on the UI thread once DownloadList ends, so controls can be filled here.
		/// </summary>
		private void MakesLoaded(object sender, RunWorkerCompletedEventArgs e)
		{
			// A lookup replaced by a later one fills nothing.
			if (sender != this.Worker) return;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			int index;
			if (this.LoadFailed)
			{
				// After a failed make lookup, all five saved selections get the same replacement
				// value.
				Variables_globales.ChoixDuVehicule.Annee = Localizer.ge(617552435);
                Variables_globales.ChoixDuVehicule.Marque = Localizer.ge(617552435);
                Variables_globales.ChoixDuVehicule.Modele = Localizer.ge(617552435);
                Variables_globales.ChoixDuVehicule.Moteur = Localizer.ge(617552435);
                Variables_globales.ChoixDuVehicule.Finition = Localizer.ge(617552435);
				// No shows a dialog and returns to the main page. Yes shows a hint and stays on
				// the page so another year can be tried.
				if (System.Windows.MessageBox.Show(Localizer.ge(617552422), Localizer.ge(617552773), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.No)
				{
					DialogNoChoiceModel NewWindow = new DialogNoChoiceModel();
					NewWindow.ShowDialog();
					ObdDiagScanWpf.MenuPrincipal Page_Modele = new ObdDiagScanWpf.MenuPrincipal();
					this.NavigationService.Navigate(Page_Modele);
				} else {
					System.Windows.MessageBox.Show(Localizer.ge(617552895), Localizer.ge(617552773), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				return;
			}
			this.MakeList.IsEnabled = false;
			this.MakeList.Items.Clear();
			for (int i = 0; i <= (this.ParsedLines.Length - 1); i++)
			{
				if (!string.IsNullOrEmpty(this.ParsedLines[i]))
				{
					this.MakeList.Items.Add(this.ParsedLines[i]);
				}
			}
			// An empty property name sorts the strings themselves. IndexOf and SelectedIndex both
			// refer to this sorted view.
			this.MakeList.Items.SortDescriptions.Add(new SortDescription(string.Empty, ListSortDirection.Ascending));
            if (!string.IsNullOrEmpty(Variables_globales.ChoixDuVehicule.Marque))
            {
                // A saved make that is not in the new list gives -1, which means no selection.
                index = this.MakeList.Items.IndexOf(Variables_globales.ChoixDuVehicule.Marque);
                // A programmatic selection raises MakeList_SelectionChanged, which starts the
                // model lookup. Restoring saved values therefore cascades down the lists.
                this.MakeList.SelectedIndex = index;
            } else {
                this.MakeList.SelectedIndex = -1;
			}
			this.MakeList.IsEnabled = true;
			this.StatusLabel.Content = Localizer.ge(617552689);
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
		}
		
		private void MakeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.ContinueButton.IsEnabled = false;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			this.MakeList.ScrollIntoView(this.MakeList.SelectedItem);
			this.ModelList.IsEnabled = false;
			this.ModelList.Items.Clear();
			this.EngineList.IsEnabled = false;
			this.EngineList.Items.Clear();
			this.TrimList.IsEnabled = false;
			this.TrimList.Items.Clear();
			string year = ((string)(this.YearList.SelectedItem));
            string market = Variables_globales.Constructeur_Soft_configuration.Var_Constr_reg;
			string make = ((string)(this.MakeList.SelectedItem));
			if (!string.IsNullOrEmpty(make))
			{
				this.RequestUrl = Localizer.ge(617552752) + year + Localizer.ge(617552516) + market + Localizer.ge(617553087) + make;
				this.TargetElementId = Localizer.ge(617553064);
				this.StatusLabel.Content = Localizer.ge(617552623);
				this.Worker = new BackgroundWorker();
				this.Worker.DoWork += this.DownloadList;
				this.Worker.RunWorkerCompleted += this.ModelsLoaded;
				this.Worker.RunWorkerAsync();
			}
		}
		
		private void ModelsLoaded(object sender, RunWorkerCompletedEventArgs e)
		{
			// A lookup replaced by a later one fills nothing.
			if (sender != this.Worker) return;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			int index;
			if (this.LoadFailed)
			{
				if (System.Windows.MessageBox.Show(Localizer.ge(617552422), Localizer.ge(617552773), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.No)
				{
					ObdDiagScanWpf.MenuPrincipal Page_Modele = new ObdDiagScanWpf.MenuPrincipal();
					this.NavigationService.Navigate(Page_Modele);
				} else {
					System.Windows.MessageBox.Show(Localizer.ge(617553033), Localizer.ge(617552773), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				return;
			}
			this.ModelList.IsEnabled = false;
			this.ModelList.Items.Clear();
			for (int i = 0; i <= (this.ParsedLines.Length - 1); i++)
			{
				if (!string.IsNullOrEmpty(this.ParsedLines[i]))
				{
					this.ModelList.Items.Add(this.ParsedLines[i]);
				}
			}
			this.ModelList.Items.SortDescriptions.Add(new SortDescription(string.Empty, ListSortDirection.Ascending));
            if (!string.IsNullOrEmpty(Variables_globales.ChoixDuVehicule.Modele))
            {
                index = this.ModelList.Items.IndexOf(Variables_globales.ChoixDuVehicule.Modele);
                this.ModelList.SelectedIndex = index;
            } else {
                this.ModelList.SelectedIndex = -1;
			}
			this.ModelList.IsEnabled = true;
			this.StatusLabel.Content = Localizer.ge(617553112);
		}
		
		private void ModelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.ContinueButton.IsEnabled = false;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			this.ModelList.ScrollIntoView(this.ModelList.SelectedItem);
			this.EngineList.IsEnabled = false;
			this.EngineList.Items.Clear();
			this.TrimList.IsEnabled = false;
			this.TrimList.Items.Clear();
			string year = ((string)(this.YearList.SelectedItem));
            string market = Variables_globales.Constructeur_Soft_configuration.Var_Constr_reg;
			string make = ((string)(this.MakeList.SelectedItem));
			string model = ((string)(this.ModelList.SelectedItem));
			// Outside extended mode, picking a model completes the choice, and no engine lookup is
			// made.
			if (!this.ExtendedMode && !string.IsNullOrEmpty(model))
			{
				this.ShowSelection();
				return;
			}
			if (!string.IsNullOrEmpty(model))
			{
				this.RequestUrl = Localizer.ge(617552928) + year + Localizer.ge(617552516) + market + Localizer.ge(617553087) + make + Localizer.ge(617553003) + model;
				this.TargetElementId = Localizer.ge(617552991);
				this.StatusLabel.Content = Localizer.ge(617552623);
				this.Worker = new BackgroundWorker();
				this.Worker.DoWork += this.DownloadList;
				this.Worker.RunWorkerCompleted += this.EnginesLoaded;
				this.Worker.RunWorkerAsync();
			}
		}
		
		private void EnginesLoaded(object sender, RunWorkerCompletedEventArgs e)
		{
			// A lookup replaced by a later one fills nothing.
			if (sender != this.Worker) return;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			int index;
			if (this.LoadFailed)
			{
				if (System.Windows.MessageBox.Show(Localizer.ge(617552422), Localizer.ge(617552773), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.No)
				{
					ObdDiagScanWpf.MenuPrincipal Page_Modele = new ObdDiagScanWpf.MenuPrincipal();
					this.NavigationService.Navigate(Page_Modele);
				} else {
					System.Windows.MessageBox.Show(Localizer.ge(617553333), Localizer.ge(617552773), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				return;
			}
			this.EngineList.IsEnabled = false;
			this.EngineList.Items.Clear();
			for (int i = 0; i <= (this.ParsedLines.Length - 1); i++)
			{
				if (!string.IsNullOrEmpty(this.ParsedLines[i]))
				{
					// A line found in EngineKeys shows the label at the same index in
					// EngineLabels; any other line is shown as it is.
					int keyIndex = Array.IndexOf(MenuVehicle.EngineKeys, this.ParsedLines[i]);
					string label = keyIndex >= 0 ? MenuVehicle.EngineLabels[keyIndex] : this.ParsedLines[i];
					this.EngineList.Items.Add(label);
				}
			}
			this.EngineList.Items.SortDescriptions.Add(new SortDescription(string.Empty, ListSortDirection.Ascending));
            if (!string.IsNullOrEmpty(Variables_globales.ChoixDuVehicule.Moteur))
            {
                index = this.EngineList.Items.IndexOf(Variables_globales.ChoixDuVehicule.Moteur);
                this.EngineList.SelectedIndex = index;
            } else {
                this.EngineList.SelectedIndex = -1;
			}
			this.EngineList.IsEnabled = true;
			this.StatusLabel.Content = Localizer.ge(617553383);
		}
		
		private void EngineList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.ContinueButton.IsEnabled = false;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			this.EngineList.ScrollIntoView(this.EngineList.SelectedItem);
			this.TrimList.IsEnabled = false;
			this.TrimList.Items.Clear();
			string year = ((string)(this.YearList.SelectedItem));
            string market = Variables_globales.Constructeur_Soft_configuration.Var_Constr_reg;
			string make = ((string)(this.MakeList.SelectedItem));
			string model = ((string)(this.ModelList.SelectedItem));
			string engine = ((string)(this.EngineList.SelectedItem));
			
			if (!string.IsNullOrEmpty(engine))
			{
				// Maps the shown label back to its key for the request; a line shown as it is
				// is its own key.
				int labelIndex = Array.IndexOf(MenuVehicle.EngineLabels, engine);
				string engineKey = labelIndex >= 0 ? MenuVehicle.EngineKeys[labelIndex] : engine;
				this.RequestUrl = Localizer.ge(617553203) + year + Localizer.ge(617552516) + market + Localizer.ge(617553087) + make + Localizer.ge(617553003) + model + Localizer.ge(617553270) + engineKey;
				this.TargetElementId = Localizer.ge(617553258);
				this.StatusLabel.Content = Localizer.ge(617552623);
				this.Worker = new BackgroundWorker();
				this.Worker.DoWork += this.DownloadList;
				this.Worker.RunWorkerCompleted += this.TrimsLoaded;
				this.Worker.RunWorkerAsync();
			}
		}
		
		private void TrimsLoaded(object sender, RunWorkerCompletedEventArgs e)
		{
			// A lookup replaced by a later one fills nothing.
			if (sender != this.Worker) return;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			int index;
			if (this.LoadFailed)
			{
				if (System.Windows.MessageBox.Show(Localizer.ge(617552422), Localizer.ge(617552773), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.No)
				{
					ObdDiagScanWpf.MenuPrincipal Page_Modele = new ObdDiagScanWpf.MenuPrincipal();
					this.NavigationService.Navigate(Page_Modele);
				} else {
					System.Windows.MessageBox.Show(Localizer.ge(617553216), Localizer.ge(617552773), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				return;
			}
			this.TrimList.IsEnabled = false;
			this.TrimList.Items.Clear();
			for (int i = 0; i <= (this.ParsedLines.Length - 1); i++)
			{
				if (!string.IsNullOrEmpty(this.ParsedLines[i]))
				{
					this.TrimList.Items.Add(this.ParsedLines[i]);
				}
			}
			this.TrimList.Items.SortDescriptions.Add(new SortDescription(string.Empty, ListSortDirection.Ascending));
            if (!string.IsNullOrEmpty(Variables_globales.ChoixDuVehicule.Finition))
            {
                index = this.TrimList.Items.IndexOf(Variables_globales.ChoixDuVehicule.Finition);
                this.TrimList.SelectedIndex = index;
            } else {
                this.TrimList.SelectedIndex = -1;
			}
			this.TrimList.IsEnabled = true;
			this.StatusLabel.Content = Localizer.ge(617553565);
		}
		
		private void TrimList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.TrimList.ScrollIntoView(this.TrimList.SelectedItem);
			if (this.TrimList.SelectedItem != null) this.ShowSelection();
		}
		
		/// <summary>
		/// Enables Continue and shows market, year, make and model joined by one separator. In
		/// extended mode, engine and trim are added.
		/// </summary>
		private void ShowSelection()
		{
			this.ContinueButton.IsEnabled = true;
			string year = ((string)(this.YearList.SelectedItem));
			string make = ((string)(this.MakeList.SelectedItem));
			string model = ((string)(this.ModelList.SelectedItem));
			string engine = string.Empty;
			string trim = string.Empty;
            string summary = Variables_globales.Constructeur_Soft_configuration.Var_Constr_reg + Localizer.ge(617553641) + year + Localizer.ge(617553641) + make + Localizer.ge(617553641) + model;
			if (this.ExtendedMode)
			{
				engine = ((string)(this.EngineList.SelectedItem));
				trim = ((string)(this.TrimList.SelectedItem));
				summary = summary + Localizer.ge(617553641) + engine + Localizer.ge(617553641) + trim;
			}
			this.StatusLabel.Content = summary;
		}
		
		/// <summary>
		/// Copies the current choices into the saved selection and logs them before writing the
		/// registry.
		/// </summary>
		private void ContinueButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            Variables_globales.ChoixDuVehicule.Marche = Variables_globales.Constructeur_Soft_configuration.Var_Constr_reg;
            Variables_globales.ChoixDuVehicule.Annee = (string)this.YearList.SelectedItem;
            Variables_globales.ChoixDuVehicule.Marque = (string)this.MakeList.SelectedItem;
            Variables_globales.ChoixDuVehicule.Modele = (string)this.ModelList.SelectedItem;
            // Engine and trim are copied even outside extended mode, where they are null if
            // nothing was picked.
            Variables_globales.ChoixDuVehicule.Moteur = (string)this.EngineList.SelectedItem;
            Variables_globales.ChoixDuVehicule.Finition = (string)this.TrimList.SelectedItem;

            Variables_globales.writeInTrace(Localizer.ge(617553617));
            Variables_globales.Log(Localizer.ge(617553612) + Variables_globales.ChoixDuVehicule.Marche, false);
            Variables_globales.Log(Localizer.ge(617553447) + Variables_globales.ChoixDuVehicule.Annee, false);
            Variables_globales.Log(Localizer.ge(617553425) + Variables_globales.ChoixDuVehicule.Marque, false);
            Variables_globales.Log(Localizer.ge(617553410) + Variables_globales.ChoixDuVehicule.Modele, false);
			if (this.ExtendedMode)
			{
                Variables_globales.Log(Localizer.ge(617553504) + Variables_globales.ChoixDuVehicule.Moteur, false);
                Variables_globales.Log(Localizer.ge(617553492) + Variables_globales.ChoixDuVehicule.Finition, false);
			}
			Variables_globales.Log(Localizer.ge(617553480), false);

            Microsoft.Win32.RegistryKey key;
            key = Microsoft.Win32.Registry.CurrentUser;
            // Each value is written in its own try, so one failed write does not stop the others.
            // The subkey is opened for writing and created when absent.
            try
            {
                Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(Localizer.ge(617571472), true);
                if (key2 == null)
                {
                    key2 = key.CreateSubKey(Localizer.ge(617571472));
                }
                key2.SetValue(Localizer.ge(617553825), Variables_globales.ChoixDuVehicule.Annee);
            }
            catch
            {
            }
            finally
            {
                key.Close();
            }

            try
            {
                Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(Localizer.ge(617571472), true);
                if (key2 == null)
                {
                    key2 = key.CreateSubKey(Localizer.ge(617571472));
                }
                key2.SetValue(Localizer.ge(617553838), Variables_globales.ChoixDuVehicule.Marque);
            }
            catch
            {
            }
            finally
            {
                key.Close();
            }

            try
            {
                Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(Localizer.ge(617571472), true);
                if (key2 == null)
                {
                    key2 = key.CreateSubKey(Localizer.ge(617571472));
                }
                key2.SetValue(Localizer.ge(617553817), Variables_globales.ChoixDuVehicule.Modele);
            }
            catch
            {
            }
            finally
            {
                key.Close();
            }

            try
            {
                Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(Localizer.ge(617571472), true);
                if (key2 == null)
                {
                    key2 = key.CreateSubKey(Localizer.ge(617571472));
                }
                // RegistryKey.SetValue throws ArgumentNullException for a null value. An unpicked
                // engine or trim is therefore skipped silently.
                key2.SetValue(Localizer.ge(617553807), Variables_globales.ChoixDuVehicule.Moteur);
            }
            catch
            {
            }
            finally
            {
                key.Close();
            }

            try
            {
                Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(Localizer.ge(617571472), true);
                if (key2 == null)
                {
                    key2 = key.CreateSubKey(Localizer.ge(617571472));
                }
                key2.SetValue(Localizer.ge(617553917), Variables_globales.ChoixDuVehicule.Finition);
            }
            catch
            {
            }
            finally
            {
                key.Close();
            }

            ObdDiagScanWpf.MenuPrincipal Page_Modele = new ObdDiagScanWpf.MenuPrincipal();
			this.NavigationService.Navigate(Page_Modele);
		}
		
		/// <summary>
		/// Restoring the saved year raises YearList_SelectionChanged and starts the cascade that
		/// reselects make and model.
		/// </summary>
		private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
            if (!string.IsNullOrEmpty(Variables_globales.ChoixDuVehicule.Annee))
            {
                int index = this.YearList.Items.IndexOf(Variables_globales.ChoixDuVehicule.Annee);
                this.YearList.SelectedIndex = index;
            }
        }
		
		private void ExtendedCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			// Declining resets the box to unchecked, which also runs ExtendedCheckBox_Unchecked.
			if (System.Windows.MessageBox.Show(Localizer.ge(617553875), Localizer.ge(617553736), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				this.ExtendedGroup.Visibility = Visibility.Visible;
				this.ModelGroup.Visibility = Visibility.Visible;
				this.ExtendedMode = true;
				// Clearing the model forces a new pick, so the engine lookup runs under extended
				// mode. With ExtendedMode already true, the cleared selection starts no request.
				this.ModelList.SelectedIndex = -1;
				this.StatusLabel.Content = Localizer.ge(617603262);
			} else {
				this.ExtendedCheckBox.IsChecked = new bool?(false);
				this.ExtendedGroup.Visibility = Visibility.Hidden;
				this.ModelGroup.Visibility = Visibility.Hidden;
				this.ExtendedMode = false;
			}
		}
		
		private void ExtendedCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			// ExtendedMode is still true while the model is cleared, so ModelList_SelectionChanged
			// sees an empty model and does nothing.
			this.ModelList.SelectedIndex = -1;
			this.StatusLabel.Content = Localizer.ge(617603262);
			this.ExtendedGroup.Visibility = Visibility.Hidden;
			this.ModelGroup.Visibility = Visibility.Hidden;
			this.ExtendedMode = false;
		}
	}
}
