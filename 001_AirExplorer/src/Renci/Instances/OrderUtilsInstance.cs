/*
 * Orders ListViewItems by the PrototypeCode stored in each item's Tag, with testsTokenizer
 * choosing the key; both Tags must hold a PrototypeCode or the casts throw. Setting
 * _InitializerTokenizer to false swaps the arguments, which reverses the order.
 */
using AirExplorer.Annotations;
using Renci.Common;
using System;
using System.Collections;
using System.Windows.Forms;

namespace Renci.Instances
{
	// Item comparer
	class OrderUtilsInstance : IComparer
	{
		public int testsTokenizer;

		public int Compare(object xpar, object ypar)
		{
			if (!_InitializerTokenizer)
			{
				object temp = xpar;
				xpar = ypar;
				ypar = temp;
			}

			PrototypeCode itemx = (PrototypeCode)((ListViewItem)xpar).Tag;
			PrototypeCode itemy = (PrototypeCode)((ListViewItem)ypar).Tag;

			// Any other column value keeps 1, so every x sorts after y.
			int result = 1;

			switch (testsTokenizer)
			{
				// Compare file/dir names
				case 0:
					result = itemx.Name.CompareTo(itemy.Name);
					break;

				// Compare sizes
				case 1:
					long xsize = itemx.Size;
					result = xsize.CompareTo(itemy.Size);
					break;

				// Compare ColumnModifiedTime 
				case 2:
					result = itemx.WriteMock().CompareTo(itemy.WriteMock());
					break;

				case 3:
					string xExtension = HelperAdvisor.VisitReader().DestroyReader(itemx.Name);
					string yExtension = HelperAdvisor.VisitReader().DestroyReader(itemy.Name);
					result = xExtension.CompareTo(yExtension);
					break;

                // Compare ColumnOwner 
                case 4:
					result = itemx.SetupMap().Name.CompareTo(itemy.SetupMap().Name);
					break;

				// Compare sub-item texts
				case 5:
                    // Column 5 compares the texts of sub-item 5. A missing sub-item throws, and
                    // the pair then counts as equal.
                    try
                    {
						result = ((ListViewItem)xpar).SubItems[testsTokenizer].Text.CompareTo(
							((ListViewItem)ypar).SubItems[testsTokenizer].Text);
                    }
                    catch
                    {
						return 0;
                    }
					break;
			}

			return result;
		}

		public bool _InitializerTokenizer = true;
	}
}
