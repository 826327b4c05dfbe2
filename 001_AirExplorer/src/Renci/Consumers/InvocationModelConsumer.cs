using System;
using System.IO;
using System.ComponentModel;
using Renci.Writers;
using Renci.Consumers;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Annotations;
using AirExplorer.Lists;
using AirExplorer.Containers;

namespace Renci.Consumers 
{
	/// <summary>
	/// An upload that uses the SFTP client's asynchronous transfer, with progress reported through
	/// a callback.
	/// </summary>
	class InvocationModelConsumer : ProcessErrorDic
	{
		AccountTokenList m_ReaderDefinition; 
		IAsyncResult _ConfigDefinition; 
		long regDefinition;

		public InvocationModelConsumer(AccountTokenList task, Stream pol, string role, long item2_counter, DateTime key3, DateTime connection4) : base(pol, role, item2_counter, key3, connection4, "")
		{
			this.m_ReaderDefinition = task;
		}

		public override bool SortBatchCreator()
		{	
			MapUtilsWriter codectx = ((m_ReaderDefinition.SetupMap() as DescriptorExpressionContainer).SelectMapper());

			// A EncryptingStream source gets a slightly smaller buffer than the 32768 bytes used
			// for other streams.
			if (valueCode is EncryptingStream)
				codectx.NewBatchParameter(32669);
			else
				codectx.NewBatchParameter(32768);

			_ConfigDefinition = codectx.CreateBatchParameter(valueCode, m_ReaderDefinition.Id + "/" + _CandidateCode, true, new AsyncCallback(UpdateMapper), null, new Action<ulong>(PatchMapper));

			return true;
		}

		private void UpdateMapper(IAsyncResult first)
		{
			try
			{
				(m_ReaderDefinition.SetupMap() as DescriptorExpressionContainer).SelectMapper().RestartBatchParameter(this._ConfigDefinition);
				// When the transfer was not cancelled, the file's timestamp is set; when it was,
				// the partial remote file is removed and the completion is flagged as cancelled.
				if (!(first as ParamsDispatcher).EnableDatabase())
				{
					(this.m_ReaderDefinition.SetupMap() as DescriptorExpressionContainer).SelectMapper().InsertParameter(this.m_ReaderDefinition.Id + "/" + this._CandidateCode, this.m_DefinitionCode);
					this.UpdateBatchCreator(new AsyncCompletedEventArgs(null, false, this));
				}
				else
				{
					(m_ReaderDefinition.SetupMap() as DescriptorExpressionContainer).SelectMapper().MapBatchParameter(this.m_ReaderDefinition.Id + "/" + this._CandidateCode);
					this.UpdateBatchCreator(new AsyncCompletedEventArgs(null, true, this));
				}
			}
			catch (Exception exc)
			{
				this.UpdateBatchCreator(new AsyncCompletedEventArgs(exc, false, this));
				return;
			}
		}

		public override void Cancel()
		{
			(_ConfigDefinition as ParamsDispatcher)?.OrderDatabase(true);
		}

		private void PatchMapper(ulong v_length) 
		{ 
			// The callback passes total bytes uploaded so far, so the same value serves as both
			// the position and the transferred count.
			OrderBatchDescriptor(this, new CustomerSchema((long)v_length, m_ClassCode, (long)v_length));  
			regDefinition = (long)v_length; 
		} 
	}
}
