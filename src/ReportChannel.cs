namespace ObdDiagScanWpf
{
	///<summary>
	/// Canal de messages entre une page et une autre fenêtre : la page envoie (Send), la fenêtre
	/// abonnée (SendToOtherWindow) reçoit chaque message sur le même fil que l'envoi.
	///</summary>
	public class ReportChannel
	{
		///<summary>
		/// Méthode de la fenêtre qui reçoit les messages
		///</summary>
		public delegate void SetOtherHandler(object sender, LogEventArgs e);

		private SetOtherHandler autresFenetres;

		///<summary>
		/// Crée le canal ; nom désigne la page qui envoie
		///</summary>
		public ReportChannel(string nom)
		{
		}

		///<summary>
		/// Abonne une fenêtre aux messages du canal
		///</summary>
		public void SendToOtherWindow(SetOtherHandler recepteur)
		{
			autresFenetres += recepteur;
		}

		///<summary>
		/// Transmet le message à chaque fenêtre abonnée (rien sans abonné)
		///</summary>
		public void Send(LogEventArgs message)
		{
			SetOtherHandler recepteurs = autresFenetres;
			if (recepteurs != null)
				recepteurs(this, message);
		}
	}
}
