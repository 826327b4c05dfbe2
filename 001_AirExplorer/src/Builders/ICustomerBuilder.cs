/*
 * Declares a fluent builder contract for customer records. It has setters for id, provider, date
 * and count, plus customer, product feature and attribute setters that take either plain values or
 * a configuration callback, each returning ICustomerBuilder so calls chain.
 */
using System;
using System.Collections.Generic;
using Customers;
using Providers;
using Security;
using Products;
using BuilderCore;

namespace Builders
{
	internal interface ICustomerBuilder : IBaseBuilder
	{
		ICustomerBuilder WithId(Guid id);

		ICustomerBuilder WithProvider(ProviderKind provider);

		ICustomerBuilder WithDate(DateTime date);

		ICustomerBuilder WithCount(int count);

		ICustomerBuilder WithCustomer(string customerKey, string customerName);

		ICustomerBuilder WithCustomer(string customerKey, string customerName, Action<CustomerSettings> configureCustomer);

		ICustomerBuilder WithCustomer(Action<CustomerSettings> configureCustomer);

		ICustomerBuilder WithProductFeatures(IDictionary<string, string> productFeatures);

		ICustomerBuilder WithProductFeatures(Action<ProductFeatureSettings> configureProductFeatures);

		ICustomerBuilder WithAttributes(IDictionary<string, string> additionalAttributes);

		ICustomerBuilder WithAttributes(Action<ProductFeatureSettings> configureAdditionalAttributes);

		/// <summary>
		/// Returns Credentials instead of the builder, so it ends a chain.
		/// </summary>
		Credentials WithCredentials(string userName, string password);
	}
}
