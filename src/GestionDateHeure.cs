using System;

namespace ObdDiagScanWpf
{
	/// <summary>
	/// Gestion du temps d'essai : garde la date et l'heure de sa création.
	/// </summary>
	public sealed class GestionDateHeure
	{
		public DateTime heureDebut;

		public GestionDateHeure()
		{
			heureDebut = DateTime.Now;
		}
	}
}
