// Contrôle WinForms du programme : un tableau (DataGridView) que les pages WPF hébergent dans un WindowsFormsHost.
using System;
using System.Windows.Forms;

namespace WindowsFormsDataGridView
{
	///<summary>
	/// Tableau en lecture seule, une ligne sélectionnée à la fois.
	/// Les colonnes sont données par leurs entêtes et leurs largeurs en pourcentage.
	///</summary>
	public class UserControlDataGridView : UserControl
	{
		private readonly DataGridView grille;
		private readonly int[] largeurs;

		///<summary>
		/// Crée le tableau : une colonne par entête, largeurs[i] en pourcentage de la largeur du contrôle
		/// (une largeur manquante vaut une part égale).
		///</summary>
		public UserControlDataGridView(string[] entetes, int[] largeurs)
		{
			this.largeurs = largeurs;

			grille = new DataGridView();
			grille.Dock = DockStyle.Fill;
			grille.ReadOnly = true;
			grille.AllowUserToAddRows = false;
			grille.AllowUserToDeleteRows = false;
			grille.AllowUserToResizeRows = false;
			grille.RowHeadersVisible = false;
			grille.MultiSelect = false;
			grille.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			grille.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
			grille.BackgroundColor = System.Drawing.SystemColors.Window;

			foreach (string entete in entetes)
			{
				DataGridViewTextBoxColumn colonne = new DataGridViewTextBoxColumn();
				colonne.HeaderText = entete;
				colonne.SortMode = DataGridViewColumnSortMode.NotSortable;
				grille.Columns.Add(colonne);
			}

			Controls.Add(grille);
			ResizeColum();
		}

		///<summary>
		/// Recalcule la largeur des colonnes d'après les pourcentages et la largeur actuelle du contrôle.
		///</summary>
		public void ResizeColum()
		{
			int nombre = grille.Columns.Count;
			if (nombre == 0)
				return;

			int disponible = ClientSize.Width - 2;
			foreach (Control barre in grille.Controls)
			{
				if (barre is VScrollBar && barre.Visible)
					disponible -= barre.Width;
			}
			if (disponible < nombre)
				disponible = nombre;

			int reste = disponible;
			for (int i = 0; i < nombre; i++)
			{
				int pourcentage = i < largeurs.Length ? largeurs[i] : 100 / nombre;
				int largeur = (i == nombre - 1) ? reste : disponible * pourcentage / 100;
				largeur = Math.Max(largeur, 2);
				grille.Columns[i].Width = largeur;
				reste -= largeur;
			}
		}

		///<summary>
		/// Ajoute une ligne à la fin du tableau, une cellule par colonne.
		///</summary>
		public void AddRow(string[] ligne)
		{
			grille.Rows.Add(ligne);
		}

		///<summary>
		/// Remplace le texte d'une cellule (ligne et colonne comptées à partir de 0).
		///</summary>
		public void UpdateCell(int ligne, int colonne, string valeur)
		{
			grille.Rows[ligne].Cells[colonne].Value = valeur;
		}

		///<summary>
		/// Textes de la ligne sélectionnée, une case par colonne.
		/// Sans sélection, toutes les cases sont vides.
		///</summary>
		public string[] GetSelectedRow
		{
			get
			{
				string[] textes = new string[grille.Columns.Count];
				DataGridViewRow ligne = grille.SelectedRows.Count > 0 ? grille.SelectedRows[0] : grille.CurrentRow;
				for (int i = 0; i < textes.Length; i++)
				{
					object valeur = ligne != null ? ligne.Cells[i].Value : null;
					textes[i] = valeur != null ? valeur.ToString() : string.Empty;
				}
				return textes;
			}
		}
	}
}
