/*
 * Moves an element by shifting those in between one place; equal or out-of-range indexes do
 * nothing. [a,b,c,d] moved from 0 to 2 gives [b,c,a,d].
 */
using System;
using System.Collections.Generic;

namespace ListUtils
{
	internal static class ListExtensions
	{
		public static void MoveItem<T>(this List<T> list, int from, int to)
		{
			if (from != to && 0 <= from && from < list.Count && 0 <= to && to < list.Count)
			{
				int idx = 0;
				T item = list[from];
				
				if (from < to)
				{
					for (idx = from; idx < to; idx++)
					{
						list[idx] = list[idx + 1];
					}
				}
				else
				{
					for (idx = from; idx > to; idx--)
					{
						list[idx] = list[idx - 1];
					}
				}

				list[to] = item;
			}
		}
	}
}
