using System;
using System.Collections.Generic;
using AirExplorer.Lists;
using AirExplorer.Serialization;
using AirExplorer.Containers;
using Renci.Writers;
using Renci.Consumers;
using Renci.Common;
using AirExplorer.Items;

namespace Renci.Instances 
{
	/// <summary>
	/// A folder on the SFTP server; its Id is the remote path and _ServiceCode is the parent
	/// folder, null for the root.
	/// </summary>
	class ConsumerDefinition : AccountTokenList
	{
		public ConsumerDefinition(string spec, string vis, DescriptorExpressionContainer @field)
		{
			_ServiceCode = null;
				
			this.EnableMap(@field);
			this.Id = spec;

			// When the path equals the configured root folder, this node becomes the tree root
			// with no parent id, zero size and the display name "ROOT".
			if (this.Id == ((SetupMap() as DescriptorExpressionContainer).InsertMapper()))
			{
				this.CalculateMap(null);
				this.Size = 0;
				this.RemoveMock(DateTime.Now);
				this.CheckMock(DateTime.Now);
				this.Name = "ROOT";
			}
		}
		public ConsumerDefinition(string key, DescriptorExpressionContainer cust) 
		{
			_ServiceCode = null;
				
			EnableMap(cust);
			this.Id = key;
			this.Refresh(); 
		} 

		/// <summary>
		/// Builds a child folder from a listing entry; the parent must be a ConsumerDefinition
		/// because its container is read through a cast.
		/// </summary>
		public ConsumerDefinition(ProcessorModelConsumer res, AccountTokenList connection) 
		{ 
			_ServiceCode = connection; 

			this.CalculateMap(connection.Id); 
			this.EnableMap(((ConsumerDefinition)connection).SetupMap());
			this.IncludeMapper (res); 
		}

		public override string OrderBatchCreator()
		{
			// A folder created from a path alone has no parent object, so one is rebuilt from the
			// stored parent id before the path is composed.
			if (this._ServiceCode == null && this.AwakeMap() != null)
				this._ServiceCode = new ConsumerDefinition(this.AwakeMap(), (DescriptorExpressionContainer)this.SetupMap());

			if (this._ServiceCode != null){
				// Paths are built recursively from the root, for example "" + "/" + "docs" gives
				// "/docs"; a root named "/" contributes nothing.
				return this._ServiceCode.OrderBatchCreator() + "/" + Name;
			}else{
				if (this.Name == "/"){
					return "";
				}else{
					return this.Name;
				}
			}
		} 

		private void IncludeMapper(ProcessorModelConsumer key) {
			// The root keeps an empty name so that composed child paths do not repeat it.
			if (this.Id == ((SetupMap() as DescriptorExpressionContainer).InsertMapper()))
			{
				this.CalculateMap(null);
				this.Size = 0;
				this.RemoveMock(DateTime.Now);
				this.CheckMock(DateTime.Now);
				this.Name = "";
			}
			else
			{
				this.Name = key.CancelBatchFilter;
				this.RemoveMock(key.SortBatchError());
				this.CheckMock(key.SortBatchError());
				this.Size = key.FlushBatchError();
				this.Id = key.LogoutBatchError();
			}
		}

		public override ServerModelConsumer Refresh()
		{
			try
			{
				lock (this)
				{
					List<MapperCode> locFiles = new List<MapperCode>();
					List<AccountTokenList> locDirs = new List<AccountTokenList>();
					// Rebuilds both child lists from a fresh listing under a lock on the folder,
					// so concurrent refreshes do not interleave their results.
					foreach (ProcessorModelConsumer dRemote in (this.SetupMap() as DescriptorExpressionContainer).SelectMapper().CollectBatchParameter(Id, null))
					{
						// The listing includes the current and parent directory entries, which
						// would otherwise show up as subfolders and recurse back on themselves.
						if (dRemote.CancelBatchFilter == "." || dRemote.CancelBatchFilter == "..")
							continue;

						if (dRemote.ReadBatchError())
						{
							ConsumerDefinition locDir = new ConsumerDefinition(dRemote, this);
							locDirs.Add(locDir);
						}
						else
						{
							EventDefinition locFile = new EventDefinition(dRemote, this);
							locFiles.Add(locFile);
						}
					}

					NewMap(locDirs);
					this.RegisterMap(locFiles);
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and returned as an error result instead of being thrown, so
				// callers can test the result as a bool.
				AirExplorer.Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Status, "Error refreshing SFTP folder " + (this.Name ?? "") + ": " + ex.Message);
				return new SerializerWrapperItem(ex.Message);
			}
			return true;
		}

		/// <summary>
		/// Recomputes the Id from the parent after a rename or move, then walks every file and
		/// subfolder so that the whole subtree picks up the new prefix.
		/// </summary>
		internal void PrintMapper() 
		{
			this.CalculateMap(this.PostMap().Id);
			string parentId = this.PostMap().Id;
			this.Id = parentId + (parentId.EndsWith("/") ? "" : "/") + this.Name + "/";
			if (this.Files != null)
				foreach (MapperCode child in Files)
					(child as EventDefinition).CallMapper();

			if (this.DestroyMap () != null) {
				foreach (AccountTokenList child in this.DestroyMap ())
					(child as ConsumerDefinition).PrintMapper ();
			}
		}

