// Contrôle WinForms du programme : le graphe ZedGraph (ZedGraphControl) que la page de monitoring héberge dans un WindowsFormsHost.
using System.Windows.Forms;
using ZedGraph;

namespace WindowsFormsZedGraph
{
	///<summary>
	/// Graphe des valeurs suivies, dessiné par un ZedGraphControl qui occupe tout le contrôle.
	///</summary>
	public class ZedGraphUserControl : UserControl
	{
		private readonly ZedGraphControl graphe;

		///<summary>
		/// Crée le graphe vide.
		///</summary>
		public ZedGraphUserControl()
		{
			graphe = new ZedGraphControl();
			graphe.Dock = DockStyle.Fill;
			Controls.Add(graphe);
		}

		///<summary>
		/// Zoom à la souris (sélection et molette), horizontal et vertical.
		///</summary>
		public bool EnableZoom
		{
			get { return graphe.IsEnableHZoom && graphe.IsEnableVZoom && graphe.IsEnableWheelZoom; }
			set
			{
				graphe.IsEnableHZoom = value;
				graphe.IsEnableVZoom = value;
				graphe.IsEnableWheelZoom = value;
			}
		}

		///<summary>
		/// Panneau du graphe : titres, axes, courbes et textes.
		///</summary>
		public GraphPane GraphPane
		{
			get { return graphe.GraphPane; }
		}

		///<summary>
		/// Recalcule les axes après un changement des courbes puis redessine le graphe.
		///</summary>
		public void Rafraichit_Toi()
		{
			graphe.AxisChange();
			graphe.Invalidate();
		}
	}
}
