using System;
using System.IO;
using System.Threading;

using Renci.Instances;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Dictionaries;

namespace Renci.Instances {
    /// <summary>
    /// Threading helpers.
    /// </summary>
    internal static class SchemaUtilsInstance {

        #region Public Methods

        /// <summary>
        /// Suspends the current thread.
        /// </summary>
        /// <param name="next_config">The number of milliseconds to sleep.</param>
        public static void RateMapper( int next_config ) {
            Thread.Sleep( next_config );
        }

        /// <summary>
        /// Executes the action in a new thread.
        /// </summary>
        /// <param name="spec">The spec.</param>
        /// <exception cref="System.ArgumentNullException">action</exception>
        public static void ConcatMapper( Action spec ) {
            if( spec == null ) {
                throw new ArgumentNullException( "action" );
            }

            var thread = new Thread( () => spec() );
            // A background thread does not keep the process alive after the main threads exit.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Execute an action in a thread pooled thread.
        /// </summary>
        /// <param name="setup">The initial.</param>
        /// <exception cref="ArgumentNullException">action</exception>
        public static void PushMapper( Action setup ) {

            if( setup == null ) {
                throw new ArgumentNullException( "action" );
            }

            ThreadPool.QueueUserWorkItem( ( o ) => setup() );
        }
        #endregion
    }
}

namespace AirExplorer.Dictionaries {
    /// <summary>
    /// Class for download a remote object to a local stream using an asynchronous transfer.
    /// </summary>
    internal class PageErrorDic : Renci.Instances.StatusPredicate {

        #region Private Dataset

        private AirExplorer.Lists.MapperCode iteratorDefinition;

        private IAsyncResult m_DicDefinition;

        private long _PrototypeDefinition;
        private long serviceDefinition;
        #endregion
        #region Constructors

        public PageErrorDic( AirExplorer.Lists.MapperCode def ) {
            this.iteratorDefinition = def;
        }
        #endregion
        #region StatusPredicate

        public override bool ViewBatchCreator( Stream asset, long mean_caller ) {

            _ServerPredicate = mean_caller;

            _PrototypeDefinition = this._ServerPredicate;
            resolverPredicate = asset;

            serviceDefinition = iteratorDefinition.Size;

            if( _ServerPredicate > 0 &&
                resolverPredicate is FileStream ) {
                // Seek in the file stream.
                resolverPredicate.Seek( _ServerPredicate, SeekOrigin.Begin );
            }

            // Setting the length ensures that potentially previously downloaded data is discarded.
            if( resolverPredicate is FileStream && resolverPredicate.Length > _ServerPredicate ) {
                resolverPredicate.SetLength( _ServerPredicate );
            }

            var t = ( iteratorDefinition.SetupMap() as AirExplorer.Containers.DescriptorExpressionContainer ).SelectMapper();

            // The resume offset is passed to the transfer as well, and the target stream has
            // already been positioned at it.
            this.m_DicDefinition = t.CallBatchParameter(
                iteratorDefinition.Id,                  // full path for the file
                asset,                                  // the file stream.
                this.PrepareMapper,                     // the async callback
                null,                                   // the async state
                this.LoginMapper,       // the progress callback
                mean_caller );

            return true;
        }

        /// <summary>
        /// Called when the transfer completes.
        /// </summary>
        /// <param name="setup">The i.</param>
        private void PrepareMapper( IAsyncResult setup ) {

            try {
                ( iteratorDefinition.SetupMap() as AirExplorer.Containers.DescriptorExpressionContainer ).SelectMapper().PublishBatchParameter( m_DicDefinition );
                // The completion is reported as cancelled when IncludeWatcher returns true.
                if( ( setup as AirExplorer.Services.SingletonError ).IncludeWatcher() ) {
                    CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( null, true, this ) );
                } else {
                    CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( null, false, this ) );
                }
            } catch( Exception ex ) {
                CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( ex, false, this ) );
            }
        }

        public override void Cancel() {
            ( this.m_DicDefinition as AirExplorer.Services.SingletonError ).PrintWatcher( true );
        }

        private void LoginMapper( UInt64 idx_first ) {
            // Progress adds the resume offset to the bytes transferred so far. For example, offset
            // 1000 and 500 transferred reports 1500 of the item size.
            _PrototypeDefinition = this._ServerPredicate + ( long )idx_first;
            ConnectBatchProxy( this, new CustomerSchema( _PrototypeDefinition, serviceDefinition, ( long )idx_first ) );
        }
        #endregion
    }
}

#region Consumer
namespace Renci.Consumers {


    /// <summary>
    /// Class for download a remote object to a local stream.
    /// </summary>
    internal class AuthenticationModelConsumer : Renci.Instances.StatusPredicate {

