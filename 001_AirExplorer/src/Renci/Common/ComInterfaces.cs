/*
 * Declares delegates, plain interfaces, one struct and several COM-imported interfaces, all
 * without bodies, so behavior lives in whatever implements or is bound to them. The ComImport
 * interfaces bind to COM objects by GUID, and the runtime calls their members through vtable slots
 * in declaration order, marshaling strings as BSTRs, object references as interface pointers and
 * arrays as SAFEARRAYs of VARIANT. The plain interfaces describe socket creation, an Open call
 * over an existing Socket, and two large contracts whose methods are linked by the types they
 * return and accept.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Net.FtpClient;
using Renci.Common;
using Renci.Schemes;
using Renci.Instances;
using Renci.Writers;
using AirExplorer.Containers;
using AirExplorer.Expressions;
using AirExplorer.Roles;
using AirExplorer.Items;
using AirExplorer.Resolver;
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using AirExplorer.Classes;
using AirExplorer.Filter;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Services;
using AirExplorer.Structs;
using Microsoft.Win32.TaskScheduler;
using System.Net.Sockets;
using System.ComponentModel;
using AirExplorer.Listeners;

namespace Renci.Common
{
	internal delegate void ExporterSchema(InitializerAttributeService folder);

	/// <summary>
	/// Implementers must also supply ValToken's ForgotBatchReader; the Predicate argument is a
	/// delegate returning bool for each StructErrorDic it is given.
	/// </summary>
	internal interface ResolverToken : ValToken
	{
		AirExplorer.Annotations.ComposerValueAnnotation PushBatchCreator(Predicate<AirExplorer.Dictionaries.StructErrorDic> var1);
	}

	/// <summary>
	/// Dual interface: its vtable follows IDispatch's slots, and each property adds a get slot plus
	/// a set slot when it has a setter, in declaration order, so reordering or inserting members
	/// shifts every later slot and breaks calls into the COM object. SuppressUnmanagedCodeSecurity
	/// drops the per-call stack walk for unmanaged-code permission under .NET Framework code access
	/// security.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("B45747E0-EBA7-4276-9F29-85C5BB300006")]
	[SuppressUnmanagedCodeSecurity]
	internal interface PoolObserver : VisitorObserverSchema
	{
		/// <summary>
		/// Getter only, so it takes one slot; the enum crosses as its int value, for example Weekly
		/// travels as 3.
		/// </summary>
		TaskTriggerType AssetProc { get; }
		/// <summary>
		/// On get the returned BSTR is copied into a .NET string and freed by the marshaler; on set
		/// the string is copied into a new BSTR, and null passes as a null BSTR.
		/// </summary>
		string TestProc { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		/// <summary>
		/// Passed as a COM interface pointer, so a managed object assigned here must be exposable
		/// to COM as DecoratorClassStruct.
		/// </summary>
		DecoratorClassStruct RemoveProc { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
		string ReflectBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string DeleteBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string ConcatBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		/// <summary>
		/// A bool in a COM interface marshals by default as VARIANT_BOOL, where true is -1 and
		/// false is 0.
		/// </summary>
		bool SetBatchUtils { get; [param: In] set; }
		string VisitBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }				
	}

	/// <summary>
	/// IUnknown-based: the vtable holds QueryInterface, AddRef and Release, then these three
	/// methods in order, with no IDispatch late binding.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("3E4C9351-D966-4B8B-BB87-CEBA68BB0107")]
	[SuppressUnmanagedCodeSecurity]
	internal interface ConnectionObserver
	{
		/// <summary>
		/// InternalCall on a ComImport interface means the runtime routes the call to the COM
		/// object; no managed body exists for it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetInput();

		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetOutput([In, MarshalAs(UnmanagedType.BStr)]string input);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetContext();
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("10F62C64-7E16-4314-A0C2-0C3683F99D40")]
	[SuppressUnmanagedCodeSecurity]
	internal interface MockObserver : ResolverObserver
	{
		string TestProc { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		/// <summary>
		/// Declared after TestProc, unlike PoolObserver where AssetProc comes first, so like-named
		/// members sit in different slots in the two interfaces.
		/// </summary>
		TaskActionType AssetProc { get; }
		string CancelBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string LogoutBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string InitBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string ChangeBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string NewBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string UpdateBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string AssetBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		IndexerBaseExpression CallBatchUtils { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
		string CreateBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		/// <summary>
		/// Crosses as a SAFEARRAY of VARIANT: on set each element becomes a VARIANT by its runtime
		/// type, with null elements as VT_EMPTY, and on get each VARIANT becomes an object again.
		/// </summary>
		object[] ReadBatchUtils { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] get; [param: In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] set; }
	}

	internal interface ModelClass : ObserverClass
	{
		CreatorBaseExpression[] SelectBatchVisitor(CreatorBaseExpression last);
	}

	/// <summary>
	/// Disposable, so whoever holds an instance is responsible for calling Dispose; Open takes the
	/// port as a uint alongside an existing Socket.
	/// </summary>
	internal interface FieldDefinition : IDisposable
	{
		[SpecialName]
		void StopBatchVisitor(EventHandler<RequestWrapperItem> setup);

		[SpecialName]
		void MapBatchVisitor(EventHandler<RequestWrapperItem> first);

		[SpecialName]
		bool ComputeBatchError();

		[SpecialName]
		uint PublishBatchVisitor();

		void Open(string remoteHost, uint port, MerchantObserverSchema forwardedPort, Socket socket);
		void SetBatchDescriptor();
	}

	/// <summary>
	/// Public IUnknown-based COM interface; its two methods follow the three IUnknown slots in this
	/// order.
	/// </summary>
	[ComImport]
	[Guid("EAEC7A8F-27A0-4DDC-8675-14726A01A38A")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[SuppressUnmanagedCodeSecurity]
	public interface PropertyUtils
	{
		/// <summary>
		/// info_max crosses as a 16-bit short and cust as a BSTR.
		/// </summary>
		void SetProc([In] short info_max, [In, MarshalAs(UnmanagedType.BStr)] string cust);
		/// <summary>
		/// UnmanagedType.Error passes the int as an HRESULT, where 0 means success and a negative
		/// value means failure.
		/// </summary>
		void VerifyProc([In, MarshalAs(UnmanagedType.Error)] int previous_setup);
	}

	/// <summary>
	/// Two read-write string properties give four slots after IDispatch's seven (three from
	/// IUnknown, four from IDispatch): CancelBatchFilter get and set at zero-based slots 7 and 8,
	/// PrintBatchPool get and set at 9 and 10.
	/// </summary>
	[ComImport]
	[Guid("39038068-2B46-4AFD-8662-7BB6F868D221")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[DefaultMember("Name")]
	[SuppressUnmanagedCodeSecurity]
	internal interface IssuerObserver
	{
		string CancelBatchFilter { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string PrintBatchPool { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
	}

	/// <summary>
	/// Ordinary managed interface with no COM attributes, so member order carries no binary
	/// meaning; its string members come in method shapes string X() and void Y(string), such as
	/// MapBatchInfo and DestroyBatchInfo.
	/// </summary>
	public interface PrinterInterceptor
	{
		FtpResponseType AssetProc { get; }

		[SpecialName]
		string MapBatchInfo();

		[SpecialName]
		void DestroyBatchInfo(string asset);

		[SpecialName]
		string RevertBatchReader();

		[SpecialName]
		void SearchBatchCreator(string first);

		[SpecialName]
		string DefineBatchInfo();

		[SpecialName]
		void PrintBatchInfo(string reference);

		bool RestartBatchInfo { get; }

		[SpecialName]
		string CheckBatchInfo();
	}

	/// <summary>
	/// EditorBrowsable only changes what editors list; it has no effect on compiling or running
	/// code that uses the interface.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal interface ValToken
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		Type ForgotBatchReader();
	}

    internal delegate void AdvisorIdentifier();
	/// <summary>
	/// Shaped like an event handler: a sender object plus one string argument.
	/// </summary>
	internal delegate void WorkerIdentifier(object sender, string param);

	internal interface BaseCode
	{
		PrototypeCode ForgotBatchDescriptor();
		bool ReadBatchDescriptor();
	} 
}

namespace Renci.Consumers
{
	/// <summary>
	/// Shares its first seven members and their slot order with PoolObserver and CallbackObserver
	/// but ends with MoveProc where PoolObserver has VisitBatchUtils; the GUID, not the member
	/// list, decides which COM interface QueryInterface returns.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("4C8FEC3A-C218-4E0C-B23D-629024DB91A2")]
	[SuppressUnmanagedCodeSecurity]
	internal interface PredicateModelConsumer : VisitorObserverSchema
	{
		TaskTriggerType AssetProc { get; }
		string TestProc { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		DecoratorClassStruct RemoveProc { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
		string ReflectBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string DeleteBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string ConcatBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		bool SetBatchUtils { get; [param: In] set; }
		string MoveProc { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("F5BC8FC5-536D-4F77-B852-FBC1356FDEB6")]
	[SuppressUnmanagedCodeSecurity]
	internal interface CodeModelConsumer
	{
		/// <summary>
		/// Methods and properties share one slot sequence in declaration order: this method pair
		/// takes two slots, then SortBatchPool's get and set, then the next pair, so moving a
		/// property between pairs changes the layout.
		/// </summary>
		[SpecialName]
		[return: MarshalAs(UnmanagedType.Interface)]
		StateObserver NewBatchPool();
		[SpecialName]
		void TestBatchPool([In, MarshalAs(UnmanagedType.Interface)]StateObserver v);
		Instances.AccountObserver SortBatchPool { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
		[SpecialName]
		[return: MarshalAs(UnmanagedType.Interface)]
		WorkerCandidateComp AssetBatchPool();
		[SpecialName]
		void FillBatchPool([In, MarshalAs(UnmanagedType.Interface)] WorkerCandidateComp config);
		/// <summary>
		/// Each property between the method pairs takes a get slot then a set slot at this exact
		/// point in the sequence.
		/// </summary>
		string ViewBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		RegistryCandidateProperty CountBatchPool { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
		ServerObserver PostBatchPool { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
		[SpecialName]
		[return: MarshalAs(UnmanagedType.BStr)]
		string PublishProc();
		[SpecialName]
		void DefineProc([In, MarshalAs(UnmanagedType.BStr)] string key);
	}

	/// <summary>
	/// Ends after SetBatchUtils, so its vtable is two slots shorter than PoolObserver's, which adds
	/// VisitBatchUtils' get and set.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("D537D2B0-9FB3-4D34-9739-1FF5CE7B1EF3")]
	[SuppressUnmanagedCodeSecurity]
	internal interface CallbackObserver : VisitorObserverSchema
	{
		TaskTriggerType AssetProc { get; }
		string TestProc { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		DecoratorClassStruct RemoveProc { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
		string ReflectBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string DeleteBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		string ConcatBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		bool SetBatchUtils { get; [param: In] set; }
	}

	internal interface QueueModelConsumer
	{
		[SpecialName]
		int InsertBatchReponse();
		/// <summary>
		/// Unlike InsertBatchReponse, this method returns an array rather than a single int.
		/// </summary>
		int[] DisableBatchReponse();
	}

	public interface ProducerUtils
	{
		TimeSpan MoveProc { get; set; }
	}

	internal interface ProducerCandidate
	{
		ValObserverSchema RegisterBatchMapping(ValObserverSchema i);
	}

	/// <summary>
	/// Type flow within this interface: CompareBatchQueue is the only member here returning
	/// ServerUtilsWriter, which InitBatchQueue, IncludeBatchQueue and AddBatchQueue take first;
	/// UpdateBatchQueue returns the AttrModelConsumer that CompareBatchQueue and TestBatchQueue
	/// accept; PopBatchQueue returns the OrderInterpreterListener that InitBatchQueue takes, and
	/// InitBatchQueue's DatabaseError feeds ChangeBatchQueue.
	/// </summary>
	internal interface ExceptionExpression
	{
		ObjectWrapperItem InsertBatchQueue();
		ServerUtilsWriter CompareBatchQueue(WorkerAttribute info, AttrModelConsumer pol);
		DatabaseError InitBatchQueue(ServerUtilsWriter config, int column_vis, Encoding helper, OrderInterpreterListener instance2);
		FactoryObserverWriter DisableBatchQueue();
		DicAnnotation CustomizeBatchQueue(IDictionary<string, Type> var1, string[] pol);
		/// <summary>
		/// IDident2 defaults to 0; C# copies the default into each call site at compile time, so
		/// changing it here reaches callers only after they are recompiled.
		/// </summary>
		InstanceError ChangeBatchQueue(string spec, DatabaseError reg, uint idx_state, ulong IDident2 = 0);
		OrderInterpreterListener PopBatchQueue();
		/// <summary>
		/// The seventh argument maps SshNet.Common.TerminalModes keys to uint values.
		/// </summary>
		CandidateUtilsInstance IncludeBatchQueue(ServerUtilsWriter asset, string vis, uint sumfield, uint value2min, uint min_ivk3, uint def4_High, IDictionary<SshNet.Common.TerminalModes, uint> connection5, int removeRESULT6At);
		GlobalInterpreterListener NewBatchQueue();
		RoleWrapper TestBatchQueue(AttrExpression instance, AttrModelConsumer caller);
		RecordWrapper SortBatchQueue();
		AttrModelConsumer UpdateBatchQueue();
		MessageClassStruct AddBatchQueue(ServerUtilsWriter param, int remove_ATTRAt);
	}

	/// <summary>
	/// Extends ServerTokenList and IDisposable. Several methods take an AsyncCallback and a state
	/// object and return a handle type that another member accepts, pairing Visit with Get, Order
	/// with Logout, Compare with Init and Add with Flush.
	/// </summary>
	internal interface DatabaseError : ServerTokenList, IDisposable
	{
		[SpecialName]
		uint FlushBatchParameter();

		string CollectBatchUtils { get; }
		void EnableBatchParameter(string spec);
		string InvokeBatchSpecification(string spec);
		MethodError VerifyBatchSpecification(byte[] ident, bool addvisitor);
		MethodError MoveBatchSpecification(string key, bool addconnection = false);
		/// <summary>
		/// Both PushBatchSpecification and ExcludeBatchSpecification return IdentifierDispatcher,
		/// and both ViewBatchSpecification and ValidateBatchSpecification accept one, so the type
		/// alone does not tie a handle to one consumer.
		/// </summary>
		IdentifierDispatcher PushBatchSpecification(string i, AsyncCallback result, object consumer);
        MethodError ViewBatchSpecification(IdentifierDispatcher v);
		MethodError RateBatchSpecification(string instance);
		IdentifierDispatcher ExcludeBatchSpecification(string instance, AsyncCallback token, object c);
		MethodError ValidateBatchSpecification(IdentifierDispatcher var1);
		void SelectBatchSpecification(string spec);
		/// <summary>
		/// iscomp defaults to false when omitted.
		/// </summary>
		byte[] WriteBatchSpecification(string key, SshNet.Sftp.Flags pol, bool iscomp = false);
		ValueUtilsInstance VisitBatchSpecification(string value, SshNet.Sftp.Flags token, AsyncCallback util, object ord2);
		/// <summary>
		/// Takes the ValueUtilsInstance that VisitBatchSpecification returns and yields a byte
		/// array.
		/// </summary>
		byte[] GetBatchSpecification(ValueUtilsInstance i);
		byte[] FindBatchSpecification(string info, bool ismap = false);
		void CancelBatchSpecification(string config, string map);
		byte[] ListBatchSpecification(byte[] init, ulong token_Z, uint dirstart);
		WrapperDispatcher OrderBatchSpecification(byte[] reference, ulong mapcount, uint thirdmax, AsyncCallback ident2, object spec3);
		/// <summary>
		/// Takes the WrapperDispatcher returned by OrderBatchSpecification.
		/// </summary>
		byte[] LogoutBatchSpecification(WrapperDispatcher key);
		KeyValuePair<string, MethodError>[] InsertBatchSpecification(byte[] reference);
		DefinitionDispatcher CompareBatchSpecification(string ident, AsyncCallback cust, object dic);
		/// <summary>
		/// Takes the DefinitionDispatcher returned by CompareBatchSpecification and yields a
		/// string.
		/// </summary>
		string InitBatchSpecification(DefinitionDispatcher res);
		void DisableBatchSpecification(string task);
		void CustomizeBatchSpecification(string i, string pred);
		void ChangeBatchSpecification(string info);
		void PopBatchSpecification(string value, MethodError attr);
		ProcError IncludeBatchSpecification(string instance, bool loadresult = false);
		void NewBatchSpecification(string last, string reg);
		void TestBatchSpecification(byte[] config, MethodError col);
		/// <summary>
		/// The caller supplies the AutoResetEvent, which releases one waiter per Set and then
		/// resets; item5 defaults to null, so callers may omit it.
		/// </summary>
		void SortBatchSpecification(byte[] key, ulong previousivk, byte[] template, int row_attr2, int indexOf_last3, AutoResetEvent var14, Action<RefWrapperItem> item5 = null);
		void UpdateBatchSpecification(byte[] i);
		StateListenerResolver AddBatchSpecification(byte[] spec, AsyncCallback ord, object dir);
		/// <summary>
		/// Takes the StateListenerResolver returned by AddBatchSpecification.
		/// </summary>
		void FlushBatchSpecification(StateListenerResolver setup);
		uint AssetBatchSpecification(uint value_High);
		uint FillBatchSpecification(uint setup_start, byte[] pred);
		/// <summary>
		/// first3 is nullable, so callers can pass no value, and indexOfv4 defaults to 0.
		/// </summary>
		InstanceError CountBatchSpecification(byte[] item, DatabaseError col, uint tag_high, int insert_RESULT2At, long? first3, ulong indexOfv4 = 0);
	}

	internal interface AttrModelConsumer
	{
        /// <summary>
        /// Takes the same three arguments as the Socket(AddressFamily, SocketType, ProtocolType)
        /// constructor and returns a Socket.
        /// </summary>
        Socket PrintProc(AddressFamily asset, SocketType vis, ProtocolType dic);
    }

	/// <summary>
	/// A struct, so assignment copies all three fields; changing a field on a copy leaves the
	/// source unchanged.
	/// </summary>
	internal struct DicModelConsumer
	{
		public PageInterpreter X;
		public PageInterpreter _StatusInterpreter;
		public PageInterpreter _AdapterInterpreter;
	}

	/// <summary>
	/// Shaped like an event handler, with a FilterModelConsumer in the sender position and an
	/// IteratorInterceptor as the argument.
	/// </summary>
	public delegate void FactoryInterceptor(FilterModelConsumer control, IteratorInterceptor e);
}
