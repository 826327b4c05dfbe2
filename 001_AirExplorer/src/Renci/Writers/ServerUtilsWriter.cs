/*
 * Disposable contract for a connection-style object. It offers Connect, several getters for
 * related objects, wait methods that report a WaitResult, and seventeen method pairs that each
 * take one EventHandler type. Fourteen of those pairs take handlers whose argument is
 * MockUtilsWriter<T> over a particular T. The other three take EventArgs, RequestWrapperItem and
 * CustomerWrapper handlers directly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using AirExplorer.Composer;
using AirExplorer.Containers;
using AirExplorer.Filter;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using Renci.SshNet;

namespace Renci.Writers
{
    interface ServerUtilsWriter : IDisposable
    {
        [SpecialName]
        AttrExpression AssetBatchQueue();

        bool FillBatchQueue { get; }

        [SpecialName]
        GetterModelConsumer ConnectBatchQueue();

        /// <summary>
        /// The returned WaitHandle has the same type that DefineBatchQueue and PrintBatchQueue
        /// take, so it can be passed straight to them.
        /// </summary>
        [SpecialName]
        WaitHandle CreateBatchQueue();

        void Connect();

        AttributeClassComp EnableBatchQueue();

        FieldDefinition CalculateBatchQueue();

        /// <summary>
        /// All three parameters are uint, so an int value must be converted first; a checked cast
        /// throws OverflowException on a negative value instead of wrapping it to a large number.
        /// </summary>
        TokenClassComp ReadBatchQueue(uint def_amount, uint connection_offset, uint maxutil);

        void ForgotBatchQueue();

        void PublishBatchCreator();

        void StopBatchQueue(string asset);

        void MapBatchQueue(IdentifierUtilsInstance reference);

        bool DestroyBatchQueue(IdentifierUtilsInstance task);

        void PublishBatchQueue(string param);

        /// <summary>
        /// One overload takes only the handle and the next adds a TimeSpan; both return nothing,
        /// unlike PrintBatchQueue below.
        /// </summary>
        void DefineBatchQueue(WaitHandle res);

        void DefineBatchQueue(WaitHandle task, TimeSpan cont);

        /// <summary>
        /// Reports its outcome as a WaitResult, and the out Exception must be assigned on every
        /// return path, as C# requires, including a Success result where it can be null.
        /// </summary>
        WaitResult PrintBatchQueue(WaitHandle first, TimeSpan cust, out Exception state);

        /// <summary>
        /// Takes the same inputs without the out Exception; a caller that wants that exception
        /// object uses the overload above.
        /// </summary>
        WaitResult PrintBatchQueue(WaitHandle task, TimeSpan pol);

        /// <summary>
        /// From here on, methods come in adjacent pairs that take an identical handler type, here
        /// EventHandler&lt;MockUtilsWriter&lt;RefUtilsInstance&gt;&gt;, and no method in a pair
        /// returns anything.
        /// </summary>
        [SpecialName]
        void PatchBatchQueue(EventHandler<MockUtilsWriter<RefUtilsInstance>> last);

        [SpecialName]
        void PrepareBatchQueue(EventHandler<MockUtilsWriter<RefUtilsInstance>> asset);

        [SpecialName]
        void CalcBatchQueue(EventHandler<MockUtilsWriter<PredicateWrapperItem>> init);

        [SpecialName]
        void RunBatchQueue(EventHandler<MockUtilsWriter<PredicateWrapperItem>> v);

        [SpecialName]
        void CollectBatchQueue(EventHandler<MockUtilsWriter<RulesInterpreterListener>> first);

        [SpecialName]
        void AwakeBatchQueue(EventHandler<MockUtilsWriter<RulesInterpreterListener>> param);

        [SpecialName]
        void InterruptBatchQueue(EventHandler<MockUtilsWriter<InterceptorValue>> i);

        [SpecialName]
        void RemoveBatchQueue(EventHandler<MockUtilsWriter<InterceptorValue>> instance);

        [SpecialName]
        void RegisterBatchQueue(EventHandler<MockUtilsWriter<ConsumerModelConsumer>> asset);

        [SpecialName]
        void RevertBatchQueue(EventHandler<MockUtilsWriter<ConsumerModelConsumer>> init);

        [SpecialName]
        void ReflectBatchParameter(EventHandler<MockUtilsWriter<InstanceValue>> last);

        [SpecialName]
        void ManageBatchParameter(EventHandler<MockUtilsWriter<InstanceValue>> spec);

        [SpecialName]
        void DeleteBatchParameter(EventHandler<MockUtilsWriter<AdvisorCandidateProperty>> def);

        [SpecialName]
        void CloneBatchParameter(EventHandler<MockUtilsWriter<AdvisorCandidateProperty>> info);

        [SpecialName]
        void ConcatBatchParameter(EventHandler<MockUtilsWriter<DecoratorObserverSchema>> param);

        [SpecialName]
        void QueryBatchParameter(EventHandler<MockUtilsWriter<DecoratorObserverSchema>> v);

        [SpecialName]
        void SetBatchParameter(EventHandler<MockUtilsWriter<PropertyValue>> key);

        [SpecialName]
        void SetupBatchParameter(EventHandler<MockUtilsWriter<PropertyValue>> info);

        [SpecialName]
        void VerifyBatchParameter(EventHandler<MockUtilsWriter<TestsValue>> value);

        [SpecialName]
        void MoveBatchParameter(EventHandler<MockUtilsWriter<TestsValue>> setup);

        [SpecialName]
        void ViewBatchParameter(EventHandler<MockUtilsWriter<InitializerValue>> info);

        [SpecialName]
        void RateBatchParameter(EventHandler<MockUtilsWriter<InitializerValue>> res);

        /// <summary>
        /// This pair takes handlers with plain EventArgs, so no data travels with that
        /// notification.
        /// </summary>
        [SpecialName]
        void ValidateBatchParameter(EventHandler<EventArgs> v);

        [SpecialName]
        void SelectBatchParameter(EventHandler<EventArgs> last);

        [SpecialName]
        void VisitBatchParameter(EventHandler<RequestWrapperItem> setup);

        [SpecialName]
        void GetBatchParameter(EventHandler<RequestWrapperItem> setup);

        /// <summary>
        /// These two have the same names and signature as the pair in DicAnnotation, so a class
        /// implementing both interfaces satisfies both with one method each unless it implements
        /// them explicitly.
        /// </summary>
        [SpecialName]
        void CancelBatchParameter(EventHandler<CustomerWrapper> setup);

        [SpecialName]
        void ListBatchParameter(EventHandler<CustomerWrapper> def);

        [SpecialName]
        void LogoutBatchParameter(EventHandler<MockUtilsWriter<ProcessorExpressionContainer>> v);

        [SpecialName]
        void InsertBatchParameter(EventHandler<MockUtilsWriter<ProcessorExpressionContainer>> key);

        [SpecialName]
        void InitBatchParameter(EventHandler<MockUtilsWriter<PolicyUtilsWriter>> info);

        [SpecialName]
        void DisableBatchParameter(EventHandler<MockUtilsWriter<PolicyUtilsWriter>> item);

        [SpecialName]
        void CustomizeBatchParameter(EventHandler<MockUtilsWriter<MockValue>> handler);

        [SpecialName]
        void ChangeBatchParameter(EventHandler<MockUtilsWriter<MockValue>> init);
    }
}
