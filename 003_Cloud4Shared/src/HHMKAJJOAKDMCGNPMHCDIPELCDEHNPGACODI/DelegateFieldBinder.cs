using System;

using AirExplorerSDK;
using AirExplorerSDK.Utils;
using AirExplorerSDK.Model;

using System.Windows.Forms;


using System.Security.Cryptography;

using System.Runtime.CompilerServices;

using System.Web.Script.Serialization;

using System.Web;

using System.Reflection;

namespace HHMKAJJOAKDMCGNPMHCDIPELCDEHNPGACODI {
    class DelegateFieldBinder {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BindDelegateFields(int typemdt) {
            // The argument is a TypeDef row; 5 gives token 0x02000005.
            Type declaringType = ownerModule.ResolveType(
                0x02000000 + typemdt);
            foreach (FieldInfo fieldInfo in declaringType.GetFields()) {
                // A field token has table prefix 0x04, so adding 0x06000000 yields table 0x0A
                // (MemberRef) at the same row: 0x04000012 becomes 0x0A000012.
                MethodInfo methodInfo = (MethodInfo)ownerModule.ResolveMethod(
                    fieldInfo.MetadataToken + 0x06000000);
                // The fields must be static, and declaringType must be a delegate type matching
                // each method, or this throws.
                fieldInfo.SetValue(
                    null,
                    Delegate.CreateDelegate(
                        declaringType,
                        methodInfo
                    )
                );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DelegateFieldBinder() {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.JHKDPJGKOAPHLDBKDBBMMIANKHEDPLFNGOJL();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static DelegateFieldBinder() {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.JHKDPJGKOAPHLDBKDBBMMIANKHEDPLFNGOJL();
            // The static constructor sets this before any binding can run.
            ownerModule = Type.GetTypeFromHandle(
                DFPAJOKCJFFAJIICFBPCDJJIGIFDONDAHBEC.EHIPELLNNMDIHDLGFINIFOOBNKFEILNIIMEK.JLENEFCBIIFFPJJGNNKIGMNGJNIGODHDKCAL(33554448)
            ).Assembly.ManifestModule;
        }

        internal static Module ownerModule;

        internal delegate void ObjectHandler(
            object o
        );
    }
}
