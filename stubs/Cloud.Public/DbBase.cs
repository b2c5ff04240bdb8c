// Stand-in for the platform's Cloud.Public library: the database connection, on PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace Cloud.Public
{
    /// <summary>
    /// 数据库连接，保持一个打开的连接，会话临时表在 Execute 之后仍可读取
    /// </summary>
    public class DbBase : IDisposable
    {
        internal NpgsqlConnection Connection { get; }

        /// <summary>
        /// Key lists for the next Execute, by the name the SQL uses.
        /// </summary>
        internal Dictionary<string, DataTable> KeyLists { get; } = new Dictionary<string, DataTable>();

        public DbBase(string connectionString)
        {
            Connection = new NpgsqlConnection(connectionString);
            Connection.Open();
        }

        /// <summary>
        /// 为下一次 Execute 登记键列表
        /// </summary>
        public void AddParameterKeyList(string name, DataTable table)
        {
            KeyLists[name] = table;
        }

        /// <summary>
        /// Runs a select and returns its rows.
        /// </summary>
        public DataTable GetDataTable(string sql)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(sql, Connection))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}
