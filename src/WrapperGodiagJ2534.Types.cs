namespace ObdDiagScanWpf
{
    public sealed partial class WrapperGodiagJ2534
    {
        /// <summary>
        /// Path of the driver DLL, the one every entry point above binds to.
        /// </summary>
        public static class PassThru
        {
            public const string GodiagJ2534 = @"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll";
        }
    }
}
