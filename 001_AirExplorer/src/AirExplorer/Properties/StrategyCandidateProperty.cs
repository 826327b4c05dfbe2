/*
 * Holds the application's settings in an XML store whose file name is the lower-cased result of
 * FacadeIdentifier.CreateStub() followed by ".xml". The constructor hands the store two callbacks.
 * FlushAuthentication supplies a built-in value for each known key, and MapAuthentication reacts
 * to keys the store reports as changed. Proxy keys re-run FacadeIdentifier.InitStub, and bandwidth
 * keys reapply the BandwidthScheduler limits. One shared instance is built by the static
 * initializer and returned by AddAuthentication.
 */
namespace AirExplorer.Properties {
    
    
    internal class StrategyCandidateProperty {
        /// <summary>
        /// Backing store for every setting, created in the constructor and read again by the
        /// LogFolder case of FlushAuthentication.
        /// </summary>
        public Renci.Instances.GlobalUtilsInstance _TokenizerTokenizer;
        
        public bool m_AdvisorTokenizer;
        public bool identifierTokenizer;
        
        public bool objectTokenizer;
        public bool paramsTokenizer;
        
        private static StrategyCandidateProperty CalculateAdvisableException;
        
        /// <summary>
        /// Returns the shared instance in m_SingletonTokenizer rather than building a new one, so
        /// every caller works against the same store.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static StrategyCandidateProperty AddAuthentication() {
			return m_SingletonTokenizer;
        }
        
        public StrategyCandidateProperty() {
			m_AdvisorTokenizer = false;
			objectTokenizer = false;
			paramsTokenizer = false;
            // The file name is the lower-cased CreateStub result with ".xml" appended, so a result
            // of "Name" gives "name.xml".
            this._TokenizerTokenizer = new Renci.Instances.GlobalUtilsInstance("", global::AirExplorer.Listeners.FacadeIdentifier.CreateStub().ToLower()+".xml");
            // Registers FlushAuthentication with the store as the callback that fills in a value
            // for a given key.
            this._TokenizerTokenizer.ValidateInvocation(new Renci.Instances.GlobalUtilsInstance.SerializerCandidateProperty(FlushAuthentication));
            // From here on, each PropertyChanged event the store raises reaches MapAuthentication
            // with the changed key.
            this._TokenizerTokenizer.PropertyChanged += new Renci.Instances.GlobalUtilsInstance.ComposerExpressionContainer(MapAuthentication);
        }
        
        private void MapAuthentication(object i, Renci.Schemes.RequestTokenizer reg) {
			// Each of the three proxy keys re-runs FacadeIdentifier.InitStub and returns before
			// the bandwidth checks are reached.
			if(reg.Key=="DefailtProxyAuth" || reg.Key =="ProxyUser" || reg.Key=="ProxyPass") {
				global::AirExplorer.Listeners.FacadeIdentifier.InitStub();
				return;
			}
			// All five bandwidth keys lead to the same ApplyLimits call, so limits and the
			// scheduler are reapplied together. Other keys are stored without any side effect.
			if(reg.Key=="EnableDownloadSpeedLimit") {
				global::Renci.Instances.BandwidthScheduler.GetInstance().ApplyLimits();
				return;
			}
			if(reg.Key=="DownloadSpeedLimit") {
				global::Renci.Instances.BandwidthScheduler.GetInstance().ApplyLimits();
				return;
			}
			if(reg.Key=="EnableUploadSpeedLimit") {
				global::Renci.Instances.BandwidthScheduler.GetInstance().ApplyLimits();
				return;
			}
			if(reg.Key=="UploadSpeedLimit") {
				global::Renci.Instances.BandwidthScheduler.GetInstance().ApplyLimits();
				return;
			}
			if(reg.Key=="EnableBandwidthScheduller") {
				global::Renci.Instances.BandwidthScheduler.GetInstance().ApplyLimits();
				return;
			}
        }
        
