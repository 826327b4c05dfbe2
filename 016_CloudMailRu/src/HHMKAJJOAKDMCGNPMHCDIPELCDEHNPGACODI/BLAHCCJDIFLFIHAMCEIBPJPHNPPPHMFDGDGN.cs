/*
 * Fills the static delegate fields of a type chosen by metadata token, resolving through the
 * manifest module that the static constructor stores. For each public field of that type, a method
 * token is derived from the field's own token, and a delegate of that type bound to the method is
 * assigned.
 */
using System;
using System.Runtime.CompilerServices;


namespace HHMKAJJOAKDMCGNPMHCDIPELCDEHNPGACODI
{
    internal class BLAHCCJDIFLFIHAMCEIBPJPHNPPPHMFDGDGN
    {
        internal delegate void SFU4mbT3GMret7THonf(Object o);

        internal static System.Reflection.Module IONGJOLEPPJHBIEGIFCFPEMJFPHEKLELDKOE;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FJADJGDLBDMGNKFMBIEKEICDINCNKCLCHPPJ(int typemdt)
        {
            // 0x02000000 marks the TypeDef table, so typemdt 5 gives token 0x02000005.
            Type delegateType = IONGJOLEPPJHBIEGIFCFPEMJFPHEKLELDKOE.ResolveType(0x02000000 + typemdt);
            foreach (System.Reflection.FieldInfo field in delegateType.GetFields())
            {
                // Adding 0x06000000 to a field token (table 0x04) yields table 0x0A, so 0x04000010
                // becomes 0x0A000010.
                System.Reflection.MethodInfo methodInfo = (System.Reflection.MethodInfo)IONGJOLEPPJHBIEGIFCFPEMJFPHEKLELDKOE.ResolveMethod(field.MetadataToken + 0x06000000);
                field.SetValue(null, Delegate.CreateDelegate(delegateType, methodInfo));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BLAHCCJDIFLFIHAMCEIBPJPHNPPPHMFDGDGN()
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FNMKANLDLMJOPJKDDOGKBKJOIGNMDDIEMIDB();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static BLAHCCJDIFLFIHAMCEIBPJPHNPPPHMFDGDGN()
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FNMKANLDLMJOPJKDDOGKBKJOIGNMDDIEMIDB();
            // Must be set before FJADJGDLBDMGNKFMBIEKEICDINCNKCLCHPPJ runs, since every token
            // resolves through this module.
            IONGJOLEPPJHBIEGIFCFPEMJFPHEKLELDKOE =
                typeof(BLAHCCJDIFLFIHAMCEIBPJPHNPPPHMFDGDGN).Assembly.ManifestModule;
        }
    }
}
