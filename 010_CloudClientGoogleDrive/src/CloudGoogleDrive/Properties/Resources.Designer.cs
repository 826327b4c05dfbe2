using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace CloudGoogleDrive.Properties {
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal partial class Resources {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                if(object.ReferenceEquals(resourceMan, null)) {
                    ResourceManager manager = new ResourceManager("CloudGoogleDrive.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return resourceCulture;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                resourceCulture = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Bitmap LoadBitmapFirst()
        {
            object obj = ResourceManager.GetObject(AppFeatures.LookupHelper.MMJ(6636), resourceCulture);
            return ((Bitmap)(obj));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Bitmap LoadBitmapSecond()
        {
            object obj = ResourceManager.GetObject(AppFeatures.LookupHelper.MMJ(6672), resourceCulture);
            return ((Bitmap)(obj));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Bitmap LoadBitmapThird()
        {
            object obj = ResourceManager.GetObject(AppFeatures.LookupHelper.MMJ(6730), resourceCulture);
            return ((Bitmap)(obj));
        }
    }
}
