namespace ObdDiagScanWpf
{
    /// <summary>
    /// Stand-in: these texts are written in the code as hex-like strings, and what they stand for
    /// is not part of the source. Each call returns its argument unchanged. Nothing is decoded.
    /// </summary>
    public sealed partial class App
    {
        public static string Text_from_Hex(string texte)
        {
            return texte;
        }

        public static string Environment_GetBaseFromHex(string texte)
        {
            return texte;
        }
    }
}
