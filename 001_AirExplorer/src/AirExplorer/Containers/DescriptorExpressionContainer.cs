using System;
using System.IO;
using System.Collections.Generic;
using AirExplorer.Items;
using AirExplorer.Roles;
using AirExplorer.Lists;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using CloudClient.Model;
using Renci.Common;
using Renci.Consumers;
using Renci.Writers;
using Renci.Instances;
using Renci.Schemes;

namespace AirExplorer.Containers {
	/// <summary>
	/// The SFTP account: it holds the connection settings and lazily opens one file-transfer
	/// connection and one command connection.
	/// </summary>
	class DescriptorExpressionContainer : MappingCode
	{
		string _PrinterDefinition;
		string m_AttrDefinition;
		string _ExceptionDefinition;
		int parserDefinition;
		string _MerchantDefinition;
		string m_GetterDefinition;

		MapUtilsWriter m_AuthenticationDefinition;
		HelperModelConsumer m_InvocationDefinition;

		string m_StructDefinition;

		internal string InsertMapper()
		{
			return this.m_StructDefinition;
		}

		public DescriptorExpressionContainer()
		{
			Name = "SFTP";
			this.TestMap(CloudSFTP.Properties.Resources.favicon_16_sftp);
			this.DeleteMap(CloudSFTP.Properties.Resources.favicon_32_sftp);
			this.GetMap(CloudSFTP.Properties.Resources.favicon_48_sftp);
			this.ComputeMap(CloudTypes.NAS);
		}

		private WorkerAttribute RegisterMapper()
		{
			List<ResolverUtilsWriter> validators = new List<ResolverUtilsWriter>();

			if (!string.IsNullOrEmpty(m_AttrDefinition))
				validators.Add(new InterpreterListenerFilter(_PrinterDefinition, m_AttrDefinition));

			// Key authentication is offered only when the key file exists locally, and the key
			// password is used only if one is set; a password and a key can both be offered.
			if (!string.IsNullOrEmpty(_MerchantDefinition) && File.Exists(_MerchantDefinition))
			{
				TestObserverSchema keyAuthentication;
				if (!string.IsNullOrEmpty(m_GetterDefinition))
					keyAuthentication = new TestObserverSchema(_MerchantDefinition, m_GetterDefinition);
				else
					keyAuthentication = new TestObserverSchema(_MerchantDefinition);

				TestObserverSchema[] keyAuthentications = new TestObserverSchema[] { keyAuthentication };

				validators.Add(new CandidateListenerFilter(_PrinterDefinition, keyAuthentications));
			}

			return new WorkerAttribute(_ExceptionDefinition, parserDefinition, _PrinterDefinition, validators.ToArray());
		}

		public MapUtilsWriter SelectMapper()
		{
			// A dropped connection is disposed and rebuilt on the next call rather than reused.
			if (m_AuthenticationDefinition != null)
			{
				if (!m_AuthenticationDefinition.IsConnected)
				{
					m_AuthenticationDefinition.Dispose();
					m_AuthenticationDefinition = null;
				}
				else
					return m_AuthenticationDefinition;
			}

			if (this.m_AuthenticationDefinition == null)
			{
				WorkerAttribute options = RegisterMapper();
				// Sets a timeout of 1 minute 25 seconds on the file-transfer connection only; the
				// command connection keeps the default.
				options.CalculateRole(new TimeSpan(0, 1, 25));
				this.m_AuthenticationDefinition = new MapUtilsWriter(options);
				this.m_AuthenticationDefinition.Connect();
			}
			return this.m_AuthenticationDefinition;
		}

		public HelperModelConsumer DefineMapper()
		{
			if (m_InvocationDefinition != null)
			{
				if (!m_InvocationDefinition.IsConnected)
				{
					m_InvocationDefinition.Dispose();
					m_InvocationDefinition = null;
				}
				else
					return m_InvocationDefinition;
			}

			if (this.m_InvocationDefinition == null)
			{
				WorkerAttribute options = RegisterMapper();
				this.m_InvocationDefinition = new HelperModelConsumer(options);
				this.m_InvocationDefinition.Connect();
			}
			return this.m_InvocationDefinition;
		}

