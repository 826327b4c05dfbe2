/*
 * Wraps one account entry taken from either a SerializerPredicate or a ModelInstance, and each
 * constructor sets only one of the two fields. Provider, DisplayName and RevertAdapter read the
 * SerializerPredicate when it is present and otherwise fall back to the ModelInstance.
 * LoginResolver reports which source is in use, and Kind turns that into a group label.
 */
using AirExplorer.Filter;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using Renci.Common;
using Renci.Writers;
using System.Windows.Media.Imaging;

namespace Renci.Common
{
    class TagStrategy : InstanceListenerFilter
    {
        SerializerPredicate _ProductStrategy;
        ModelInstance m_ProcStrategy;

        public BitmapImage CloudAccountIcon
        {
            get
            {
                // A ModelInstance whose provider is "Local" gets the medium computer icon; every
                // other entry looks up an image by Provider.
                if (m_ProcStrategy!= null && m_ProcStrategy.Provider == "Local")
                {
                    return HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", CloudClient.ThumbSize.Medium).ToBitmap().SearchStub();
                }
                var cloudEntity = PredicateCandidateProperty.PublishConfig().SortConfig().DefineStruct(this.Provider);
                return ((System.Drawing.Bitmap)cloudEntity?.SortMap()).SearchStub();
            }
        }

        public string Provider
        {
            get { 
                if (_ProductStrategy != null)
                {
                    return _ProductStrategy.Provider;
                }
                return m_ProcStrategy.Provider;
            }
        }
        public string DisplayName
        {
            get
            {
                if (_ProductStrategy != null)
                {
                    return _ProductStrategy.DisplayName;
                }
                return m_ProcStrategy.DisplayName;
            }
        }
        public object RevertAdapter()
        {
            if (_ProductStrategy != null)
            {
                return _ProductStrategy;
            }

            return m_ProcStrategy;
        }

        /// <summary>
        /// True when the entry was built from a ModelInstance, or from a null SerializerPredicate.
        /// </summary>
        public bool LoginResolver()
        {
            return _ProductStrategy == null;
        }

        public string Kind
        {
            get
            {
                // Entries without a SerializerPredicate are labelled BOOKMARKS and the rest
                // ACCOUNTS, and FactoryPredicate groups its view by this label.
                if (LoginResolver())
                {
                    return RuleListenerFilter.MoveTest().InterruptTest("BOOKMARKS");
                }

                return RuleListenerFilter.MoveTest().InterruptTest("ACCOUNTS");
            }
        }

        /// <summary>
        /// Only SerializerPredicate entries carry a category, read through FillServer with
        /// "Category" and an empty fallback; the other kind always yields "", so it never matches a
        /// named plain category.
        /// </summary>
        public string SelectedCategory
        {
            get {
                if (_ProductStrategy == null)
                {
                    return "";
                }

                return _ProductStrategy.FillServer("Category", "");
            }
        }

        public TagStrategy(SerializerPredicate instance)
        {
            _ProductStrategy = instance;
        }

        public TagStrategy(ModelInstance param)
        {
            m_ProcStrategy = param;
        }
    }

}
