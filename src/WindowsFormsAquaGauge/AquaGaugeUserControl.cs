// Contrôle WinForms du programme : une jauge ronde (cadran gradué, aiguille et valeur) que la fenêtre des jauges héberge dans un WindowsFormsHost.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WindowsFormsAquaGauge
{
	///<summary>
	/// Jauge à aiguille : le cadran couvre 270 degrés de MinValue (en bas à gauche) à MaxValue (en bas à droite),
	/// avec deux zones colorées, le texte du cadran et la valeur affichée en chiffres.
	///</summary>
	public class AquaGaugeUserControl : UserControl
	{
		private const float AngleDepart = 135f;
		private const float Balayage = 270f;

		private string dialText = string.Empty;
		private float minValue = 0f;
		private float maxValue = 100f;
		private int noOfDivisions = 10;
		private float threshold1Start = 0f;
		private float threshold1Stop = 0f;
		private float threshold2Start = 0f;
		private float threshold2Stop = 0f;
		private float value = 0f;
		private float digitalValue = 0f;

		///<summary>
		/// Crée la jauge (0 à 100, 10 divisions, aiguille à 0).
		///</summary>
		public AquaGaugeUserControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		///<summary>
		/// Texte écrit sur le cadran (nom ou unité de la mesure).
		///</summary>
		public string DialText
		{
			get { return dialText; }
			set { dialText = value ?? string.Empty; Invalidate(); }
		}

		///<summary>
		/// Valeur au début de l'échelle.
		///</summary>
		public float MinValue
		{
			get { return minValue; }
			set { minValue = value; Invalidate(); }
		}

		///<summary>
		/// Valeur à la fin de l'échelle.
		///</summary>
		public float MaxValue
		{
			get { return maxValue; }
			set { maxValue = value; Invalidate(); }
		}

		///<summary>
		/// Nombre de graduations principales de l'échelle.
		///</summary>
		public int NoOfDivisions
		{
			get { return noOfDivisions; }
			set { noOfDivisions = value; Invalidate(); }
		}

		///<summary>
		/// Début de la première zone (verte).
		///</summary>
		public float Threshold1Start
		{
			get { return threshold1Start; }
			set { threshold1Start = value; Invalidate(); }
		}

		///<summary>
		/// Fin de la première zone (verte).
		///</summary>
		public float Threshold1Stop
		{
			get { return threshold1Stop; }
			set { threshold1Stop = value; Invalidate(); }
		}

		///<summary>
		/// Début de la deuxième zone (rouge).
		///</summary>
		public float Threshold2Start
		{
			get { return threshold2Start; }
			set { threshold2Start = value; Invalidate(); }
		}

		///<summary>
		/// Fin de la deuxième zone (rouge).
		///</summary>
		public float Threshold2Stop
		{
			get { return threshold2Stop; }
			set { threshold2Stop = value; Invalidate(); }
		}

		///<summary>
		/// Valeur montrée par l'aiguille (bloquée aux bords de l'échelle).
		///</summary>
		public float Value
		{
			get { return value; }
			set { this.value = value; Invalidate(); }
		}

		///<summary>
		/// Valeur écrite en chiffres sous l'aiguille.
		///</summary>
		public float DigitalValue
		{
			get { return digitalValue; }
			set { digitalValue = value; Invalidate(); }
		}

		///<summary>
		/// Dessin du cadran, de l'échelle, des zones, des textes et de l'aiguille.
		///</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			float cote = Math.Min(ClientSize.Width, ClientSize.Height) - 4;
			if (cote < 20)
				return;

			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			float rayon = cote / 2;
			PointF centre = new PointF(ClientSize.Width / 2f, ClientSize.Height / 2f);
			RectangleF cadran = new RectangleF(centre.X - rayon, centre.Y - rayon, cote, cote);

			// Fond : anneau gris puis disque bleu sombre
			g.FillEllipse(Brushes.DimGray, cadran);
			g.FillEllipse(Brushes.MidnightBlue, Cercle(centre, rayon * 0.92f));

			// Zones colorées
			float rayonZone = rayon * 0.78f;
			using (Pen zone1 = new Pen(Color.LawnGreen, rayon * 0.06f))
				DessineZone(g, centre, rayonZone, threshold1Start, threshold1Stop, zone1);
			using (Pen zone2 = new Pen(Color.Red, rayon * 0.06f))
				DessineZone(g, centre, rayonZone, threshold2Start, threshold2Stop, zone2);

			// Graduations et nombres
			int divisions = Math.Max(1, noOfDivisions);
			const int sousDivisions = 5;
			float rayonGraduation = rayon * 0.85f;
			using (Pen grande = new Pen(Color.White, Math.Max(1f, rayon * 0.02f)))
			using (Pen petite = new Pen(Color.White, Math.Max(1f, rayon * 0.008f)))
			using (Font police = new Font(Font.FontFamily, Math.Max(5f, rayon * 0.09f), FontStyle.Regular, GraphicsUnit.Pixel))
			using (StringFormat milieu = new StringFormat())
			{
				milieu.Alignment = StringAlignment.Center;
				milieu.LineAlignment = StringAlignment.Center;
				for (int i = 0; i <= divisions * sousDivisions; i++)
				{
					double angle = (AngleDepart + Balayage * i / (divisions * sousDivisions)) * Math.PI / 180.0;
					bool principale = i % sousDivisions == 0;
					float interieur = rayonGraduation * (principale ? 0.88f : 0.94f);
					g.DrawLine(principale ? grande : petite, PointSurCercle(centre, interieur, angle), PointSurCercle(centre, rayonGraduation, angle));
					if (principale)
					{
						float valeurGraduation = minValue + (maxValue - minValue) * i / (divisions * sousDivisions);
						PointF position = PointSurCercle(centre, rayonGraduation * 0.72f, angle);
						g.DrawString(Texte(valeurGraduation), police, Brushes.White, position, milieu);
					}
				}

				// Texte du cadran
				using (Font policeCadran = new Font(Font.FontFamily, Math.Max(5f, rayon * 0.11f), FontStyle.Bold, GraphicsUnit.Pixel))
					g.DrawString(dialText, policeCadran, Brushes.White, new PointF(centre.X, centre.Y - rayon * 0.3f), milieu);

				// Valeur en chiffres
				using (Font policeValeur = new Font(FontFamily.GenericMonospace, Math.Max(5f, rayon * 0.13f), FontStyle.Bold, GraphicsUnit.Pixel))
				{
					string chiffres = Texte(digitalValue);
					SizeF taille = g.MeasureString(chiffres, policeValeur);
					RectangleF boite = new RectangleF(centre.X - taille.Width / 2 - 3, centre.Y + rayon * 0.42f - taille.Height / 2 - 1, taille.Width + 6, taille.Height + 2);
					g.FillRectangle(Brushes.Black, boite);
					g.DrawRectangle(Pens.Gray, boite.X, boite.Y, boite.Width, boite.Height);
					g.DrawString(chiffres, policeValeur, Brushes.Orange, new PointF(centre.X, centre.Y + rayon * 0.42f), milieu);
				}
			}

			// Aiguille
			double angleAiguille = Angle(value) * Math.PI / 180.0;
			PointF pointe = PointSurCercle(centre, rayon * 0.75f, angleAiguille);
			PointF queue = PointSurCercle(centre, rayon * 0.12f, angleAiguille + Math.PI);
			using (Pen aiguille = new Pen(Color.OrangeRed, Math.Max(2f, rayon * 0.03f)))
			{
				aiguille.StartCap = LineCap.Round;
				aiguille.EndCap = LineCap.Triangle;
				g.DrawLine(aiguille, queue, pointe);
			}
			g.FillEllipse(Brushes.LightGray, Cercle(centre, rayon * 0.07f));
		}

		///<summary>
		/// Arc coloré d'une zone, de debut à fin (rien si la zone est vide).
		///</summary>
		private void DessineZone(Graphics g, PointF centre, float rayonZone, float debut, float fin, Pen crayon)
		{
			float a1 = Math.Min(Angle(debut), Angle(fin));
			float a2 = Math.Max(Angle(debut), Angle(fin));
			if (a2 - a1 < 0.1f)
				return;
			g.DrawArc(crayon, Cercle(centre, rayonZone), a1, a2 - a1);
		}

		///<summary>
		/// Angle en degrés (sens horaire depuis l'horizontale) d'une valeur, bloqué aux bords de l'échelle.
		///</summary>
		private float Angle(float valeur)
		{
			float etendue = maxValue - minValue;
			if (etendue == 0 || float.IsNaN(valeur))
				return AngleDepart;
			float part = (valeur - minValue) / etendue;
			part = Math.Max(0f, Math.Min(1f, part));
			return AngleDepart + Balayage * part;
		}

		///<summary>
		/// Point à une distance du centre, dans la direction de l'angle (radians).
		///</summary>
		private static PointF PointSurCercle(PointF centre, float distance, double angle)
		{
			return new PointF(centre.X + (float)(distance * Math.Cos(angle)), centre.Y + (float)(distance * Math.Sin(angle)));
		}

		///<summary>
		/// Carré entourant le cercle de ce centre et de ce rayon.
		///</summary>
		private static RectangleF Cercle(PointF centre, float rayon)
		{
			return new RectangleF(centre.X - rayon, centre.Y - rayon, 2 * rayon, 2 * rayon);
		}

		///<summary>
		/// Nombre écrit avec au plus deux décimales.
		///</summary>
		private static string Texte(float valeur)
		{
			return valeur.ToString("0.##");
		}
	}
}