		public override void InitBatchCreator(SerializerPredicate task)
		{
			RateList(task);

			_PrinterDefinition = AuthenticationInterpreterListener.CountSetter(task.FillServer(Name + ".Login", ""));
			m_AttrDefinition = AuthenticationInterpreterListener.CountSetter(task.FillServer(Name + ".Password", ""));
			_ExceptionDefinition = AuthenticationInterpreterListener.CountSetter(task.FillServer(Name + ".Server", ""));
			// The port defaults to 22; a stored value that is not a number makes int.Parse throw.
			parserDefinition = int.Parse(task.FillServer(Name + ".Port", "22"));
			_ExceptionDefinition = AuthenticationInterpreterListener.CountSetter(task.FillServer(Name + ".Server", ""));
			_MerchantDefinition = AuthenticationInterpreterListener.CountSetter(task.FillServer(Name + ".KeyFile", ""));
			m_GetterDefinition = AuthenticationInterpreterListener.CountSetter(task.FillServer(Name + ".PrivateKeyPassword", ""));
			m_StructDefinition = task.FillServer(Name + ".RootFolder", "/");

			// Values are saved back only when the dialog reports a change. The key password is not
			// saved here, although CloneMapper does save it.
			if (ContainerStrategy.ListStatus(ref _ExceptionDefinition, ref _PrinterDefinition, ref m_AttrDefinition, ref parserDefinition, ref _MerchantDefinition, ref m_GetterDefinition, ref m_StructDefinition))
			{
				if (m_AuthenticationDefinition != null)
				{
					m_AuthenticationDefinition.Dispose();
					m_AuthenticationDefinition = null;
				}
				if (m_InvocationDefinition != null)
				{
					m_InvocationDefinition.Dispose();
					m_InvocationDefinition = null;
				}
				RevertMap().PublishServer(this.Name + ".Login", AuthenticationInterpreterListener.ResolveSetter(_PrinterDefinition), false);
				RevertMap().PublishServer(this.Name + ".Password", AuthenticationInterpreterListener.ResolveSetter(m_AttrDefinition), false);
				RevertMap().PublishServer(this.Name + ".Server", AuthenticationInterpreterListener.ResolveSetter(_ExceptionDefinition), false);
				RevertMap().PublishServer(this.Name + ".KeyFile", AuthenticationInterpreterListener.ResolveSetter(_MerchantDefinition), false);
				RevertMap().PublishServer(this.Name + ".Port", parserDefinition.ToString(), false);
				RevertMap().PublishServer(this.Name + ".RootFolder", m_StructDefinition, false);
			}
		}

		internal override List<ResolverModelConsumer> PostBatchCreator(SerializerPredicate v)
		{
			return new List<ResolverModelConsumer>()			
			{
				new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Button, "Login parameters", "EDIT", null, v, InitBatchCreator),
			};
		}

		public override SerializerPredicate DisableBatchCreator()
		{
			RateList(new SerializerPredicate());

			RevertMap().Provider = Name;

			// New accounts start from empty settings; the account is named "login - server" only
			// after a successful connection.
			if ((bool)CustomizeBatchCreator(RevertMap()))
			{
				RevertMap().Name = _PrinterDefinition + " - " + _ExceptionDefinition;
				return RevertMap();
			}

			return null;
		}

