// Stand-in for the platform's Cloud.Public library: JSON arrays of selected rows.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;

namespace Cloud.Public
{
    public static class JsonHelper
    {
        /// <summary>
        /// The objects of a JSON array.
        /// </summary>
        public static DbArray JsonToDbArray(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return new DbArray(document.RootElement.EnumerateArray().Select(row => row.Clone()).ToList());
            }
        }
    }

    /// <summary>
    /// 选中的行
    /// </summary>
    public class DbArray
    {
        private readonly List<JsonElement> rows;

        internal DbArray(List<JsonElement> rows)
        {
            this.rows = rows;
        }

        public int Count
        {
            get { return rows.Count; }
        }

        /// <summary>
        /// One column "value" holding each row's key; whole numbers stay numbers, so the list
        /// compares with int ids.
        /// </summary>
        public DataTable AsTableForKey(string key)
        {
            List<JsonElement> keys = rows.Select(row => row.GetProperty(key)).ToList();
            bool numbers = keys.All(k => k.ValueKind == JsonValueKind.Number);
            DataTable table = new DataTable();
            table.Columns.Add("value", numbers ? typeof(long) : typeof(string));
            foreach (JsonElement k in keys)
            {
                table.Rows.Add(numbers ? (object)k.GetInt64() : k.ToString());
            }
            return table;
        }
    }
}
