/*
 * Restores one item as a background task. The constructor records the item and its location and
 * queues the task. Start moves it to GettingLink and hands ResetComparator to the thread pool.
 * ResetComparator asks the item to restore itself, stores the path it came back to, refreshes that
 * parent folder and sets Completed or Error. DeleteBatchProxy reruns a failed restore by calling
 * Start again.
 */
using System;
using System.Drawing;
using System.Threading;
using CloudClient;
using AirExplorer.Expressions;
using Renci.Common;
using Renci.Consumers;
using AirExplorer.Annotations;
using AirExplorer.Lists;
using Renci.Writers;

namespace AirExplorer.Dictionaries
{
	internal class CodeIdentifier: InitializerBaseExpression
	{
		private PrototypeCode templateIdentifier;
		private AccountTokenList m_SystemIdentifier;
		private AccountTokenList _RequestIdentifier;

		[System.Runtime.CompilerServices.SpecialName]
		public PrototypeCode SetupComparator()
		{
			return templateIdentifier;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public AccountTokenList OrderComparator()
		{
			return m_SystemIdentifier;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void ConnectComparator(AccountTokenList ident)
		{
			m_SystemIdentifier = ident;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public AccountTokenList ChangeComparator()
		{
			return _RequestIdentifier;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void MapComparator(AccountTokenList task)
		{
			_RequestIdentifier = task;
		}

		public CodeIdentifier(PrototypeCode config, DefinitionTokenizer b)
			: base(b, null)
		{
			Operation = TaskOperation.Restore;
			templateIdentifier = config;
			ConnectComparator(config.PostMap());
			Destination = "";
			MapComparator(null);
			Source = templateIdentifier.OrderBatchCreator();
			State = TaskState.Queued;
			Size = 0;
			RateReg();
		}

		public override void Start()
		{
			Retries++;
			State = TaskState.GettingLink;
			RateReg();
			ThreadPool.QueueUserWorkItem(ResetComparator);
		}

		public override void Cancel()
		{
		}

		private void ResetComparator(object task)
		{
			State = TaskState.Running;
			RateReg();
			try
			{
				ServerModelConsumer m_SchemeConsumer = ((RegistryObserverWriter)templateIdentifier).Restore();
				// The consumer's own bool conversion decides success; on failure its SetMock text
				// becomes the error message instead of the destination.
				if (m_SchemeConsumer)
				{
					Destination = m_SchemeConsumer.SetMock();
					try
					{
						if (Destination.Contains("/"))
						{
							// Takes the path up to the last slash, so a Destination of "a/b/c"
							// looks up and refreshes folder "a/b"; any failure here is swallowed
							// and the restore still counts as Completed.
							MapComparator(CalcReg().PushAuthentication(Destination.Substring(0, Destination.LastIndexOf('/'))));
							ChangeComparator()?.Refresh();
						}
					}
					catch
					{
					}
					State = TaskState.Completed;
				}
				else
				{
					SetReg(m_SchemeConsumer.SetMock());
					State = TaskState.Error;
				}
			}
			catch
			{
				State = TaskState.Error;
			}
			// Progress reaches 100 on success and on error alike, so it marks the end of the
			// attempt, not success.
			Progress = 100;
			RateReg();
			RemoveConfig();
		}

		public override bool ManageBatchProxy()
		{
			// A restore that has completed or is still in flight reports false; queued, failed or
			// cancelled ones report true.
			if (State != TaskState.Completed && State != TaskState.Running && State != TaskState.GettingLink)
			{
				return true;
			}
			return false;
		}

		public override bool ResolveBatchProxy()
		{
			if (State != TaskState.Running && State != TaskState.GettingLink)
			{
				return true;
			}
			return false;
		}

		public override void DeleteBatchProxy()
		{
			Start();
		}

		// icon
		public override Image DisableBatchProxy()
		{
			return IncludeBatchProxy();
		}
	}
}