		private bool CloneMapper()
		{
			try
			{
				// Settings are persisted only after SelectMapper has connected, so credentials
				// that fail are never stored.
				SelectMapper();

				RevertMap().PublishServer(this.Name + ".Login", AuthenticationInterpreterListener.ResolveSetter(_PrinterDefinition), false);
				RevertMap().PublishServer(this.Name + ".Password", AuthenticationInterpreterListener.ResolveSetter(m_AttrDefinition), false);
				RevertMap().PublishServer(this.Name + ".Server", AuthenticationInterpreterListener.ResolveSetter(_ExceptionDefinition), false);
				RevertMap().PublishServer(this.Name + ".KeyFile", AuthenticationInterpreterListener.ResolveSetter(_MerchantDefinition), false);
				RevertMap().PublishServer(this.Name + ".PrivateKeyPassword", AuthenticationInterpreterListener.ResolveSetter(m_GetterDefinition), false);
				RevertMap().PublishServer(this.Name + ".Port", parserDefinition.ToString(), false);
				RevertMap().PublishServer(this.Name + ".RootFolder", m_StructDefinition, false);

				return true;
			}
			catch (Exception ex)
			{
				Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.Normal, "SFTP connection error: " + ex.Message);
				return false;
			}
		}

		public override ServerModelConsumer CustomizeBatchCreator(SerializerPredicate first, bool removesecond = true)
		{
			RateList(first);

			this._PrinterDefinition = AuthenticationInterpreterListener.CountSetter(first.FillServer(this.Name + ".Login", ""));
			this.m_AttrDefinition = AuthenticationInterpreterListener.CountSetter(first.FillServer(this.Name + ".Password", ""));
			this._ExceptionDefinition = AuthenticationInterpreterListener.CountSetter(first.FillServer(this.Name + ".Server", ""));
			this.parserDefinition = Int32.Parse(first.FillServer(this.Name + ".Port", "22"));
			this._MerchantDefinition = AuthenticationInterpreterListener.CountSetter(first.FillServer(this.Name + ".KeyFile", ""));
			this.m_GetterDefinition = AuthenticationInterpreterListener.CountSetter(first.FillServer(this.Name + ".PrivateKeyPassword", ""));
			this.m_StructDefinition = first.FillServer(this.Name + ".RootFolder", "/");

			bool valid = false;

			// A connection is tried only when both the login and the server are set; otherwise the
			// user is prompted.
			if (this._PrinterDefinition.Length > 0 && this._ExceptionDefinition.Length > 0)
				valid = CloneMapper();

			if (!valid)
			{
				if (removesecond)
				{
					bool keyResult = ContainerStrategy.ListStatus(ref _ExceptionDefinition, ref _PrinterDefinition, ref m_AttrDefinition, ref parserDefinition, ref _MerchantDefinition, ref m_GetterDefinition, ref m_StructDefinition);
					// If the prompt is confirmed, the edited values are tried once more; a refusal
					// returns false.
					return keyResult ? (ServerModelConsumer)CloneMapper() : keyResult;
				}

				// When prompting is turned off, an invalid login returns a SessionExpiredError
				// result instead of showing the dialog.
				return new SessionExpiredError();
			}

			return true;
		}

		public override bool ChangeBatchCreator()
		{
			try
			{
				_ConsumerCode = new List<AccountTokenList>();
				this.PopBatchCreator();

				// The root is built from the configured root folder, which defaults to "/".
				// PopBatchCreator's result is ignored, so a failed quota read does not block the
				// tree from loading.
				ConsumerDefinition locFolder = new ConsumerDefinition(m_StructDefinition, null, this);
				if (!(bool)locFolder.Refresh())
					return false;

				_ConsumerCode.Add(locFolder);

				return true;
			}
			catch (System.InvalidProgramException ex)
			{
				// InvalidProgramException is rethrown, while every other error leaves
				// _ConsumerCode null and returns false.
				throw ex;
			}
			catch
			{
				_ConsumerCode = null;
				return false;
			}
		}

		public override bool PopBatchCreator()
		{
			try
			{
				// This uses the existing connection field directly, so if no connection has been
				// opened yet the call throws and false is returned.
				ProcError locStatus = m_AuthenticationDefinition.SetupBatchReader("/");

				// Block counts times block size give bytes, for example 1000 blocks of 4096 bytes
				// give 4,096,000.
				Quota = (long)(locStatus.CheckInstance() * locStatus.CancelInstance());
				Available = (long)(locStatus.RevertInstance() * locStatus.CancelInstance());
			}
			catch
			{
				return false;
			}

			return true;
		}

		public override bool TestBatchCreator(CloudFeatures key)
		{
			switch (key)
			{
				case CloudFeatures.OpenFileInBrowser:
				case CloudFeatures.ContinueUpload:
				case CloudFeatures.ShowSizeInFolders:
				case CloudFeatures.CreateSharedLink:
					return false;
				case CloudFeatures.PlayVideo:
				case CloudFeatures.ContinueDownload:
				case CloudFeatures.EditParameters:
					return true;
				default:
					return false;
			}
		}
	}
}