        #region Private Dataset
        private AirExplorer.Lists.MapperCode contextDefinition;
        private Renci.Writers.ListUtilsWriter _RulesDefinition;
        protected byte[] mappingDefinition;
        protected long containerDefinition;
        protected long _ComposerDefinition;
        protected bool visitorDefinition;
        protected long m_ConfigurationDefinition;
        #endregion
        #region Constructors

        public AuthenticationModelConsumer( AirExplorer.Lists.MapperCode def ) {
            this.contextDefinition = def;
        }
        #endregion
        #region StatusPredicate
        public override bool ViewBatchCreator( Stream i, long maphigh ) {

            try {

                this._ServerPredicate = maphigh;
                resolverPredicate = i;

                var t = ( contextDefinition.SetupMap() as AirExplorer.Containers.DescriptorExpressionContainer ).SelectMapper();

                this._RulesDefinition = t.AwakeBatchParameter( contextDefinition.Id );
                if( maphigh > 0 ) {
                    // The remote stream is positioned at the offset so the download continues
                    // where the local data ends.
                    this._RulesDefinition.Position = maphigh;
                }

                this.mappingDefinition = new byte[4096];
                this.containerDefinition = 0L;
                this._ComposerDefinition = 0L;
                this.visitorDefinition = false;
                // The running total starts at the resume offset while the session count starts at
                // 0. For example, resuming at 1000 and reading one 4096-byte chunk reports 5096
                // total and 4096 for the session.
                this.containerDefinition += this._ServerPredicate;


                try {
                    this.m_ConfigurationDefinition = this._RulesDefinition.Length;

                } catch {
                    // The length may not be available; the item size is used instead.
                }

                // A length of 0, or one that threw, falls back to the item size.
                if( this.m_ConfigurationDefinition == 0 ) {
                    this.m_ConfigurationDefinition = this.contextDefinition.Size;
                }

                // Only a FileStream is positioned at the offset; any other stream is written at
                // its current position.
                if( this._ServerPredicate > 0 &&
                    this.resolverPredicate is FileStream ) {
                    // Seek in the file stream.                                                                                                                       
                    this.resolverPredicate.Seek( this._ServerPredicate, SeekOrigin.Begin );
                }

                // Setting the length ensures that potentially previously downloaded data is discarded.
                if( this.resolverPredicate is FileStream && this.resolverPredicate.Length > this._ServerPredicate ) {
                    // This truncation runs after the seek, so bytes beyond the offset left by an
                    // earlier attempt are dropped rather than kept after the new data.
                    this.resolverPredicate.SetLength( this._ServerPredicate );
                }

                // Each read is watched for 160000 ms (160 s). The wait runs once, and on time-out
                // AssetMapper closes the source stream; nothing else in this class handles the
                // time-out.
                ThreadPool.RegisterWaitForSingleObject( this._RulesDefinition.BeginRead( this.mappingDefinition, 0, this.mappingDefinition.Length, this.QueryMapper, null ).AsyncWaitHandle, this.AssetMapper, this._RulesDefinition, 160000, true );

                return true;

            } catch {
                // Setup failures propagate to the caller and do not raise the completion event.
                throw;
            }
        }

        /// <summary>
        /// Called when [item downloaded].
        /// </summary>
        /// <param name="result">The async.</param>
        private void QueryMapper( IAsyncResult result ) {

            try {

                // Cancel only sets this flag, so a read already in flight still completes. Its
                // chunk is then dropped, not written, and the download ends as cancelled.
                if( !this.visitorDefinition ) {

                    int v = this._RulesDefinition.EndRead( result );

                    this.containerDefinition += v;
                    this._ComposerDefinition += v;

                    // Progress is reported before the chunk is written. The first value is the
                    // total including the resume offset, then the expected length, then the bytes
                    // read in this session.
                    ConnectBatchProxy( this, new CustomerSchema( this.containerDefinition, this.m_ConfigurationDefinition, this._ComposerDefinition ) );
                    this.resolverPredicate.Write( this.mappingDefinition, 0, v );

                    // A final call with v = 0 happens at the end of the stream.
                    PostBatchProxy( v );

                    // A zero-byte read marks the end of the source. Any positive count queues the
                    // next read into the same buffer, and it starts only after this chunk has been
                    // written.
                    if( v > 0 ) {
                        ThreadPool.RegisterWaitForSingleObject( this._RulesDefinition.BeginRead( this.mappingDefinition, 0, this.mappingDefinition.Length, this.QueryMapper, null ).AsyncWaitHandle, this.AssetMapper, this._RulesDefinition, 160000, true );
                    } else {

                        // Ended
                        this._RulesDefinition.Close();
                        // Nulled so that LogoutMapper and InstantiateMapper do not close it a
                        // second time.
                        this._RulesDefinition = null;

                        RestartMapper();
                    }

                    return;
                }

                InstantiateMapper();
            } catch( Exception ex ) {

                LogoutMapper( ex );
            }
        }