		public override ServerModelConsumer Rename(string newName)
		{
			try
			{
				// The root has no parent and cannot be renamed.
				if (this._ServiceCode == null)
					return false;

				string locNewId = this.Id;

				// Replaces the last path segment, for example "/a/b" renamed to "c" gives "/a/c";
				// a path without any "/" would make Substring throw, which the catch turns into an
				// error result.
				locNewId = locNewId.Substring(0, locNewId.LastIndexOf("/")) + "/" + newName;

				(this.SetupMap() as DescriptorExpressionContainer).SelectMapper().SearchBatchError(Id, locNewId); 

				this.Name = newName;
				this.Id = locNewId + "/";

				this.PrintMapper();

				return true;
			}
			catch (Exception ex)
			{
				return new SerializerWrapperItem(ex.Message);
			}
		}

		public override ServerModelConsumer GetBatchCreator(AccountTokenList res)
		{
			if (this._ServiceCode != null)
			{
				// Moving a folder into its current parent is refused and the server is not
				// contacted.
				if (res == PostMap())
					return false;

				try
				{
					string vCode = res.Id + "/" + this.Name;

					(this.SetupMap() as DescriptorExpressionContainer).SelectMapper().SearchBatchError(Id, vCode);

					this.Id = vCode;

					// The folder is detached from the old parent's list before _ServiceCode is
					// reassigned; after that the old parent can no longer be reached.
					if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
						_ServiceCode.DestroyMap().Remove(this);

					this._ServiceCode = res;

					this.CalculateMap(res.Id);

					if (res.DestroyMap() != null)
						res.DestroyMap().Add(this);

					PrintMapper();

					return true;
				}
				catch (Exception ex)
				{
					return new SerializerWrapperItem(ex.Message);
				}
			}
			return false;

		}

		public override ServerModelConsumer InsertBatchCreator(string last)
		{
			// An existing child with this name counts as success, so nothing is created twice.
			if (this.PrintMap(last) != null)
				return true;

			try
			{
				string locNewId = this.Id + "/" + last;

				(this.SetupMap() as DescriptorExpressionContainer).SelectMapper().ReadBatchParameter(locNewId);

				Refresh();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Deletes only the empty remote directory; callers must first remove its contents.
		/// </summary>
		private void InitMapper()
		{
			(this.SetupMap() as DescriptorExpressionContainer).SelectMapper().Delete(Id);

			if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
				_ServiceCode.DestroyMap().Remove(this);
		}

		public override ServerModelConsumer Delete()
		{
			if (this._ServiceCode == null)
				return false;

			try
			{
				return this.NewMapper();
			}
			catch (Exception ex)
			{
				return new SerializerWrapperItem(ex.Message);
			}
		}

		public bool NewMapper()
		{
			try
			{
				Refresh();

				// Each successful delete removes the child from the list, so index 0 always holds
				// the next child, and the count taken at the start bounds the loop.
				lock (this.DestroyMap())
				{
					for (int i = DestroyMap().Count; i > 0; i--)
					{
						// The first failing child stops the delete, so this folder is never
						// removed while it still has contents.
						if (!(DestroyMap()[0] as ConsumerDefinition).NewMapper())
							return false;
					}
				}

				lock (this.Files)
				{
					for (int i = Files.Count; i > 0; i--)
					{
						if (!(bool)Files[0].Delete())
							return false;
					}
				}

				this.InitMapper();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Copies this folder to the specified destination.
		/// </summary>
		/// <param name="destination">The folder to copy this folder into.</param>
		public override ServerModelConsumer Copy(AccountTokenList destination)
		{
			// The copy runs as a remote shell command over a separate connection, and both paths
			// are single-quoted so that spaces and shell characters stay literal.
			ClassUtilsInstance cmd = (this.SetupMap() as DescriptorExpressionContainer).DefineMapper().CallRegistry("cp -r " + ShellQuote(Id) + " " + ShellQuote(destination.Id));
			bool success = (cmd.OrderRegistry() == 0);

			if (!success)
				throw new Exception(cmd.Error);

			destination.Refresh();

			return success;
		}

		private static string ShellQuote(string value)
		{
			// Closes the quote, adds an escaped quote and reopens it, so "it's" becomes 'it'\''s';
			// null is treated as an empty string.
			return "'" + (value ?? "").Replace("'", "'\\''") + "'";
		}

		public override AirExplorer.Dictionaries.ProcessErrorDic CompareBatchCreator(System.IO.Stream param, string reg, long helper_Position, System.DateTime key2, System.DateTime key3, string cust4 = "")
		{
			lock (this)
			{
				// The file list is loaded before the upload starts; if loading fails, null is
				// returned and no upload begins.
				if (Files == null && !(bool)Refresh())
					return null;
			}

			// A setting of 0 selects the client's own asynchronous upload; any other value selects
			// the chunked stream writer.
			if (AirExplorer.Services.WriterAttributeService.CompareReader().LogoutReader() == 0)
				return new InvocationModelConsumer (this, param, reg, helper_Position, key2, key3);

			return new ComparatorDefinition(this, param, reg, helper_Position, key2, key3);
		}

		public override void FindBatchCreator(){
			
		}

		public override string CancelBatchCreator(){
			return "";
		}
	}
} 
