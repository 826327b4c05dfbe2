/*
 * View model for one stored cloud account: it reads and writes the account record in
 * valuePredicate and lazily gets a connection object through PostResolver, which subscribes to its
 * updates so they call RunResolver. IsConnected refreshes the cached state in _RecordPredicate,
 * while Quota, Available and PercentUsed only read that cache and report zero until it is true.
 * ConnectCommand runs the connection on a worker thread, and definitionPredicate marks that period
 * so the label changes and the command will not start again.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using AirExplorer.Resolver;
using Renci.Common;
using Renci.Writers;
using AirExplorer.Filter;
using System.Linq.Expressions;
using System.Collections.Generic;
using Renci.Consumers;
using System.Threading.Tasks;
using Action = System.Action;

namespace Renci.Instances
{
    class MappingUtilsInstance : InstanceListenerFilter
    {
        SerializerPredicate valuePredicate;
        DefinitionTokenizer wrapperPredicate;
        bool definitionPredicate;
        ObservableCollection<string> m_RolePredicate;
        bool _RecordPredicate;
        InterceptorPredicate _BridgePredicate;

        public string Provider => valuePredicate.Provider;

        public ObservableCollection<string> Categories
        {
            get
            {
                // Built on first read and then reused, with an empty entry ahead of the parser's
                // categories so a blank choice exists.
                if (m_RolePredicate == null)
                {
                    m_RolePredicate = new ObservableCollection<string>();
                    m_RolePredicate.Add(string.Empty);

                    foreach (string _category in SchemaCandidateProperty.InitParser().Categories) m_RolePredicate.Add(_category);
                }

                return m_RolePredicate;
            }
        }

        public string SelectedCategory { get => valuePredicate.FillServer("Category", string.Empty); set => valuePredicate.PublishServer("Category", value, true); }
        public string UserID => valuePredicate.FillServer("UserID", string.Empty);
        public SerializerPredicate PublishResolver() => valuePredicate;

        public string DisplayName
        {
            get
            {
                return valuePredicate.DisplayName;
            }
            // The record is updated before WriteResolver runs, so anything reacting reads the new
            // name from the getter.
            set
            {
                valuePredicate.DisplayName = value;

                SchemaCandidateProperty.InitParser().CollectException();

                WriteResolver(() => this.DisplayName);
            }
        }

        public string ConnectLabel
        {
            get
            {
                if (definitionPredicate)
                    return RuleListenerFilter.MoveTest().InterruptTest("CONNECTING");

                return RuleListenerFilter.MoveTest().InterruptTest("CONNECT");
            }
        }

        public string Description
        {
            get
            {
                return valuePredicate.Description;
            }
            set
            {
                valuePredicate.Description = value;

                WriteResolver(() => this.Description);
            }
        }

        /// <summary>
        /// When the provider has no entry, ?. passes null to SearchStub instead of throwing.
        /// </summary>
        public BitmapImage CloudAccountIcon => FacadeIdentifier.SearchStub((System.Drawing.Bitmap)PredicateCandidateProperty.PublishConfig().SortConfig().DefineStruct(valuePredicate.Provider)?.SortMap());

        public string Name => valuePredicate.Name;

        public bool IsConnected
        {
            get
            {
                // With no connection object, false is returned and the cache is left unchanged.
                // Otherwise ReadResolver gets the field by reference so it can store the current
                // state, and a true result leads to RunResolver.
                if (PostResolver() != null)
                {
                    if (ReadResolver(ref this._RecordPredicate, PostResolver().ReflectAuthentication(), "IsConnected"))
                        this.RunResolver();

                    return this._RecordPredicate;
                }

                return false;
            }
        }

        /// <summary>
        /// Reads the cache directly, so it can differ from IsConnected until that getter has run.
        /// </summary>
        public bool IsNotConnected { get => !this._RecordPredicate; }

        public long Quota
        {
            get
            {
                // The cache is set only inside IsConnected after PostResolver returned an object,
                // and that object stays cached, so Provider is reached without a null check.
                if (_RecordPredicate)
                {
                    return PostResolver().Provider.Quota;
                }

                return 0;
            }
        }

        public long Available
        {
            get
            {
                if (!_RecordPredicate)
                    return 0;

                return PostResolver().Provider.Available;
            }
        }

        public int PercentUsed
        {
            get
            {
                if (_RecordPredicate)
                {
                    // The Quota check avoids dividing by zero. With Quota 200 and Available 50,
                    // 50*100/200 = 25 in long arithmetic, so 75 is returned.
                    if (PostResolver().Provider.Quota > 0)
                        return (100 - (int)(PostResolver().Provider.Available * 100 / PostResolver().Provider.Quota));

                    return 0;
                }

                return 0;
            }
        }

        public bool IsQuotaAvailable
        {
            get
            {
                // && short-circuits, so Provider is read only after IsConnected has confirmed that
                // a connection object exists.
                return IsConnected && PostResolver().Provider.Quota > 0;
            }
        }

        DefinitionTokenizer PostResolver()
        {
            // A null result is not cached, so the lookup is retried on the next call. The update
            // subscription is made only on the call that first gets an object.
            if (wrapperPredicate == null)
            {
                wrapperPredicate = PredicateCandidateProperty.PublishConfig().EnableConfig(valuePredicate);

                if (wrapperPredicate != null)
                    wrapperPredicate.ConnectAuthentication(new BridgeObserverWriter(() => SetupResolver()) );

                return wrapperPredicate;
            }
            else
                return wrapperPredicate;
        }

        public InterceptorPredicate ConnectCommand
        {
            get
            {
                return _BridgePredicate ?? (_BridgePredicate = new InterceptorPredicate(ResetResolver, ConnectResolver));
            }
        }

        private async void ResetResolver(object obj)
        {
            // The flag is set and the label refreshed before the work starts. RemoveResolver is
            // called on the command after each change of the flag that ConnectResolver reads.
            this.definitionPredicate = true;
            WriteResolver<string>(() => this.ConnectLabel);

            _BridgePredicate.RemoveResolver();

            // Connect(true) runs on a thread-pool thread; once it finishes, the flag is cleared
            // and RunResolver is called.
            await Task.Run(InvokeResolver);

            this.definitionPredicate = false;

            _BridgePredicate.RemoveResolver();

            this.RunResolver();
        }

        private void SetupResolver() => this.RunResolver();
        internal List<ResolverModelConsumer> EnableResolver() => valuePredicate.ForgotServer();
        public MappingUtilsInstance(SerializerPredicate value) => this.valuePredicate = value;

        public void OrderResolver()
        {
            // Does nothing until PostResolver has created the connection object.
            if (wrapperPredicate != null) wrapperPredicate.InvokeAuthentication(new BridgeObserverWriter(SetupResolver));
        }

        bool ConnectResolver(object obj) => (!this.definitionPredicate);
        /// <summary>
        /// Returns null when no connection object can be obtained.
        /// </summary>
        ServerModelConsumer InvokeResolver() => PostResolver()?.Connect(true);
    }
}
