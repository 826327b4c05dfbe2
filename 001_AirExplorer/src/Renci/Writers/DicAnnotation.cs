/*
 * Contract for a disposable component that is started with a session and a message. It then hands
 * out a byte array and two objects each of PrinterValueAnnotation, HashAlgorithm and
 * IndexerAttributeService, and accepts EventHandler<CustomerWrapper> handlers through a method
 * pair. Being IDisposable, it is disposed by its holder when done.
 */
using System;
using System.Security.Cryptography;
using AirExplorer.Annotations;
using AirExplorer.Containers;
using AirExplorer.Properties;
using AirExplorer.Resolver;
using AirExplorer.Roles;
using AirExplorer.Services;
using AirExplorer.Structs;
using Renci.Schemes;

namespace Renci.Writers
{
    public interface DicAnnotation : IDisposable
    {

        [System.Runtime.CompilerServices.SpecialName]
        byte[] ResetBatchSpecification();

        void Start(IssuerAnnotationRole session, ItemListenerResolver message);

        void CollectBatchSpecification();

        PrinterValueAnnotation AwakeBatchSpecification();

        PrinterValueAnnotation InstantiateBatchSpecification();

        /// <summary>
        /// HashAlgorithm is itself IDisposable and keeps running state, so one instance should not
        /// be shared between concurrent hash computations.
        /// </summary>
        HashAlgorithm InterruptBatchSpecification();

        HashAlgorithm RemoveBatchSpecification();

        IndexerAttributeService LoginBatchSpecification();

        IndexerAttributeService RegisterBatchSpecification();

        [System.Runtime.CompilerServices.SpecialName]
        void CancelBatchParameter(EventHandler<CustomerWrapper> spec);

        [System.Runtime.CompilerServices.SpecialName]
        void ListBatchParameter(EventHandler<CustomerWrapper> spec);

        string CancelBatchFilter { get; }
    }
}
