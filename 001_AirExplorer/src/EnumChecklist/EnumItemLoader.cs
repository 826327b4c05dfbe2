/*
 * Fills a check-list with one item per enum member, labeled from resources, and returns the OR of
 * all included values in allFlags.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
namespace EnumChecklist
{
    internal static class EnumItemLoader
    {
        public static void FillLocalizedEnumItems(System.Collections.IList items, Type enumType, System.Resources.ResourceManager resources, string prefix, out long allFlags, string[] excludedNames = null)
        {
            items.Clear();
            allFlags = 0L;
            if (prefix == null)
            {
                prefix = string.Empty;
            }
            Array values = Enum.GetValues(enumType);
            string[] names = Enum.GetNames(enumType);
            for (int i = 0; i < values.Length; i++)
            {
                long num = Convert.ToInt64(values.GetValue(i));
                // Excluded names contribute neither an item nor any bits to allFlags.
                if (excludedNames == null || Array.IndexOf<string>(excludedNames, names[i]) == -1)
                {
                    allFlags |= num;
                    // Looks up prefix plus member name, so prefix "Days_" and member Monday give
                    // "Days_Monday"; a null or empty result falls back to the bare name.
                    string text = resources.GetString(prefix + names[i], CultureInfo.CurrentUICulture);
                    if (string.IsNullOrEmpty(text))
                    {
                        text = names[i];
                    }
                    items.Add(new Microsoft.Win32.TaskScheduler.DropDownCheckListItem(text, num));
                }
            }
        }
    }
}
