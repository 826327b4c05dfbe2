using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using AirExplorer.Serialization;
using Renci.Common;
using Renci.Schemes;
using AirExplorer.Expressions;
using Renci.Transport;

namespace AirExplorer.Services
{
	//
	// Summary:
	//     This class implements the IComparer interface for a KeyValuePair of IssuerCollection
	//     and ListViewItem. This class is used to sort the list view in ascending
	//     or descending orders, and using different parameters.
	internal class ParamsSchema : IComparer<KeyValuePair<IssuerCollection, ListViewItem>>
	{
		//
		// Summary:
		//     Specify what to compare against
		public int _RefSchema;

		//
		// Summary:
		//     Specify is it ascending or descending
		public bool _MethodSchema = true;

		//
		// Summary:
		//     Compare method
		public int Compare(KeyValuePair<IssuerCollection, ListViewItem> xpar, KeyValuePair<IssuerCollection, ListViewItem> ypar)
		{
			int result;
			try
			{
				// An InitializerAttributeService entry sorts before an InfoObserverSchema entry
				// whatever the direction, because this check runs before the operands are swapped.
				if (xpar.Key is InitializerAttributeService && ypar.Key is InfoObserverSchema)
				{
					return -1;
				}
				if (ypar.Key is InitializerAttributeService && xpar.Key is InfoObserverSchema)
				{
					return 1;
				}
				IssuerCollection issuerCollection = xpar.Key;
				IssuerCollection issuerCollection2 = ypar.Key;
				// Descending order is made by swapping the operands, so every key below compares
				// in reverse.
				if (!_MethodSchema)
				{
					IssuerCollection issuerCollection3 = issuerCollection;
					issuerCollection = issuerCollection2;
					issuerCollection2 = issuerCollection3;
				}
				// An unknown _RefSchema value leaves 1, so x always counts as greater.
				int num = 1;
				switch (_RefSchema)
				{
					case 0:
						// The OrderBatchCreator parts are compared only when both sides have
						// exactly three of them; otherwise the names are compared.
						if (issuerCollection.OrderBatchCreator().Length == 3 && issuerCollection2.OrderBatchCreator().Length == 3)
						{
							num = StatusBaseExpression.FlushStub(issuerCollection.OrderBatchCreator(), issuerCollection2.OrderBatchCreator());
						}
						else
						{
							num = StatusBaseExpression.FlushStub(issuerCollection.Name, issuerCollection2.Name);
						}
						break;
					case 1:
						num = issuerCollection.Size.CompareTo(issuerCollection2.Size);
						break;
					case 2:
						num = issuerCollection.WriteMock().CompareTo(issuerCollection2.WriteMock());
						break;
					case 3:
						{
							// Entries are compared by the strings DestroyReader returns for their
							// names, not by the names themselves.
							string text = HelperAdvisor.VisitReader().DestroyReader(issuerCollection.Name);
							string text2 = HelperAdvisor.VisitReader().DestroyReader(issuerCollection2.Name);
							num = text.CompareTo(text2);
							break;
						}
				}
				result = num;
			}
			catch
			{
				// Any exception while comparing makes the pair equal, so one bad entry does not
				// abort the sort.
				result = 0;
			}
			return result;
		}
	}
}
