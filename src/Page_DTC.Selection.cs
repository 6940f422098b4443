namespace ObdDiagScanWpf
{
    public sealed partial class Page_DTC
    {
        private sealed partial class SelectionState
        {
            /// <summary>
            /// Prédicat de FindIndex : la fiche du code sélectionné dans la liste
            /// </summary>
            public bool Find(DocumentProperties fiche)
            {
                return fiche.Get_DTC() == SelectedText;
            }
        }
    }
}
