/*
 * Provides thread helpers and two ways of copying a remote item into a local stream from a start
 * offset. Before either copy starts, a local FileStream is moved to that offset and cut back to
 * it. PageErrorDic hands the whole transfer to one asynchronous call with completion and progress
 * callbacks. AuthenticationModelConsumer chains 4096-byte asynchronous reads, and each read is
 * watched by a 160-second wait. Both report progress through ConnectBatchProxy and finish with
 * CallBatchProxy. ViewBatchCreator must run first, because Cancel and the callbacks use the state
 * it sets.
 */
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
            // A background thread does not keep the process alive once all foreground threads have
            // ended.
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

            // The work item's state argument is ignored, and the action runs on a pool thread.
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

        /// <summary>
        /// Holds the result of the transfer call, so that PrepareMapper and Cancel act on the same
        /// operation.
        /// </summary>
        private IAsyncResult m_DicDefinition;

        /// <summary>
        /// Holds the absolute position, which is the start offset plus the byte count from the last
        /// progress report.
        /// </summary>
        private long _PrototypeDefinition;
        /// <summary>
        /// Holds the total size taken from the item's Size, which is sent with every progress
        /// report.
        /// </summary>
        private long serviceDefinition;
        #endregion
        #region Constructors

        public PageErrorDic( AirExplorer.Lists.MapperCode def ) {
            this.iteratorDefinition = def;
        }
        #endregion
        #region StatusPredicate

        /// <summary>
        /// Returns true as soon as the transfer call is issued, and the outcome arrives later
        /// through PrepareMapper.
        /// </summary>
        public override bool ViewBatchCreator( Stream asset, long mean_caller ) {

            _ServerPredicate = mean_caller;

            _PrototypeDefinition = this._ServerPredicate;
            resolverPredicate = asset;

            serviceDefinition = iteratorDefinition.Size;

            // Seeking keeps the bytes before the offset, so new data is appended after them.
            if( _ServerPredicate > 0 &&
                resolverPredicate is FileStream ) {
                // Seek in the file stream.
                resolverPredicate.Seek( _ServerPredicate, SeekOrigin.Begin );
            }

            // Setting the length ensures that potentially previously downloaded data is discarded.
            if( resolverPredicate is FileStream && resolverPredicate.Length > _ServerPredicate ) {
                // For example, with a 5000-byte local file and an offset of 3000, the file is cut
                // to 3000 bytes.
                resolverPredicate.SetLength( _ServerPredicate );
            }

            var t = ( iteratorDefinition.SetupMap() as AirExplorer.Containers.DescriptorExpressionContainer ).SelectMapper();

            // The start offset is also passed as the last argument.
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

            // The operation is ended through the stored result, and any exception, including one
            // from ending it, is reported as the error with cancelled false.
            try {
                ( iteratorDefinition.SetupMap() as AirExplorer.Containers.DescriptorExpressionContainer ).SelectMapper().PublishBatchParameter( m_DicDefinition );
                // When IncludeWatcher returns true, completion is reported as cancelled with no
                // error.
                if( ( setup as AirExplorer.Services.SingletonError ).IncludeWatcher() ) {
                    CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( null, true, this ) );
                } else {
                    CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( null, false, this ) );
                }
            } catch( Exception ex ) {
                CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( ex, false, this ) );
            }
        }

        /// <summary>
        /// This relies on m_DicDefinition, which exists only after ViewBatchCreator has run.
        /// </summary>
        public override void Cancel() {
            ( this.m_DicDefinition as AirExplorer.Services.SingletonError ).PrintWatcher( true );
        }

        private void LoginMapper( UInt64 idx_first ) {
            // For example, with an offset of 1000 and 500 reported bytes, the position becomes
            // 1500, and the event carries 1500, the total size and 500.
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
        /// <summary>
        /// Holds the remote read stream, which is null once it has been closed at the end, on error
        /// or on cancel.
        /// </summary>
        private Renci.Writers.ListUtilsWriter _RulesDefinition;
        /// <summary>
        /// Holds the buffer that every read reuses, so each write copies only the first v bytes.
        /// </summary>
        protected byte[] mappingDefinition;
        /// <summary>
        /// Holds the absolute position, which starts at the offset.
        /// </summary>
        protected long containerDefinition;
        /// <summary>
        /// Holds the number of bytes read since this start.
        /// </summary>
        protected long _ComposerDefinition;
        /// <summary>
        /// Holds the cancel flag, which Cancel sets and QueryMapper checks before each EndRead.
        /// </summary>
        protected bool visitorDefinition;
        /// <summary>
        /// Holds the total size, which is the remote Length or otherwise the item's Size.
        /// </summary>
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

                // The remote stream is opened here and positioned at the offset when the offset is
                // above zero.
                this._RulesDefinition = t.AwakeBatchParameter( contextDefinition.Id );
                if( maphigh > 0 ) {
                    this._RulesDefinition.Position = maphigh;
                }

                this.mappingDefinition = new byte[4096];
                this.containerDefinition = 0L;
                this._ComposerDefinition = 0L;
                this.visitorDefinition = false;
                // For example, with an offset of 8192 and a first read of 4096 bytes, the position
                // goes from 8192 to 12288 while the session count is 4096.
                this.containerDefinition += this._ServerPredicate;


                try {
                    this.m_ConfigurationDefinition = this._RulesDefinition.Length;

                } catch {
                    // The length may not be available; the item size is used instead.
                }

                // This value stays 0 if Length threw on the first call or returned 0, so the
                // item's Size is used instead.
                if( this.m_ConfigurationDefinition == 0 ) {
                    this.m_ConfigurationDefinition = this.contextDefinition.Size;
                }

                if( this._ServerPredicate > 0 &&
                    this.resolverPredicate is FileStream ) {
                    // Seek in the file stream.                                                                                                                       
                    this.resolverPredicate.Seek( this._ServerPredicate, SeekOrigin.Begin );
                }

                // Setting the length ensures that potentially previously downloaded data is discarded.
                if( this.resolverPredicate is FileStream && this.resolverPredicate.Length > this._ServerPredicate ) {
                    this.resolverPredicate.SetLength( this._ServerPredicate );
                }

                // The read completes into QueryMapper, and its wait handle is watched once for
                // 160000 ms, with AssetMapper getting the remote stream as state.
                ThreadPool.RegisterWaitForSingleObject( this._RulesDefinition.BeginRead( this.mappingDefinition, 0, this.mappingDefinition.Length, this.QueryMapper, null ).AsyncWaitHandle, this.AssetMapper, this._RulesDefinition, 160000, true );

                return true;

            } catch {
                throw;
            }
        }

        /// <summary>
        /// Called when [item downloaded].
        /// </summary>
        /// <param name="result">The async.</param>
        private void QueryMapper( IAsyncResult result ) {

            try {

                if( !this.visitorDefinition ) {

                    // EndRead is reached only when no cancel is pending, so a cancel takes effect
                    // after the read in flight completes.
                    int v = this._RulesDefinition.EndRead( result );

                    this.containerDefinition += v;
                    this._ComposerDefinition += v;

                    // The progress event is raised before the bytes are written to the local
                    // stream.
                    ConnectBatchProxy( this, new CustomerSchema( this.containerDefinition, this.m_ConfigurationDefinition, this._ComposerDefinition ) );
                    this.resolverPredicate.Write( this.mappingDefinition, 0, v );

                    PostBatchProxy( v );

                    // A read of 0 bytes marks the end of the remote data; any larger read starts
                    // the next read with the same timeout.
                    if( v > 0 ) {
                        ThreadPool.RegisterWaitForSingleObject( this._RulesDefinition.BeginRead( this.mappingDefinition, 0, this.mappingDefinition.Length, this.QueryMapper, null ).AsyncWaitHandle, this.AssetMapper, this._RulesDefinition, 160000, true );
                    } else {

                        // Ended
                        this._RulesDefinition.Close();
                        this._RulesDefinition = null;

                        // The end of data is reported with no error and not cancelled.
                        RestartMapper();
                    }

                    return;
                }

                // A pending cancel skips EndRead and closes the remote stream.
                InstantiateMapper();
            } catch( Exception ex ) {

                // Any failure in reading, writing or reporting ends here as an error completion.
                LogoutMapper( ex );
            }
        }

        protected void RestartMapper() {
            CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( null, false, this ) );
        }

        private void AssetMapper( object init, bool requiresattr ) {
            // The flag is RegisterWaitForSingleObject's timedOut argument, so the remote stream is
            // closed only when a read did not finish within 160 seconds.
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

            // The completion reports whether a cancel had been requested, and then the flag is
            // cleared.
            CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( ex, this.visitorDefinition, this ) );
            this.visitorDefinition = false;
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public override void Cancel() {
            // This only sets the flag, which QueryMapper acts on at the next read completion.
            this.visitorDefinition = true;
        }

        /// <summary>
        /// Handles a cancelled download.
        /// </summary>
        private void InstantiateMapper() {
            try {
                if( this._RulesDefinition != null ) {
                    this.visitorDefinition = true;
                    this._RulesDefinition.Close();
                    this._RulesDefinition = null;
                }
            } catch( Exception ex ) {
                // Only these three exception types are rethrown, and other close failures are
                // ignored.
                if( ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException ) {
                    throw;
                }
            }

            // The completion reports cancelled only if the flag was set, either here or by Cancel
            // earlier.
            CallBatchProxy( new System.ComponentModel.AsyncCompletedEventArgs( null, this.visitorDefinition, this ) );
        }
        #endregion
    }
}
#endregion

