/*
 * Fills one License through chained calls. Each call sets part of it and returns the builder, and
 * WithCustomFeature ends the chain by returning the License itself. The License is created once in
 * the constructor, so calls on the same builder add up on that one instance.
 */
namespace Ordering
{
using System;
using System.Collections.Generic;
using Ordering.Contracts;
using Licenses;
using Fluent;
using Customers;
using App.Licensing;
using Features;

internal class OrderBuilder : IFluentInterface, IOrderBuilder
{
	private readonly License license;

	public OrderBuilder()
	{
		license = new License();
	}

	public IOrderBuilder WithId(Guid id)
	{
		license.Id = id;
		return this;
	}

	public IOrderBuilder WithType(LicenseType type)
	{
		license.Type = type;
		return this;
	}

	public IOrderBuilder WithExpiration(DateTime expiration)
	{
		// Stored in UTC; ToUniversalTime treats a value of Unspecified kind as local time.
		license.Expiration = expiration.ToUniversalTime();
		return this;
	}

	public IOrderBuilder WithQuantity(int quantity)
	{
		license.Quantity = quantity;
		return this;
	}

	public IOrderBuilder WithCustomer(string name, string email)
	{
		license.Customer.Name = name;
		license.Customer.Email = email;
		return this;
	}

	/// <summary>
	/// Name and email are set before the callback runs, so the callback sees them and can override
	/// them.
	/// </summary>
	public IOrderBuilder WithCustomer(string name, string email, Action<Customer> configureCustomer)
	{
		license.Customer.Name = name;
		license.Customer.Email = email;
		configureCustomer(license.Customer);
		return this;
	}

	public IOrderBuilder WithCustomer(Action<Customer> configureCustomer)
	{
		configureCustomer(license.Customer);
		return this;
	}

	public IOrderBuilder WithProductFeatures(IDictionary<string, string> productFeatures)
	{
		license.ProductFeatures.AddAll(productFeatures);
		return this;
	}

	public IOrderBuilder WithProductFeatures(Action<FeatureCollection> configureProductFeatures)
	{
		configureProductFeatures(license.ProductFeatures);
		return this;
	}

	public IOrderBuilder WithAdditionalAttributes(IDictionary<string, string> additionalAttributes)
	{
		license.GetAdditionalAttributes().AddAll(additionalAttributes);
		return this;
	}

	public IOrderBuilder WithAdditionalAttributes(Action<FeatureCollection> configureAdditionalAttributes)
	{
		configureAdditionalAttributes(license.GetAdditionalAttributes());
		return this;
	}

	/// <summary>
	/// Returns the License, not the builder, so it must come last in a chain; later calls on the
	/// same builder still change the License already returned.
	/// </summary>
	public License WithCustomFeature(string name, string value)
	{
		license.AddCustomFeature(name, value);
		return license;
	}

	Type IFluentInterface.GetBuilderType()
	{
		return GetType();
	}
}
}
