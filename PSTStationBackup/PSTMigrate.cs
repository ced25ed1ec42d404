/*
 * Subclass that only adds a constructor, which passes the trace object, the constant 1 and both
 * mode flags to the base class.
 */
namespace PSTStationBackup
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /* ---------- class PSTMigrate ----------*/
    
    public class PSTMigrate : PSTStationBackup.PSTBackup
    {
        public PSTMigrate(WeltaLio.FensaVik AOMTraceObject, [MarshalAs(UnmanagedType.U1)] bool CorporateMode, [MarshalAs(UnmanagedType.U1)] bool DemoMode): base(AOMTraceObject, 1, CorporateMode, DemoMode)
        {
        }
    }
}
