/*
 * Runs the background scheduler that starts queued and failed tasks from the shared task list, and
 * keeps one handler per account. Start queues ListenerHandler on the thread pool, which calls
 * Tasks.InsertComparator and then clears m_Busy, and starts the "Kernel" thread in ProcessHandler,
 * which waits for that flag before scheduling anything. Each pass rereads limits from settings,
 * counts active transfers, starts at most one eligible task, applies bandwidth limits every 300
 * passes and calls RunParser. Stop sets m_Abort; the loop then ends and runs the shutdown steps on
 * the Kernel thread. The counts and the task pick lock on the list object itself.
 */
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using AirExplorer.Items;
using AirExplorer.Licensing;
using AirExplorer.Lists;
using AirExplorer.Resolver;
using AirExplorer.Roles;
using AirExplorer.Services;
using AirExplorer.Structs;
using CloudClient;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using Renci.Writers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace AirExplorer.Properties
{
  class KernelWorker
  {
    /// <summary>
    /// Created at type initialization; GetInstance always returns this one object.
    /// </summary>
    static KernelWorker m_Instance = new KernelWorker();

    /// <summary>
    /// HasNoCurrent only tests whether this field is null.
    /// </summary>
    internal static KernelWorker s_Current;

    Thread m_Thread;
    /// <summary>
    /// m_Busy starts true, so ProcessHandler schedules nothing until ListenerHandler has finished.
    /// </summary>
    bool m_Abort = false;
    bool m_Busy = true;
    /// <summary>
    /// Stop stores its argument here; after the loop its negation goes to CloneComparator.
    /// </summary>
    bool m_SaveTasks = true;

    ProcessAttributeService m_Tasks = new ProcessAttributeService();

    /// <summary>
    /// One handler per account, filled by GetHandler and searched by FindHandler.
    /// </summary>
    List<DefinitionTokenizer> m_Issuers = new List<DefinitionTokenizer>();
    RecordTokenLicense m_Licensor = new RecordTokenLicense();

    ClassObserverWriter m_BroadcasterWorker;
    KeepAwakeWorker m_Observer;

    public static KernelWorker GetInstance()
    {
      return m_Instance;
    }

    internal static bool HasNoCurrent()
    {
      return s_Current == null;
    }

    public ProcessAttributeService Tasks
    {
      get
      {
        return m_Tasks;
      }
      private set
      {
        m_Tasks = value;
      }
    }

    public KeepAwakeWorker Observer
    {
      get
      {
        return m_Observer;
      }
    }

    internal RecordTokenLicense Licensor
    {
      get
      {
        return m_Licensor;
      }
    }

    public KernelWorker()
    {
      try
      {
        // Raises the per-host cap on concurrent connections for the whole process; a failure is
        // ignored.
        ServicePointManager.DefaultConnectionLimit = 400;
      }
      catch
      {

      }

      m_Observer = new KeepAwakeWorker();
    }

    public void Start()
    {
      SchemaCandidateProperty.InitParser().InterruptException();

      // Resetting the flag lets Start run again after Stop.
      m_Abort = false;

      ThreadPool.QueueUserWorkItem(ListenerHandler);

      m_Thread = new Thread(ProcessHandler);
      m_Thread.Name = "Kernel";
      m_Thread.Start();
    }

    /// <summary>
    /// Only sets flags and signals other components; the loop notices m_Abort within one sleep
    /// interval, and the shutdown steps at the end of ProcessHandler may still be running when Stop
    /// returns.
    /// </summary>
    public void Stop(bool saveTasks)
    {
      if (m_BroadcasterWorker != null)
        m_BroadcasterWorker.Stop();

      AirExplorer.Composer.BaseClassComp.ResolveParser().ExcludeParser();
      m_SaveTasks = saveTasks;
      m_Abort = true;
      AirExplorer.Expressions.ErrorInstance.ViewAttr().ConnectAttr();
    }

    int CountActive(DefinitionTokenizer handler)
    {
      // The list returned by CalculateComparator is also the lock object, so these counts and the
      // task pick in ProcessHandler serialize on it.
      lock (Tasks.CalculateComparator())
      {
        // Counts every task in GettingLink or Running, whatever its type.
        return Tasks.CalculateComparator().Count(delegate (InitializerBaseExpression task)
        {
          return task.State == TaskState.GettingLink || task.State == TaskState.Running;
        });
      }
    }

    int CountActiveDownloads(DefinitionTokenizer handler)
    {
      lock (Tasks.CalculateComparator())
      {
        return Tasks.CalculateComparator().Count(delegate (InitializerBaseExpression task)
        {
          // ClientIdentifier tasks count toward both the download and the upload totals.
          if (!(task is IssuerTokenList) && !(task is ClientIdentifier))
            return false;

          return task.State == TaskState.GettingLink || task.State == TaskState.Running;
        });
      }
    }

    int CountActiveUploads(DefinitionTokenizer handler)
    {
      lock (Tasks.CalculateComparator())
      {
        return Tasks.CalculateComparator().Count(delegate (InitializerBaseExpression task)
        {
          if (!(task is SetterBaseExpression) && !(task is ClientIdentifier))
            return false;

          return task.State == TaskState.GettingLink || task.State == TaskState.Running;
        });
      }
    }

    public int CountActiveTasks(DefinitionTokenizer handler)
    {
      lock (Tasks.CalculateComparator())
      {
        return Tasks.CalculateComparator().Count(delegate (InitializerBaseExpression task)
        {
          // Only ProcAnnotationRole tasks whose CalcReg() equals the given handler are counted.
          return task is ProcAnnotationRole && task.CalcReg() == handler
                 && (task.State == TaskState.GettingLink || task.State == TaskState.Running);
        });
      }
    }

    /// <summary>
    /// Returns the cached handler whose Account is == account; otherwise builds one from the
    /// provider the licensor returns for account.Provider and caches it, so later calls for that
    /// account reuse it. With no provider it returns null and caches nothing.
    /// </summary>
    public DefinitionTokenizer GetHandler(SerializerPredicate account)
    {
      foreach (DefinitionTokenizer handlerLocal in m_Issuers)
      {
        if (handlerLocal.Account == account)
        {
          return handlerLocal;
        }
      }

      MappingCode provider = m_Licensor.DefineStruct(account.Provider);

      if (provider == null)
          return null;

      DefinitionTokenizer newHandler = new DefinitionTokenizer(provider, account);

      m_Issuers.Add(newHandler);

      return newHandler;
    }

    public DefinitionTokenizer GetHandler(string param, string ivk)
    {
      // Null from the parser means no account, and null is returned without creating a handler.
      SerializerPredicate account = SchemaCandidateProperty.InitParser().ConcatParser(param, ivk);

      if (account == null)
        return null;

      return GetHandler(account);
    }

    public DefinitionTokenizer GetHandler(string key, string cust, string filter)
    {
      SerializerPredicate account = SchemaCandidateProperty.InitParser().PushParser(key, cust, filter);

      if (account == null)
        return null;

      return GetHandler(account);
    }

    /// <summary>
    /// Returns the first cached handler for the provider or null; it never creates one.
    /// </summary>
    public DefinitionTokenizer FindHandler(MappingCode provider)
    {
      foreach (DefinitionTokenizer handler in m_Issuers)
      {
        if (handler.Provider == provider)
          return handler;
      }

      return null;
    }

    public DefinitionTokenizer FindHandler(PrototypeCode task)
    {
      if (task != null)
        return FindHandler(task.SetupMap());

      return null;
    }

    private void PrepareWorker()
    {
      WriterModelConsumer.CustomizeStruct();
    }

    private void ListenerHandler(object state)
    {
      Tasks.InsertComparator();

      m_Busy = false;
    }

    public void ProcessHandler()
    {
      PrepareWorker();

      System.Threading.Thread.Sleep(1500);

      int sleepTime = 333;
      int countdown = 0;

      while (!m_Abort)
      {

        // The pause is 333 ms while m_Busy is set, then 200 ms, or 15 ms after a pass whose
        // SelectComparator call returned more than zero.
        System.Threading.Thread.Sleep(sleepTime);

        if (m_Busy)
          continue;

        sleepTime = 200;

        int queuedDownloadsCount = CountActiveDownloads(null);
        int queuedUploadsCount = CountActiveUploads(null);

        // Settings are reread each pass, so changes apply without a restart. Retries defaults to 6
        // and the added 1 makes maxRetries 7, so Error tasks with Retries 0 to 6 can run again.
        int maxSimultaneousDownloads = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SimultaneousDownloads", 2);
        int maxSimultaneousUploads = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CancelAuthentication("SimultaneousUploads");

        int maxRetries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6) + 1;

        // Any download or upload in GettingLink or Running counts as activity for m_Observer.
        if (queuedDownloadsCount > 0 || queuedUploadsCount > 0)
        {
          m_Observer.ReportActivity();
        }

        InitializerBaseExpression taskToRun;

        lock (Tasks.CalculateComparator())
        {
          // Find returns the first match in list order, so at most one task starts per pass.
          // Queued tasks of the first type group ignore transfer limits; downloads and uploads
          // start only while their active count is below the limit, and a ClientIdentifier may
          // take either slot. An Error task is retried only after more than 40 × Retries seconds
          // since StartReg(): with Retries 3, over 120 seconds. ValueIdentifier,
          // CreatorIdentifier, PropertyIdentifier and CodeIdentifier tasks are never picked from
          // Error.
          taskToRun = Tasks.CalculateComparator().Find(
            delegate (InitializerBaseExpression task)
            {
              return (task.State == TaskState.Queued && (task is ValueIdentifier || task is CreatorIdentifier || task is PropertyIdentifier || task is ProcAnnotationRole || task is RecordObserverWriter || task is ParameterIdentifier || task is IteratorUtilsInstance || task is CodeIdentifier))
                    || (task.State == TaskState.Queued && queuedDownloadsCount < maxSimultaneousDownloads && (task is IssuerTokenList || task is ClientIdentifier))
                    || (task.State == TaskState.Queued && queuedUploadsCount < maxSimultaneousUploads && (task is SetterBaseExpression || task is ClientIdentifier))
                    || (task.State == TaskState.Error && task.Retries < maxRetries && DateTime.UtcNow - task.StartReg() > new TimeSpan(0, 0, 40 * task.Retries) && (task is ProcAnnotationRole || task is RecordObserverWriter || task is ParameterIdentifier || task is IteratorUtilsInstance))
                    || (task.State == TaskState.Error && queuedDownloadsCount < maxSimultaneousDownloads && task.Retries < maxRetries && DateTime.UtcNow - task.StartReg() > new TimeSpan(0, 0, 40 * task.Retries) && (task is IssuerTokenList || task is ClientIdentifier))
                    || (task.State == TaskState.Error && queuedUploadsCount < maxSimultaneousUploads && task.Retries < maxRetries && DateTime.UtcNow - task.StartReg() > new TimeSpan(0, 0, 40 * task.Retries) && (task is SetterBaseExpression || task is ClientIdentifier));
            }
          );
        }

        if (taskToRun != null)
          taskToRun.Start();

        if (Tasks.SelectComparator(StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CancelAuthentication("ClearCompleted") == 1) > 0)
        {
          sleepTime = 15;
        }

        // countdown starts at 0, so limits apply on the first scheduling pass and then every 300
        // passes, about once a minute at 200 ms per pass plus work time.
        if (countdown <= 0)
        {
          countdown = 300;
          BandwidthScheduler.GetInstance().ApplyLimits();
        }
        countdown--;

        AirExplorer.Composer.BaseClassComp.ResolveParser().RunParser();
      }

      // From here the shutdown runs in order: stop m_Observer, the task list calls, temp folder
      // removal, the parser calls, and last FillAuthentication on the settings object.
      m_Observer.Stop();

      BridgeTokenLicense.CalcProducer().DefineProducer();

      Tasks.SelectComparator(false);
      Tasks.CloneComparator(!m_SaveTasks);

      Zipper.DeleteTempFolder();

      SchemaCandidateProperty.InitParser().CollectException();
      SchemaCandidateProperty.InitParser().ComputeException();

      StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.FillAuthentication();
    }

    /// <summary>
    /// Runs spec through the control from UpdateStruct when called off the UI thread, or directly
    /// otherwise, and returns the delegate's result either way.
    /// </summary>
    public object InvokeOnUiThread(Delegate spec)
    {
      ReponseObserverSchema schema = RoleObserverWriter.VerifyStruct().UpdateStruct();
      if (schema.InvokeRequired)
      {
        return schema.Invoke(spec);
      }

      return spec.DynamicInvoke(null);
    }

    public string ProxyMediaStream(string provider, List<KeyValuePair<string, string>> pairs, ICredentials credentials, CookieContainer cookies)
    {
      try
      {
        // The worker is created and started on the first call of either overload and reused
        // afterwards; Stop stops it if it exists.
        if (m_BroadcasterWorker == null)
        {
          m_BroadcasterWorker = new ClassObserverWriter();
          m_BroadcasterWorker.Start();
        }

        return m_BroadcasterWorker.ViewException(provider, pairs, credentials, cookies);
      }
      catch (Exception ex)
      {
        // Failures are logged and turned into an empty string, so callers must treat "" as no
        // proxied stream.
        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Media stream could not be proxied: " + ex.Message);
        return "";
      }
    }

    public string ProxyMediaStream(MapperCode item)
    {
      try
      {
        if (m_BroadcasterWorker == null)
        {
          m_BroadcasterWorker = new ClassObserverWriter();
          m_BroadcasterWorker.Start();
        }

        return m_BroadcasterWorker.DeleteException(item);
      }
      catch (Exception ex)
      {
        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Media stream could not be proxied: " + ex.Message);
        return "";
      }
    }
  }
}
