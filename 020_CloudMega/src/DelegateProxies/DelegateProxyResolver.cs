/*
 * Fills the static delegate fields of a type from metadata tokens. The static constructor must set
 * manifestModule before InitializeProxies can resolve anything. For each public field,
 * InitializeProxies binds a delegate to the method resolved from that field's token.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DelegateProxies
{
    internal class DelegateProxyResolver
    {
        internal static Module manifestModule;

        internal delegate void ObjectHandler(object o);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeProxies(int typemdt)
        {
            System.Type type = manifestModule.ResolveType(0x2000000 + typemdt);
            foreach (FieldInfo fi in type.GetFields())
            {
                // A field token is in table 0x04, so adding 0x06000000 gives a table 0x0A
                // (MemberRef) token with the same row number.
                MethodInfo mi = (MethodInfo)manifestModule.ResolveMethod(fi.MetadataToken + 0x6000000);
                fi.SetValue(null, (MulticastDelegate)Delegate.CreateDelegate(type, mi));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DelegateProxyResolver()
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.ODFOJMHLJIEFBDEDJCBIKDKEEAGFAJGJNKON();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static DelegateProxyResolver()
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.ODFOJMHLJIEFBDEDJCBIKDKEEAGFAJGJNKON();
            manifestModule = typeof(DelegateProxyResolver).Assembly.ManifestModule;
        }
    }
}
