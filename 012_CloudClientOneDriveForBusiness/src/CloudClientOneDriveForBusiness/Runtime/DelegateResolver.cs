using System;
using System.Web.Script.Serialization;

namespace CloudClientOneDriveForBusiness.Runtime
{
    class DelegateResolver
    {
        internal static System.Reflection.Module ManifestModule;
        internal static void ResolveDelegates(int typemdt)
        {
            // typemdt is a row number; 0x02000000 is the TypeDef table prefix, so 5 gives token
            // 0x02000005.
            Type delegateType = ManifestModule.ResolveType(33554432 + typemdt);
            foreach (var field in delegateType.GetFields())
            {
                var method = ManifestModule.ResolveMethod(field.MetadataToken + 100663296) as System.Reflection.MethodInfo;
                // The target is null, so every field must be static.
                field.SetValue(null, Delegate.CreateDelegate(delegateType, method));
            }

        }
        static DelegateResolver()
        {
            ManifestModule = Type.GetTypeFromHandle(DFPAJOKCJFFAJIICFBPCDJJIGIFDONDAHBEC.EHIPELLNNMDIHDLGFINIFOOBNKFEILNIIMEK.DHGIBFGEOCFIMCDGMFHDFBEPCAKILDCMJMBL(33554447)).Assembly.ManifestModule;
        }
        internal delegate void ObjectAction(object o);
    }
}
