namespace Renci.Instances
{
    using AirExplorer.Expressions;
    using AirExplorer.Properties;
    using Microsoft.Win32;
    using Renci.Schemes;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The singleton style for the visualization.
    /// </summary>
    class DicUtilsInstance
    {
        /// <summary>
        /// The current theme.
        /// </summary>
        private AttrInstance currentTheme;

        /// <summary>
        /// Whether the system supports dark mode.
        /// </summary>
        private bool darkModeSupported;

        /// <summary>
        /// The number of times the theme was loaded.
        /// </summary>
        private int loadCount;

        /// <summary>
        /// The shared instance.
        /// </summary>
        private static DicUtilsInstance instance = new DicUtilsInstance();

        /// <summary>
        /// The UpdateAdvisableWriter.
        /// </summary>
        /// <returns>The bool.</returns>
        internal static bool UpdateAdvisableWriter()
        {
            // True only while no pending instance is set; nothing here ever assigns one.
            return pendingInstance == null;
        }

        /// <summary>
        /// The pending instance.
        /// </summary>
        private static DicUtilsInstance pendingInstance;

        /// <summary>
        /// The SearchIndexer.
        /// </summary>
        /// <returns>The DicUtilsInstance.</returns>
        public static DicUtilsInstance SearchIndexer()
        {
            // The shared instance is created in a static initializer, and that constructor already
            // selects a theme.
            return instance;
        }

        /// <summary>
        /// The PatchIndexer.
        /// </summary>
        /// <returns>The bool.</returns>
        public bool PatchIndexer()
        {
            // True only when the active theme is the dark scheme.
            return CalcIndexer() is ProducerIdentifier;
        }

        /// <summary>
        /// The CalcIndexer.
        /// </summary>
        /// <returns>The AttrInstance.</returns>
        public AttrInstance CalcIndexer()
        {
            return currentTheme;
        }

        /// <summary>
        /// The ReflectIndexer.
        /// </summary>
        /// <param name="init">The init.</param>
        public void ReflectIndexer(AttrInstance init)
        {
            currentTheme = init;
        }

        /// <summary>
        /// The FindIndexer.
        /// </summary>
        /// <returns>The bool.</returns>
        public bool FindIndexer()
        {
            return darkModeSupported;
        }

        /// <summary>
        /// Sets whether the system supports dark mode.
        /// </summary>
        /// <param name="supported">The supported flag.</param>
        private void SetDarkModeSupported(bool supported)
        {
            darkModeSupported = supported;
        }

        /// <summary>
        /// The DisableIndexer.
        /// </summary>
        /// <returns>The bool.</returns>
        public bool DisableIndexer()
        {
            // True only right after the first load, since each call to SelectIndexer counts up.
            return loadCount == 1;
        }

        /// <summary>
        /// Reads whether the system uses the light app theme.
        /// </summary>
        private bool IsSystemLightTheme()
        {
            bool isLight = true;
            try
            {
                // A missing key or value gives the default "1", so the system counts as light
                // unless the value is exactly 0.
                var value = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "AppsUseLightTheme", "1");
                if (value != null && value.ToString() == "0")
                {
                    isLight = false;
                }
            }
            catch
            {
            }

            return isLight;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DicUtilsInstance" /> class.
        /// </summary>
        public DicUtilsInstance()
        {
            loadCount = 0;
            SelectIndexer();
        }

        /// <summary>
        /// The SelectIndexer.
        /// </summary>
        public void SelectIndexer()
        {
            loadCount++;
            // "Auto" is turned into Light or Dark; any other value besides "Dark" gives the light
            // scheme.
            string theme = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.LogoutInvocation("Theme");
            if (theme == "Auto")
            {
                theme = (IsSystemLightTheme() == true) ? "Light" : "Dark";
            }

            // Support must be checked before the test below, because FindIndexer only reads the
            // stored flag.
            DetectDarkModeSupport();
            // Dark is used only when the system supports it; otherwise the light scheme is used
            // even if the user chose Dark.
            if (theme == "Dark" && FindIndexer())
            {
                ReflectIndexer(new ProducerIdentifier());
            }
            else
            {
                ReflectIndexer(new AirExplorer.Lists.ReponseTokenList());
            }

            // Each call replaces the renderer used by every ToolStrip that follows the global
            // manager.
            ToolStripManager.Renderer = CalcIndexer().CompareBatchProxy();
        }

        /// <summary>
        /// The DefineIndexer.
        /// </summary>
        /// <returns>The bool.</returns>
        public bool DefineIndexer()
        {
            // Only the "Auto" setting can change the theme here; fixed settings always return
            // false.
            string theme = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.LogoutInvocation("Theme");
            if (theme == "Auto")
            {
                theme = (IsSystemLightTheme() == false) ? "Dark" : "Light";
                AttrInstance target;
                // Uses the support flag from the last SelectIndexer and does not check again.
                if (theme == "Dark" && FindIndexer())
                {
                    target = new ProducerIdentifier();
                }
                else
                {
                    target = new AirExplorer.Lists.ReponseTokenList();
                }

                // Themes are compared by background colour, since each call builds new instances
                // that would never be equal by reference.
                if (target.ConcatBatchProxy != CalcIndexer().ConcatBatchProxy)
                {
                    ReflectIndexer(target);
                    ToolStripManager.Renderer = CalcIndexer().CompareBatchProxy();
                    // True tells the caller the theme changed and the forms need to be restyled.
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Detects whether the system supports dark mode.
        /// </summary>
        private void DetectDarkModeSupport()
        {
            // Build 18362 or later counts as supported; the Major and Minor tests let any 10.x
            // version through. OSVersion can report a lower version when the app has no
            // compatibility manifest.
            if (Environment.OSVersion.Version.Major >= 10 && Environment.OSVersion.Version.Minor >= 0 && Environment.OSVersion.Version.Build >= 18362)
            {
                SetDarkModeSupported(true);
            }
            else
            {
                SetDarkModeSupported(false);
            }
        }

        /// <summary>
        /// The InsertIndexer.
        /// </summary>
        public void InsertIndexer()
        {
            // Dark window mode is asked for only on supported builds, even while the light scheme
            // is active.
            if (FindIndexer())
            {
                try
                {
                    // Any failure of this call is ignored, so the windows just keep their default
                    // mode.
                    StatusBaseExpression.DeleteStub(StatusBaseExpression.PreferredAppMode.ForceDark);
                }
                catch
                {
                }
            }
        }
    }
}
