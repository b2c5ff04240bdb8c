using System.Collections.Generic;

namespace RENVAREX.FormQuery.DataAccess
{
    /// <summary>
    /// Helper for list filters whose values must be spliced straight into SQL text.
    /// </summary>
    internal static class SqlFilterHelper
    {
        /// <summary>
        /// 只保留逗号分隔的整数值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToIntList(string value)
        {
            List<string> items = new List<string>();
            if (!string.IsNullOrEmpty(value))
            {
                foreach (string item in value.Split(','))
                {
                    int number;
                    // Spaces and single quotes are stripped, so "'1', 2" still parses. Items that
                    // are not integers, like "x", are dropped without error.
                    if (int.TryParse(item.Trim().Trim('\''), out number))
                    {
                        items.Add(number.ToString());
                    }
                }
            }
            // The result is rebuilt from parsed ints, so it holds only digits, minus signs and
            // commas, or is "null" when none parse. Example: "'1', 2,x" gives "1,2".
            return items.Count > 0 ? string.Join(",", items.ToArray()) : "null";
        }
    }
}
