/// <summary>
/// Fiche d'un code défaut lue dans la base par les pages des DTC : le code (keywords), le libellé
/// (title), la description (subject), le libellé permanent ou complet (author) et la description
/// permanente ou complète (creator). Chaque page nomme ces cinq valeurs à sa façon.
/// </summary>
internal sealed partial class DocumentProperties
{
	///<summary>
	/// Noms de Page_DTC
	///</summary>
	public void Set_DTC(string valeur) { keywords = valeur; }
	public string Get_DTC() { return keywords; }
	public void Set_reference(string valeur) { title = valeur; }
	public string Get_reference() { return title; }
	public void Set_description(string valeur) { subject = valeur; }
	public string Get_description() { return subject; }
	public void Set_ref_permanent(string valeur) { author = valeur; }
	public string Get_ref_permanent() { return author; }
	public void Set_desc_permanent(string valeur) { creator = valeur; }
	public string Get_desc_permanent() { return creator; }

	///<summary>
	/// Noms de Page_DTC_unconfirmed (avec argument : écrit, sans argument : lit)
	///</summary>
	public void dtc(string valeur) { keywords = valeur; }
	public string dtc() { return keywords; }
	public void titre(string valeur) { title = valeur; }
	public string titre() { return title; }
	public void description(string valeur) { subject = valeur; }
	public string description() { return subject; }
	public void titre_full(string valeur) { author = valeur; }
	public string titre_full() { return author; }
	public void description_full(string valeur) { creator = valeur; }
	public string description_full() { return creator; }

	///<summary>
	/// Noms de DTC_permanent
	///</summary>
	public void SetCodeDefaut(string valeur) { keywords = valeur; }
	public string GetCodeDefaut() { return keywords; }
	public void SetLibelleEtat(string valeur) { title = valeur; }
	public string GetLibelleEtat() { return title; }
	public void SetDescription(string valeur) { subject = valeur; }
	public string GetDescription() { return subject; }
	public void SetLibelleEtatPermanent(string valeur) { author = valeur; }
	public string GetLibelleEtatPermanent() { return author; }
	public void SetDescriptionPermanent(string valeur) { creator = valeur; }
	public string GetDescriptionPermanent() { return creator; }
}
