/*
 * Uses reflection to fill the static fields of a delegate type, binding each field to a method
 * whose token is derived from that field's token. The static constructor must set m_Module before
 * ResolveDelegates can resolve anything.
 */
using System;
using System.Web;
using CloudClient.Model;
using System.Web.Script.Serialization;
using HHMKAJJOAKDMCGNPMHCDIPELCDEHNPGACODI;
using System.Reflection;
using System.Runtime.CompilerServices;
using DFPAJOKCJFFAJIICFBPCDJJIGIFDONDAHBEC;




namespace HHMKAJJOAKDMCGNPMHCDIPELCDEHNPGACODI
{
    internal class DelegateResolver
    {
            internal delegate void ProxyDelegate(object o);

            internal static Module m_Module; 
            [MethodImpl(MethodImplOptions.NoInlining)]
internal static void ResolveDelegates(Int32 typemdt)
            {
                // 0x2000000 marks the TypeDef table, so typemdt is a row number; for example, 5
                // gives 0x02000005.
                Type delegateType = m_Module.ResolveType(0x2000000 + typemdt);
                foreach (FieldInfo field in delegateType.GetFields())
                {   MethodInfo methodInfo = (MethodInfo)m_Module.ResolveMethod(field.MetadataToken + 0x06000000);
                    // The target is null because the fields are static. CreateDelegate throws when
                    // the method does not match the delegate's signature.
                    field.SetValue(null, Delegate.CreateDelegate(delegateType, methodInfo));
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
public DelegateResolver()
            {
                CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
static DelegateResolver()
            {
                CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
                m_Module = Type.GetTypeFromHandle(DFPAJOKCJFFAJIICFBPCDJJIGIFDONDAHBEC.EHIPELLNNMDIHDLGFINIFOOBNKFEILNIIMEK.AMFMFCBNOHJIAICGKHPJANBBEBDCHEOBPOHN(33554445)).Assembly.ManifestModule;
            }
    }
}