        /// <summary>
        /// Sets connection.Value from connection.Key. A key with no case leaves Value untouched.
        /// Every value is a fixed literal except Language and LogFolder, which are computed when
        /// the key is requested.
        /// </summary>
        private void FlushAuthentication(object reference, Renci.Writers.DefinitionObserverWriter connection) {
            switch(connection.Key) {
				case "Theme":
					{
						connection.Value="Auto";
						break;
					}
				case "Retries":
					{
						connection.Value=30;
						break;
					}
				case "Language":
					{
						// Takes the culture name current at the moment of the request, for example
						// "en-US", so it follows the machine rather than a fixed language.
						connection.Value=System.Globalization.CultureInfo.CurrentCulture.Name;
						break;
					}
				case "OnePanel":
					{
						connection.Value=false;
						break;
					}
				case "SaveLogs":
					{
						connection.Value=false;
						break;
					}
				case "LogFolder":
					{
						// Reads through the static singleton's store, so it needs
						// m_SingletonTokenizer to be assigned when this key is requested.
						connection.Value=m_SingletonTokenizer._TokenizerTokenizer.PopInvocation();
						break;
					}
				case "DetailedLog":
					{
						connection.Value=false;
						break;
					}
				case "ProxyUser":
					{
						connection.Value="";
						break;
					}
				case "ProxyPass":
					{
						connection.Value="";
						break;
					}
				case "DefailtProxyAuth":
					{
						connection.Value=true;
						break;
					}
				case "DeleteNoBin":
					{
						connection.Value=false;
						break;
					}
				case "CacheSearchs":
					{
						// An empty array, not null, so the value can be enumerated at once.
						connection.Value=new string[] {};
						break;
					}
				case "LastVersioncheck":
					{
						// DateTime.MinValue is turned into text using the current culture's date
						// format.
						connection.Value=System.DateTime.MinValue.ToString();
						break;
					}
				case "LocalTreeVisible":
					{
						connection.Value=true;
						break;
					}
				case "MinimizeToTray":
					{
						connection.Value=false;
						break;
					}
				case "ClearCompleted":
					{
						connection.Value=1;
						break;
					}
				case "ConcurrentUploads":
					{
						connection.Value=9;
						break;
					}
				case "ConcurrentDownloads":
					{
						connection.Value=9;
						break;
					}
				case "ConcurrentUploadsPerSite":
					{
						connection.Value=4;
						break;
					}
				case "ConcurrentDownloadsPerSite":
					{
						connection.Value=4;
						break;
					}
				case "SimultaneousDownloads":
					{
						connection.Value=2;
						break;
					}
				case "SimultaneousUploads":
					{
						connection.Value=2;
						break;
					}
				case "EnableCommandLine":
					{
						connection.Value=false;
						break;
					}
				case "CommandLinePassword":
					{
						connection.Value="";
						break;
					}
				case "ShowContextOnNewTab":
					{
						connection.Value=false;
						break;
					}
				case "DownloadSpeedLimit":
					{
						connection.Value=700;
						break;
					}
				case "UploadSpeedLimit":
					{
						connection.Value=700;
						break;
					}
				case "EnableParallelChunks":
					{
						connection.Value=false;
						break;
					}
				case "EnableDownloadSpeedLimit":
					{
						connection.Value=false;
						break;
					}
				case "EnableUploadSpeedLimit":
					{
						connection.Value=false;
						break;
					}
				case "EnableBandwidthScheduller":
					{
						connection.Value=false;
						break;
					}
			}
        }
        /// <summary>
        /// Built by the static initializer when the type is first used, and returned by
        /// AddAuthentication.
        /// </summary>
        static StrategyCandidateProperty m_SingletonTokenizer = new StrategyCandidateProperty();
        
        internal static bool ReadAdvisableException() {
            return (CalculateAdvisableException==null);
        }
    }
}