        protected void RestartMapper() {
            CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( null, false, this ) );
        }

        /// <summary>
        /// The flag is true only when the wait timed out. Errors while closing are ignored, because
        /// the stream may already be closed by the completion path.
        /// </summary>
        private void AssetMapper( object init, bool requiresattr ) {
            if( requiresattr ) {
                var stream = init as Stream;

                try {
                    if( stream != null ) {
                        stream.Close();
                    }
                } catch {

                }
            }
        }

        /// <summary>
        /// Handles a download exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        protected void LogoutMapper( Exception ex ) {

            try {
                if( this._RulesDefinition != null ) {
                    this._RulesDefinition.Close();
                    this._RulesDefinition = null;
                }
            } catch {

            }

            // The cancelled state is reported together with the error and then cleared.
            CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( ex, this.visitorDefinition, this ) );
            this.visitorDefinition = false;
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public override void Cancel() {
            this.visitorDefinition = true;
        }

        /// <summary>
        /// Handles a cancelled download.
        /// </summary>
        private void InstantiateMapper() {
            try {
                if( this._RulesDefinition != null ) {
                    // Set before closing so the completion below reports the download as
                    // cancelled.
                    this.visitorDefinition = true;
                    this._RulesDefinition.Close();
                    this._RulesDefinition = null;
                }
            } catch( Exception ex ) {
                // Only these critical exceptions escape; any other close failure is ignored, so
                // completion is still reported.
                if( ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException ) {
                    throw;
                }
            }

            CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( null, this.visitorDefinition, this ) );
        }
        #endregion
    }
}
#endregion

namespace AirExplorer.Serialization {

    using Renci.Instances;

