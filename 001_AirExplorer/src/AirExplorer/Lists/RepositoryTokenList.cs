/*
 * Moves one list element from index col_max to flagspool and shifts the elements between them by
 * one place; equal or out-of-range indices leave the list unchanged.
 */
using System;
using System.Collections.Generic;

namespace AirExplorer.Lists
{
    static class RepositoryTokenList
    {
        public static void MapStub<T>(this List<T> info, int col_max, int flagspool)
        {
            if (col_max != flagspool && 0 <= col_max && col_max < info.Count && 0 <= flagspool && flagspool < info.Count)
            {
                int iterator = 0;
                T x = info[col_max];
                if (col_max < flagspool)
                {
                    // For example, moving [A,B,C,D] from 1 to 3 shifts C and D left, then B lands
                    // at 3, giving [A,C,D,B].
                    iterator = col_max; while (iterator < flagspool) { info[iterator] = info[iterator + 1]; iterator++; }
                }
                else
                {
                    iterator = col_max; while (iterator > flagspool) { info[iterator] = info[iterator - 1]; iterator--; }
                }
                info[flagspool] = x;
            }
        }
    }
}
