/*
 * Describes one filter category with a name and one of three kinds: the single "all" entry, an
 * automatic entry whose name is a provider name, or a plain named category. The two flags decide
 * which icon CloudAccountIcon returns and how Equals compares entries. IsAllCategory can only
 * become true through SelectResolver, because its setter is private and the constructor clears it.
 */
using AirExplorer.Filter;
using AirExplorer.Properties;
using Renci.Common;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using AirExplorer.Listeners;
using AirExplorer.Lists;

namespace AirExplorer.Containers
{
    class PropertyExpressionContainer : InstanceListenerFilter
    {
        /// <summary>
        /// The category name; for automatic entries FactoryPredicate passes a provider name here.
        /// </summary>
        private string m_ExpressionPredicate;

        public string Name
        {
            get { return m_ExpressionPredicate; }
            set { ReadResolver(ref m_ExpressionPredicate, value, nameof(Name), null); }
        }

        private bool listenerPredicate;

        public bool IsAutoCategory { get { return listenerPredicate; } 
            private set { listenerPredicate = value;} }

        private bool m_ErrorPredicate;

        public bool IsAllCategory
        {
            get { return m_ErrorPredicate; }
            private set { m_ErrorPredicate = value; }
        }

        /// <summary>
        /// Builds the "all" entry: the constructor's false leaves IsAutoCategory off, so only
        /// IsAllCategory is set.
        /// </summary>
        public static PropertyExpressionContainer SelectResolver()
        {
            return new PropertyExpressionContainer(RuleListenerFilter.MoveTest().InterruptTest("ALL"), false) { IsAllCategory = true };
        }

        public BitmapImage CloudAccountIcon
        {
            get
            {
                // Automatic entries look up an image by their name, and the null-conditional
                // passes null on to SearchStub when the lookup finds nothing.
                if (IsAutoCategory)
                {
                    var imgcache = PredicateCandidateProperty.PublishConfig().SortConfig().DefineStruct(m_ExpressionPredicate);
                    return ((System.Drawing.Bitmap)imgcache?.PublishMap()).SearchStub();

                }
                else if (IsAllCategory)
                {
                    return RuleStrategy.InsertStatus("all16x16.png", 16).InsertStub();
                }
                else
                {
                    return RuleStrategy.InsertStatus("tag16x16.png", 16).InsertStub();
                }
            }
        }

        public PropertyExpressionContainer(string setup, bool isresult)
        {
            m_ExpressionPredicate = setup;
            IsAllCategory = false;
            IsAutoCategory = isresult;
        }

        /// <summary>
        /// IsAllCategory is tested first, so two "all" entries are equal whatever their names.
        /// Automatic entries match automatic entries of the same name, and plain entries need the
        /// other to be neither kind; a plain "Work" does not equal an automatic "Work".
        /// </summary>
        public override bool Equals(object init)
        {
            PropertyExpressionContainer catContainer = init as PropertyExpressionContainer;

            if (catContainer == null)
            {
                return false;
            }

            if (IsAllCategory)
            {
                return catContainer.IsAllCategory;
            }
            if (IsAutoCategory)
            {
                return catContainer.IsAutoCategory && catContainer.Name == Name;
            }
            else
            {
                return !catContainer.IsAutoCategory
                    && !catContainer.IsAllCategory
                    && catContainer.Name == Name;
            }
        }

        /// <summary>
        /// Mixes the name's hash with both flags using a fixed multiply-and-add scheme.
        /// </summary>
        public override int GetHashCode()
        {
            return (((-52504241 + EqualityComparer<string>.Default.GetHashCode(m_ExpressionPredicate)) * -1521134295 + IsAutoCategory.GetHashCode()) * -1521134295) + IsAllCategory.GetHashCode();
        }
    }
}