    internal class EventDefinition : AirExplorer.Lists.MapperCode {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventDefinition" /> class.
        /// </summary>
        /// <param name="first">The item.</param>
        /// <param name="token">The parent.</param>
        public EventDefinition( Renci.Consumers.ProcessorModelConsumer first, AirExplorer.Lists.AccountTokenList token ) {
            _ServiceCode = token;
            CalculateMap( token.Id );

            EnableMap( token.SetupMap() );

            this.CompareMapper( first );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventDefinition"/> class.
        /// </summary>
        /// <param name="spec">The registered source.</param>
        /// <param name="cont">The cont.</param>
        public EventDefinition( Renci.Consumers.ProcessorModelConsumer spec, AirExplorer.Containers.DescriptorExpressionContainer cont ) {
            _ServiceCode = null;
            this.EnableMap( cont );

            this.CompareMapper( spec );
        }

        /// <summary>
        /// Gets the full path.
        /// </summary>
        /// <value>
        /// The full path.
        /// </value>
        override public string OrderBatchCreator() {
            // The parent is built lazily, only when it is missing and AwakeMap has a value.
            if( _ServiceCode == null && AwakeMap() != null ) {
                _ServiceCode = new ConsumerDefinition( AwakeMap(), ( AirExplorer.Containers.DescriptorExpressionContainer )this.SetupMap() );
            }

            // The path is the parent path plus "/" plus the name. For example, a parent "/docs"
            // and the name "a.txt" give "/docs/a.txt". An item without a parent named "/" gives an
            // empty path.
            if( _ServiceCode != null ) {
                return _ServiceCode.OrderBatchCreator() + "/" + this.Name;
            } else if( this.Name != "/" ) {
                return this.Name;
            } else {
                return "";
            }
        }

        private void CompareMapper( Renci.Consumers.ProcessorModelConsumer res ) {
            this.Name = res.CancelBatchFilter;

            RemoveMock( res.SortBatchError() );
            CheckMock( res.SortBatchError() );
            this.Size = res.FlushBatchError();
            this.Id = res.LogoutBatchError();
        }

        /// <summary>
        /// Renames the specified new name.
        /// </summary>
        /// <param name="newName">The new name.</param>
        /// <returns></returns>
        public override Renci.Consumers.ServerModelConsumer Rename( string newName ) {
            if( _ServiceCode != null ) {
                try {
                    string newPath = this.Id;
                    // Keeps the directory part of the Id and replaces the last segment. For
                    // example, "/a/b.txt" renamed to "c.txt" becomes "/a/c.txt". An Id with no "/"
                    // makes Substring throw, and that error is returned as an error item.
                    newPath = newPath.Substring( 0, newPath.LastIndexOf( "/" ) ) + "/" + newName;
                    ( ( AirExplorer.Containers.DescriptorExpressionContainer )this.SetupMap() ).SelectMapper().SearchBatchError( Id, newPath );

                    // Name and Id change only after the server rename succeeds.
                    this.Name = newName;
                    this.Id = newPath;
                    return true;
                } catch( Exception ex ) {
                    return new AirExplorer.Items.SerializerWrapperItem( ex.Message );
                }
            } else {
                // An item without a parent is never renamed.
                return false;
            }
        }

        public override bool ValidateBatchCreator( DateTime info, DateTime token ) {
            try {
                return false;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        /// <returns></returns>
        public override Renci.Consumers.ServerModelConsumer Delete() {
            if( _ServiceCode != null ) {
                try {
                    // Delete the remote item.
                    ( ( AirExplorer.Containers.DescriptorExpressionContainer )this.SetupMap() ).SelectMapper().MapBatchParameter( Id );

                    // Remove the item from the parent's file list.
                    if( _ServiceCode != null && _ServiceCode.Files != null ) {
                        _ServiceCode.Files.Remove( this );
                    }

                    return true;

                } catch( Exception ex ) {
                    return new AirExplorer.Items.SerializerWrapperItem( ex.Message );
                }
            } else {
                return false;
            }
        }

        public override Renci.Consumers.ServerModelConsumer GetBatchCreator( AirExplorer.Lists.AccountTokenList v ) {
            if( _ServiceCode != null ) {

                // Does nothing in case of same value.
                if( v == PostMap() ) {
                    return false;
                }

                try {
                    // The moved path is the destination Id plus "/" plus the name.
                    string newPath = v.Id + "/" + Name;
                    ( ( AirExplorer.Containers.DescriptorExpressionContainer )this.SetupMap() ).SelectMapper().SearchBatchError( Id, newPath );
                    this.Id = newPath;

                    // Remove the item from the old parent's file list.
                    if( _ServiceCode != null && _ServiceCode.Files != null ) {
                        _ServiceCode.Files.Remove( this );
                    }

                    // The parent links change only after the server move has succeeded.
                    _ServiceCode = v;
                    this.CalculateMap( v.Id );

                    if( v.Files != null ) {
                        v.Files.Add( this );
                    }

                    return true;

                } catch( Exception ex ) {
                    return new AirExplorer.Items.SerializerWrapperItem( ex.Message );
                }
            } else {
                return false;
            }
        }

        /// <summary>
        /// Copies the specified destination.
        /// </summary>
        /// <param name="destination">The destination.</param>
        /// <returns></returns>
        public override Renci.Consumers.ServerModelConsumer Copy( AirExplorer.Lists.AccountTokenList destination ) {
            // Runs "cp" with both paths quoted as single shell arguments. Unlike Rename and
            // Delete, a failure here throws instead of returning an error item.
            Renci.Instances.ClassUtilsInstance process = ( ( AirExplorer.Containers.DescriptorExpressionContainer )this.SetupMap() ).DefineMapper().CallRegistry( "cp " + QuoteShellArgument( this.Id ) + " " + QuoteShellArgument( destination.Id ) );
            bool f = process.OrderRegistry() == 0;
            if( !f ) {
                // A non-zero exit code is treated as failure, and the message comes from the
                // process error output.
                throw new Exception( process.Error );
            }
            // The destination is refreshed so its listing includes the copy.
            destination.Refresh();

            return f;
        }

        /// <summary>
        /// Quotes a value as a single shell argument.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string QuoteShellArgument( string value ) {
            // Wraps the value in single quotes and replaces each embedded quote with '\''. For
            // example, it's becomes 'it'\''s', and null becomes ''.
            return "'" + ( value ?? "" ).Replace( "'", "'\\''" ) + "'";
        }

        /// <summary>
        /// Creates a stream object reader
        /// </summary>
        /// <returns></returns>
        public override StatusPredicate WriteBatchCreator( ref string value ) {
            // A non-zero result selects the chunked reader with its own time-out; zero selects the
            // asynchronous transfer with a progress callback.
            if( AirExplorer.Licensing.SchemaAdvisor.RegisterReader().InitReader() != 0 ) {
                return new Renci.Consumers.AuthenticationModelConsumer( this );
            } else {
                return new AirExplorer.Dictionaries.PageErrorDic( this );
            }
        }

        public override byte[] SelectBatchCreator() {

            return null;
        }

        public override void FindBatchCreator() {

        }

        public override string VisitBatchCreator() {
            return AuthenticationInterpreterListener.PrepareProducer( this );
        }

        public override string CancelBatchCreator() {
            return "";
        }

        internal void CallMapper() {
            CalculateMap( PostMap().Id );
            // The parent Id and the name are joined with no separator added.
            Id = PostMap().Id + Name;
        }
    }
}
