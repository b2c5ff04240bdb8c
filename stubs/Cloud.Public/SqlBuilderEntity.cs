// Stand-in for the platform's Cloud.Public library: builds a statement and runs it on PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Cloud.Public.Entity
{
    /// <summary>
    /// SQL 构建：@@temptable、##power@KIND 和键列表名在执行前换成会话临时表
    /// </summary>
    public class SqlBuilderEntity
    {
        private readonly DbBase db;
        private readonly CloudParamEntity p;
        private readonly StringBuilder sql = new StringBuilder();

        public SqlBuilderEntity(DbBase db) : this(db, null)
        {
        }

        public SqlBuilderEntity(DbBase db, CloudParamEntity p)
        {
            this.db = db;
            this.p = p;
        }

        /// <summary>
        /// The session temp table that @@temptable stands for.
        /// </summary>
        public string TableName { get; } = "tmp_" + Guid.NewGuid().ToString("N");

        public void AppendLine(string text)
        {
            sql.AppendLine(text);
        }

        public void Execute()
        {
            Execute(null);
        }

        public void Execute(object parameters)
        {
            string text = sql.ToString().Replace("@@temptable", "temp " + TableName);
            // ##power@KIND: the user's permissions of that kind
            Dictionary<string, string> power = new Dictionary<string, string>();
            text = Regex.Replace(text, @"##power@(\w+)", match =>
            {
                string kind = match.Groups[1].Value;
                if (!power.ContainsKey(kind))
                {
                    power[kind] = TableName + "_" + kind;
                    Run("create temp table " + power[kind] + " as select id, selection, access from dbo.sys_power where user_name = @user and kind = @kind",
                        new { user = p.UserName, kind });
                }
                return power[kind];
            });
            foreach (KeyValuePair<string, DataTable> keys in db.KeyLists)
            {
                string name = TableName + "_" + keys.Key.TrimStart('@');
                DataColumn column = keys.Value.Columns["value"];
                Array values = Array.CreateInstance(column.DataType, keys.Value.Rows.Count);
                for (int i = 0; i < values.Length; i++)
                {
                    values.SetValue(keys.Value.Rows[i][column], i);
                }
                Run("create temp table " + name + " as select unnest(@keys) as value", new { keys = values });
                text = text.Replace(keys.Key, name);
            }
            db.KeyLists.Clear();
            Run(text, parameters);
        }

        /// <summary>
        /// Runs the text with each public property as @name; strings go untyped, so the server
        /// converts them as the column needs.
        /// </summary>
        private void Run(string text, object parameters)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(text, db.Connection))
            {
                if (parameters != null)
                {
                    foreach (PropertyInfo property in parameters.GetType().GetProperties())
                    {
                        object value = property.GetValue(parameters);
                        NpgsqlParameter parameter = new NpgsqlParameter(property.Name, value ?? DBNull.Value);
                        if (value is string)
                        {
                            parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
                        }
                        command.Parameters.Add(parameter);
                    }
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
