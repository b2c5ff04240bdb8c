using System;
using System.Collections.Generic;

namespace RENVAREX.FormQuery.DataAccess
{
    /// <summary>
    /// 查询条件辅助
    /// </summary>
    internal static class FilterHelper
    {
        /// <summary>
        /// 将逗号分隔的状态值限定为整数列表
        /// </summary>
        public static String ToIntList(String value)
        {
            // Only items that parse as integers are kept, so the result can be placed straight
            // into an SQL IN list. Example: "1, 2,x" gives "1,2".
            List<String> items = new List<String>();
            // A null value, or one with no integers, gives "null", which matches no state.
            if (value != null)
            {
                foreach (String item in value.Split(','))
                {
                    int state;
                    if (int.TryParse(item.Trim(), out state))
                    {
                        // Re-emitting the parsed number normalises the text, so " 03" becomes "3".
                        items.Add(state.ToString());
                    }
                }
            }
            return items.Count > 0 ? String.Join(",", items.ToArray()) : "null";
        }
    }
}
