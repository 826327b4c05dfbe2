// The obfuscator's runtime hook (CIKHJ….FAIKHE…) is missing. It does nothing for any job; this class
// holds only what its callers need to compile.
namespace CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI
{
    internal static class FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP
    {
        internal static void FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK() { }
    }
}
