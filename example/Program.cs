/*
 * Runs a query class from the DataAccess assembly, chosen by name, and prints its rows as
 * tab-separated text. Main opens one DbBase for the whole run and builds a CloudParamEntity from
 * the arguments with ReadParams. It passes both to Run, which calls the method by reflection and
 * loads the result. A ResultException from the form prints its message and exits with 1.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.FormQuery.DataAccess;

namespace FormQuery.Example
{
    /// <summary>
    /// 平台的调用方：按名称创建查询类并调用方法，然后读出结果
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// FORMQUERY_DB, else the stand-in database that stubs/start-db.sh starts.
        /// </summary>
        public static string ConnectionString
        {
            // The ?? default applies only when the variable is unset; a set but empty value is
            // passed to DbBase unchanged.
            get { return Environment.GetEnvironmentVariable("FORMQUERY_DB") ?? "Host=localhost;Username=formquery;Password=formquery;Database=formquery"; }
        }

        /// <summary>
        /// Usage: CLASS METHOD [--user NAME] [name=value ...]
        /// </summary>
        public static int Main(string[] args)
        {
            // Run must read the result on this same connection, so the DbBase stays open until all
            // output is written.
            using (DbBase db = new DbBase(ConnectionString))
            {
                CloudParamEntity p = ReadParams(args.Skip(2).ToArray());
                DataTable table;
                try
                {
                    // If fewer than two arguments are given, args[0] or args[1] throws
                    // IndexOutOfRangeException here.
                    table = Run(db, args[0], args[1], p);
                }
                catch (ResultException e)
                {
                    Console.WriteLine(e.Message);
                    return 1;
                }
                // The first line holds the column names; DBNull values print as empty text.
                Console.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine(string.Join("\t", row.ItemArray));
                }
                return 0;
            }
        }

        /// <summary>
        /// The form's fields from name=value arguments, and the user after --user.
        /// </summary>
        public static CloudParamEntity ReadParams(string[] args)
        {
            CloudParamEntity p = new CloudParamEntity();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--user")
                {
                    // If "--user" is the last argument, args[++i] throws.
                    p.UserName = args[++i];
                }
                else
                {
                    // An argument without '=' gives -1, and Substring then throws. For "a=b=c", a
                    // is set to "b=c". When a name repeats, the last value wins.
                    int equals = args[i].IndexOf('=');
                    p.Add(args[i].Substring(0, equals), args[i].Substring(equals + 1));
                }
            }
            return p;
        }

        /// <summary>
        /// Calls the form's method and reads what it made: a returned select statement as it is, a
        /// returned table name ordered by system_xuhao.
        /// </summary>
        public static DataTable Run(DbBase db, string className, string methodName, CloudParamEntity p)
        {
            Type type = typeof(DAIndentQuery).Assembly.GetType("RENVAREX.FormQuery.DataAccess." + className, true);
            string result;
            try
            {
                // The method name is case-sensitive, so "getMainTable" and "GetMainTable" are
                // different methods.
                result = (string)type.GetMethod(methodName).Invoke(Activator.CreateInstance(type), new object[] { db, p });
            }
            catch (TargetInvocationException e) when (e.InnerException is ResultException)
            {
                // Invoke wraps exceptions, so this unwraps only ResultException, letting Main
                // print the form's message.
                throw e.InnerException;
            }
            // "SELECT id FROM t" runs as is. "tmp_x" becomes "select * from tmp_x order by
            // system_xuhao".
            if (result.StartsWith("select ", StringComparison.OrdinalIgnoreCase))
            {
                return db.GetDataTable(result);
            }
            return db.GetDataTable("select * from " + result + " order by system_xuhao");
        }
    }
}
