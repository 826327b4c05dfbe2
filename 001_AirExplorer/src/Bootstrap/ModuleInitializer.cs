/*
 * Declares shared contracts for the rest of the program: an empty static start-up hook, fluent
 * interfaces for building licenses and chaining license checks, enums for license kinds,
 * operations and task states, and delegate types for events about tasks, folders, cloud items and
 * accounts. The code has no logic of its own apart from empty method bodies and fixed enum values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace Bootstrap
{
    internal class ModuleInitializer
    {
        
        private static bool initialized;
        
        /// <summary>
        /// The body is empty, so calling it has no effect in the code shown. DelegateProxyLoader
        /// calls it from both its static and instance constructors.
        /// </summary>
        internal static void Initialize()
        {
        }
        
        public ModuleInitializer()
        {
        }
    }
}
namespace LicenseValidation
{
	/// <summary>
	/// When takes a predicate on a License and returns a chain builder, so the condition can gate
	/// the steps that follow it in the chain.
	/// </summary>
	internal interface IValidationConditionBuilder : Licensing.IFluentInterface
	{
		IValidationChainBuilder When(global::System.Predicate<Licensing.License> predicate);
	}
	internal interface IValidationRunner : Licensing.IFluentInterface
	{
		IValidationResult Run();
	}
	/// <summary>
	/// Each getter/setter pair is marked SpecialName, the form property accessors take. The pairs
	/// hold a condition predicate, a validation predicate and the failure to report.
	/// </summary>
	internal interface ILicenseValidator
	{
		[SpecialName]
		global::System.Predicate<Licensing.License> GetCondition();
		[SpecialName]
		void SetCondition(global::System.Predicate<Licensing.License> value);
		[SpecialName]
		global::System.Predicate<Licensing.License> GetValidation();
		[SpecialName]
		void SetValidation(global::System.Predicate<Licensing.License> value);
		[SpecialName]
		IValidationFailure GetFailureResult();
		[SpecialName]
		void SetFailureResult(IValidationFailure value);
	}
	internal interface IValidationOutcome : Licensing.IFluentInterface
	{
		global::System.Collections.Generic.IEnumerable<IValidationFailure> GetFailures();
	}
	internal interface IValidationFailure
	{
		[SpecialName]
		string GetMessage();
		[SpecialName]
		void SetMessage(string value);
		[SpecialName]
		string GetResolution();
		[SpecialName]
		void SetResolution(string value);
	}
}
namespace Tasks
{
	internal delegate void TaskHandler(TransferTask task);
	internal delegate void TaskGroupHandler(TaskGroup task);
}
namespace Explorer
{
	internal delegate void FolderHandler(FolderNode folder);
}
namespace Licensing
{
	/// <summary>
	/// EditorBrowsable(Never) keeps GetInterfaceType out of editor completion lists, so fluent
	/// chains show only their own methods.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal interface IFluentInterface
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		global::System.Type GetInterfaceType();
	}
	internal interface ILicenseBuilder : IFluentInterface
	{
		ILicenseBuilder SetId(global::System.Guid id);
		ILicenseBuilder SetType(LicenseType type);
		ILicenseBuilder SetExpiration(global::System.DateTime expirationDate);
		ILicenseBuilder SetMaximumUtilization(int duration);
		ILicenseBuilder SetCustomer(string code, string key);
		/// <summary>
		/// This overload takes a code and key and also a callback that can configure the Customer
		/// further.
		/// </summary>
		ILicenseBuilder SetCustomer(string code, string key, global::System.Action<Customer> configureCustomer);
		ILicenseBuilder SetCustomer(global::System.Action<Customer> configureCustomer);
		ILicenseBuilder SetProductFeatures(global::System.Collections.Generic.IDictionary<string, string> productFeatures);
		ILicenseBuilder SetProductFeatures(global::System.Action<LicenseAttributes> configureProductFeatures);
		ILicenseBuilder SetAdditionalAttributes(global::System.Collections.Generic.IDictionary<string, string> additionalAttributes);
		ILicenseBuilder SetAdditionalAttributes(global::System.Action<LicenseAttributes> configureAdditionalAttributes);
		/// <summary>
		/// CreateAndSign ends the builder chain and returns a License. It is the only member here
		/// that does not return the builder.
		/// </summary>
		License CreateAndSign(string licenseKey, string publicKey);
	}
	/// <summary>
	/// Numbering starts at 1, so default(LicenseType), which is 0, matches neither member.
	/// </summary>
	internal enum LicenseType
	{
		Trial = 1,
		Standard = 2
	}
}
namespace Operations
{
	internal enum OperationType
	{
		Download = 0,
		Upload = 1,
		Delete = 2,
		Rename = 3,
		Copy = 4,
		Transfer = 5,
		Move = 6
	}
	internal delegate void NotifyHandler();
	internal delegate void PanelIndexHandler(Explorer.ExplorerPanel param, int index);
	internal delegate void TextEventHandler(object sender, string param);
	/// <summary>
	/// No values are given, so they run from Running = 0 to Cancelled = 6. A default TaskState is
	/// therefore Running.
	/// </summary>
	internal enum TaskState
	{
		Running,
		Paused,
		Error,
		Completed,
		Queued,
		GettingLink,
		Cancelled
	}
	internal delegate void IntValueHandler(int sparame);
	internal delegate void CompletedHandler();
	internal delegate void TaskControlHandler(TaskControl sender);
	internal delegate void ItemOperationHandler(CloudClient.Model.ICloudItem item, bool success, object tag);
	internal delegate void ItemsLoadedHandler(CloudManager manager, global::System.Collections.Generic.List<CloudClient.Model.ICloudItem> items);
	internal delegate void StateChangedHandler(bool state);
	internal delegate void SizeChangedHandler(int newSize);
	/// <summary>
	/// The argument order differs from ItemOperationHandler: here the tag comes before the success
	/// flag.
	/// </summary>
	internal delegate void FolderOperationHandler(CloudClient.Model.ICloudFolder folder, object tag, bool success);
}
namespace Accounts
{
	internal delegate void AccountHandler(CloudClient.Model.Account account);
}
