using System;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using System.ComponentModel;
using Renci.Consumers;
using Renci.Schemes;
using AirExplorer.Dictionaries;
using AirExplorer.Lists;
using AirExplorer.Items;
using AirExplorer.Containers;


namespace Renci.Common 
{ 
	/// <summary>
	/// An upload that copies the source stream into an opened remote stream in chunks of 40960
	/// bytes, writing one chunk at a time.
	/// </summary>
	class ComparatorDefinition : ProcessErrorDic
	{ 
		protected Stream stubDefinition; 
		protected string m_FilterDefinition; 
		protected long m_ExporterDefinition; 
		protected byte[] m_ValDefinition; 
		protected int _PageDefinition; 
		protected long _CreatorDefinition; 
		protected long customerDefinition; 
		protected bool decoratorDefinition;  

		private AccountTokenList _ManagerDefinition; 

		public ComparatorDefinition(AccountTokenList item, Stream counter, string helper, long num_vis2, DateTime map3, DateTime v4) : base(counter, helper, num_vis2, map3, v4, "") 
		{ 
			_ManagerDefinition = item; 
		}  

		public override bool SortBatchCreator() 
		{ 
			try
			{
				stubDefinition = ((_ManagerDefinition.SetupMap() as DescriptorExpressionContainer).SelectMapper().InterruptBatchParameter(_ManagerDefinition.Id + "/" + _CandidateCode));
				// The remote file is truncated so that a shorter upload does not leave old bytes
				// at its end.
				stubDefinition.SetLength(0);

				PopMapper();

				return true; 

			}catch{ 
				return false; 
			} 

		}  
		protected override void UpdateBatchCreator(AsyncCompletedEventArgs v) 
		{
			base.UpdateBatchCreator(v); 
		} 

		protected override void OrderBatchDescriptor(object value, CustomerSchema b) 
		{ 
			base.OrderBatchDescriptor(value, b);   
		}  

		protected void PopMapper()  
		{ 
			if (decoratorDefinition) 
				throw new Exception("Cancelled"); 

			m_ValDefinition = new byte[40960];
			this._PageDefinition = this.valueCode.Read(this.m_ValDefinition, 0, 40960);
			// Each write is watched for 160 seconds; on timeout ReflectMapper closes the remote
			// stream, so the pending write ends with an error.
			ThreadPool.RegisterWaitForSingleObject(stubDefinition.BeginWrite(this.m_ValDefinition, 0, this._PageDefinition, new AsyncCallback(this.CalcMapper), null).AsyncWaitHandle, new WaitOrTimerCallback(ReflectMapper), stubDefinition, 160000, true);
		} 

		protected virtual int CreateBatchCreator()  
		{ 
			return this.valueCode.Read(this.m_ValDefinition, 0, 40960); 
		}  

		private void CalcMapper(IAsyncResult spec) 
		{ 
			try	 
			{ 
				// A cancel is seen at the next chunk boundary, and the partial remote file is then
				// deleted.
				if (decoratorDefinition) 
				{ 
					CreateMapper();
					return;
				} 

				stubDefinition.EndWrite(spec); 
				_CreatorDefinition += _PageDefinition; 
				customerDefinition += _PageDefinition;
				PostBatchProxy(this._PageDefinition);
				// Progress is reported after every completed chunk, before the next read.
				this.OrderBatchDescriptor(this, new CustomerSchema(this._CreatorDefinition, this.m_ClassCode, this.customerDefinition));
				int num;
				// A read of zero bytes means the end of the source and finishes the upload.
				if ((num = this.CreateBatchCreator()) <= 0) 
				{ 
					if (!decoratorDefinition) 
						this.EnableBatchCreator(); 
					else 
						CreateMapper();
				} 
				else 
				{ 
					this._PageDefinition = num; 
					ThreadPool.RegisterWaitForSingleObject(stubDefinition.BeginWrite(this.m_ValDefinition, 0, num, new AsyncCallback(this.CalcMapper), null).AsyncWaitHandle, new WaitOrTimerCallback(ReflectMapper), stubDefinition, 160000, true); 
				} 
			}
			catch (Exception exc) 
			{
				this.LogoutBatchDescriptor(exc); 
			} 

		} 

		protected virtual void EnableBatchCreator() 
		{
			try 
			{ 
				// Both streams are closed before the timestamp is set, so the remote file is
				// complete first.
				stubDefinition.Close(); 
				valueCode.Close(); 
				stubDefinition = null; 

				(this._ManagerDefinition.SetupMap() as DescriptorExpressionContainer).SelectMapper().InsertParameter(_ManagerDefinition.Id + "/" + _CandidateCode, m_DefinitionCode); 
			}
			catch (Exception exc) 
			{ 
				LogoutBatchDescriptor(exc); 
				return; 
			} 
			UpdateBatchCreator(new AsyncCompletedEventArgs(null, false, this)); 
		}  

		private static void ReflectMapper(object value, bool updatepol) 
		{ 
			if (updatepol) 
			{ 
				Stream priStream = value as Stream; 
				if (priStream != null) 
				{ 
					try 
					{ 
						priStream.Close(); 
					} 

					catch {} 
				} 
			} 
		} 
		protected virtual void LogoutBatchDescriptor(Exception first) 
		{ 
			try 
			{ 
				if (stubDefinition != null) 
				{ 
					stubDefinition.Close(); 
					stubDefinition = null; 
				} 

				if (valueCode != null)
					valueCode.Close(); 
			}  

			catch {}  

			// A cancel flag that is still set marks the failure as cancelled; it is then cleared
			// so the object can be reused.
			UpdateBatchCreator(new AsyncCompletedEventArgs(first, decoratorDefinition, this)); 
			decoratorDefinition = false; 
		} 
		private void CreateMapper() 
		{ 
			try 
			{ 
				if (stubDefinition != null) 
				{ 
					this.decoratorDefinition = true; 
					stubDefinition.Close(); 
					stubDefinition = null; 
					(this._ManagerDefinition.SetupMap() as DescriptorExpressionContainer).SelectMapper().MapBatchParameter(this._ManagerDefinition.Id + "/" + this._CandidateCode); 
				} 
			}  

			catch (Exception ex) 
			{ 
				// Errors while deleting the partial file are ignored so that completion is always
				// raised; only fatal runtime exceptions are rethrown.
				if (ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException) 
					throw; 
			} 

			UpdateBatchCreator(new AsyncCompletedEventArgs(null, decoratorDefinition, this)); 
		}  

		public override void Cancel() 
		{ 
			// Only sets a flag; the write already in flight finishes before the cancel takes
			// effect.
			decoratorDefinition = true; 
		} 

	} 
}
