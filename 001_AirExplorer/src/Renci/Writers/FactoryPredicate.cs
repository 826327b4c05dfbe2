/*
 * Feeds an account list through a grouped and filtered view. The constructor takes the default
 * CollectionView of Accounts, groups it by each entry's Kind, installs LogoutResolver as the
 * filter, fills both collections through InstantiateResolver, and then selects the first category.
 * Setting SelectedFilter or TextFilter refreshes the view so that the filter runs again for every
 * account. Refresh rebuilds both collections and keeps the previous selection if an equal category
 * still exists.
 */
using AirExplorer.Containers;
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using Renci.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Renci.Writers
{
    class FactoryPredicate : InstanceListenerFilter
    {
        /// <summary>
        /// The selected category, which is null until the constructor assigns it.
        /// </summary>
        private PropertyExpressionContainer modelPredicate;

        public BitmapImage LocalComputerIcon
        {
            get { return HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", CloudClient.ThumbSize.Small).ToBitmap().SearchStub(); }
        }
        /// <summary>
        /// Gets the account containers.
        /// </summary>
        /// <value>The accounts.</value>
        private System.Collections.ObjectModel.ObservableCollection<TagStrategy> utilsPredicate = new System.Collections.ObjectModel.ObservableCollection<TagStrategy>();

        public System.Collections.ObjectModel.ObservableCollection<TagStrategy> Accounts
        {
            get { return utilsPredicate; }
        }
        /// <summary>
        /// Gets the category containers.
        /// </summary>
        /// <value>The categories.</value>
        private System.Collections.ObjectModel.ObservableCollection<PropertyExpressionContainer> _ObserverPredicate = new System.Collections.ObjectModel.ObservableCollection<PropertyExpressionContainer>();

        public System.Collections.ObjectModel.ObservableCollection<PropertyExpressionContainer> Categories
        {
            get { return _ObserverPredicate; }
        }
        /// <summary>
        /// Gets or sets the selected filter.
        /// </summary>
        /// <value>The selected category.</value>
        public PropertyExpressionContainer SelectedFilter
        {
            get { return modelPredicate; }
            set
            {
                ReadResolver(ref modelPredicate, value, nameof(SelectedFilter), null);
                // Re-runs LogoutResolver over every account so that the view matches the new
                // selection.
                _AttributePredicate.Refresh();
            }
        }
        private System.Windows.Data.CollectionView _AttributePredicate;

        /// <summary>
        /// Starts empty, so the text test in LogoutResolver is skipped until text is set.
        /// </summary>
        private string m_TokenPredicate = "";

        public string TextFilter { 
            get
            {
                return m_TokenPredicate; 
            }
            set
            {
                m_TokenPredicate = value;
                _AttributePredicate.Refresh(); 
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryPredicate"/> class.
        /// </summary>
        public FactoryPredicate()
        {
            // This must be assigned before SelectedFilter is set below, because that setter calls
            // Refresh on this view.
            _AttributePredicate = (System.Windows.Data.CollectionView)CollectionViewSource.GetDefaultView(Accounts);
            System.Windows.Data.PropertyGroupDescription serverGroupDescription = new System.Windows.Data.PropertyGroupDescription("Kind");
            _AttributePredicate.GroupDescriptions.Add(serverGroupDescription);
            _AttributePredicate.Filter = new Predicate<object>(LogoutResolver);
            InstantiateResolver();
            // InstantiateResolver places the "all" entry at index 0 before it hands the collection
            // to ReflectResolver.
            SelectedFilter = _ObserverPredicate[0];
        }

        /// <summary>
        /// Hides an account when a non-"all" category is selected and the account does not match
        /// it. An automatic category compares the account's Provider, and a plain category compares
        /// the account's SelectedCategory. The text test is then a case-insensitive substring match
        /// on DisplayName, so "drive" keeps "My Drive". A null selection passes the category test.
        /// </summary>
        private bool LogoutResolver(object setup)
        {
            var instance = setup as TagStrategy;
            if ((SelectedFilter != null && !SelectedFilter.IsAllCategory) &&
                        ((SelectedFilter.IsAutoCategory && instance.Provider != SelectedFilter.Name) ||
                        (!SelectedFilter.IsAutoCategory && instance.SelectedCategory != SelectedFilter.Name)))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(TextFilter))
            {
                if (!instance.DisplayName.ToLower().Contains(TextFilter.ToLower()))
                {
                    return false;
                }
            }
            return true;
        } 

        private void InstantiateResolver()
        {
            List<PropertyExpressionContainer> list = new List<PropertyExpressionContainer>();
            // These entries add no categories; only the second list contributes providers.
            foreach (var key in ErrorInstance.ViewAttr().List)
            {
                TagStrategy acgroup = new TagStrategy(key);
                utilsPredicate.Add(acgroup);
            }
            foreach (var list2 in SchemaCandidateProperty.InitParser().List)
            {
                var auto2 = new TagStrategy(list2);
                utilsPredicate.Add(auto2);
                // Adds one automatic category per distinct provider, so the providers B, A, B give
                // two entries that are sorted to A, B.
                if (!list.Any(c => c.Name == auto2.Provider))
                {
                    list.Add(new PropertyExpressionContainer(auto2.Provider, true));
                }
            }
            list.Sort((c1, c2) => c1.Name.CompareTo(c2.Name)); 
            _ObserverPredicate.Clear();
            // Order here: the "all" entry comes first, then whatever ReflectResolver adds, then
            // the sorted automatic categories.
            _ObserverPredicate.Insert(0, PropertyExpressionContainer.SelectResolver());
            PoolTokenList.ReflectResolver(_ObserverPredicate);
            foreach (var list3 in list)
            {
                _ObserverPredicate.Add(list3);
            }
        }

        public void Refresh()
        {
            // Equals lets a rebuilt category with the same kind and name stand in for the saved
            // object. When that provider has gone, the selection falls back to index 0.
            var currentSelected = SelectedFilter;
            Accounts.Clear();
            Categories.Clear();
            InstantiateResolver();
            var selection = _ObserverPredicate.FirstOrDefault(c => c.Equals(currentSelected));
            if (selection == null)
            {
                selection = _ObserverPredicate[0];
            }
            SelectedFilter = selection;
        }
    }
}
