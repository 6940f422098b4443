namespace ObdDiagScanWpf
{
    public partial class DTC_permanent
    {
        private sealed partial class SelectionState
        {
            /// <summary>
            /// Prédicat de FindIndex : la fiche du code sélectionné dans la liste
            /// </summary>
            public bool Contient(DocumentProperties fiche)
            {
                return fiche.GetCodeDefaut() == SelectedText;
            }
        }
    }
}
