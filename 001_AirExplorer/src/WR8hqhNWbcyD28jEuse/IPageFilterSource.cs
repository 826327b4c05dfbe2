/*
 * Exposes two settable predicates that test License values, plus one settable ValidationIssue
 * policy value.
 */
using System;

namespace WR8hqhNWbcyD28jEuse
{
	internal interface IPageFilterSource
	{
		Predicate<ygGFRbN7ya0MvJxmpEp.License> PageFilter { get; set; }

		Predicate<ygGFRbN7ya0MvJxmpEp.License> ReservedPageFilter { get; set; }

		IrOP8SNrAxZEiHFi5dv.ValidationIssue PagePolicy { get; set; }
	}
}
