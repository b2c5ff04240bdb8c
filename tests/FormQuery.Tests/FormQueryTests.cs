using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Cloud.Public;
using FormQuery.Example;
using Xunit;

// The tests delete and load rows in one database; each runs in its own transaction, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FormQuery.Tests
{
    /// <summary>
    /// Runs the forms as the example does, on the rows of data.sql, as clerk1.
    /// </summary>
    public class FormQueryTests
    {
        private static readonly string Data = "begin;\n" + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.sql"));

        /// <summary>
        /// Every list form: its documents for states 0,1,2 and the dates of 2026, newest first (the
        /// stock counts have no store to shut out 3 and 8), and one column that it computes, with
        /// NULL as an empty value; where it lists wms_name, only document 1 has one.
        /// </summary>
        public static TheoryData<string, string, string, string, string> ListForms = new TheoryData<string, string, string, string, string>
        {
            { "DAIndentQuery", "GetMainTable", "2,1", "tznums", ",5" },
            { "DAIndentbhQuery", "GetMainTable", "12,11", "phcynums", ",6" },
            { "DAIndentphQuery", "GetMainTable", "22,21", "phcynums", ",6" },
            { "DAIndentdxQuery", "GetMainTable", "32,31", "phcynums", ",6" },
            { "DAIndentmdQuery", "GetMainTable", "42,41", "phcynums", ",6" },
            { "DAIndepot2Query", "GetMainTable", "2,1", null, null },
            { "DAIndepotplanQuery", "GetMainTable", "2,1", "cynums", "20,6" },
            { "DAInventorymainQuery", "GetMainTable", "8,3,2,1", "damount", ",,,10" },
            { "DAInventorystockQuery", "GetMainTable", "58,53,52,51,8,3,2,1", "sty_j_cost", ",,,,,,,15" },
            { "DAInventorystyleQuery", "GetMainTable", "58,53,52,51", null, null },
            { "DAMakeQuery", "getMainTable", "2,1", "cynums", "20,4" },
            { "DAMoveQuery", "GetMianTable", "2,1", "dscynums", "-20,15" },
            { "DAMoveSellqQuery", "GetMianTable", "2", "dscynums", "-20" },
            { "DAMoveplanQuery", "GetMianTable", "2,1", "dfcynums", "20,6" },
            { "DAMoveplanSellqQuery", "GetMianTable", "12,11", "dfcynums", "20,6" },
            { "DAMsellQuery", "GetMianTable", "2,1", "dscynums", "20,6" },
            { "DAMsellSellqQuery", "GetMianTable", "6,2", "dscynums", "-60,-20" },
            { "DAOutdepotQuery", "GetMainTable", "2,1", null, null },
            { "DAOutdepotplanQuery", "GetMainTable", "2,1", "cynums", "20,4" },
            { "DAOutindentQuery", "GetMainTable", "2,1", "fcfs_nums", ",4" },
            { "DAOutindentchkQuery", "GetMainTable", "2,1", "fhcynums", ",6" },
            { "DAOutindentsetQuery", "GetMainTable", "2,1", "shcynums", "20,6" },
            { "DAOutindentsqQuery", "GetMainTable", "2,1", "spcynums", "20,6" },
            { "DAPlanQuery", "getMainTable", "2,1", null, null },
            { "DAPlan2Query", "GetMainTable", "2,1", "cynums", "20,4" },
            { "DAPlanskedQuery", "GetMainTable", "2,1", "cynums", "20,6" },
            { "DAQuotaQuery", "GetMainTable", "2,1", "pfcynums", "20,6" },
            { "DASellfhQuery", "GetMainTable", "2,1", "sfcynums", "20,6" },
            { "DASellsfhQuery", "GetMainTable", "2,1", "cy_nums", "20,6" },
        };

        public static IEnumerable<object[]> Forms
        {
            get { return ListForms.Select(row => new[] { row[0], row[1] }); }
        }

        /// <summary>
        /// The forms that offer the search box.
        /// </summary>
        public static IEnumerable<object[]> SearchForms
        {
            get
            {
                string[] names = { "DAIndentQuery", "DAIndentbhQuery", "DAIndentphQuery", "DAIndentdxQuery", "DAIndentmdQuery",
                    "DAIndepotplanQuery", "DAInventorymainQuery", "DAInventorystockQuery", "DAInventorystyleQuery",
                    "DAOutindentQuery", "DAOutindentchkQuery", "DAOutindentsetQuery", "DAOutindentsqQuery",
                    "DAQuotaQuery", "DASellfhQuery", "DASellsfhQuery" };
                return Forms.Where(row => names.Contains(row[0]));
            }
        }

        /// <summary>
        /// The forms that take filter_states as an IN list.
        /// </summary>
        public static IEnumerable<object[]> StatesListForms
        {
            get { return Forms.Where(row => (string)row[0] != "DAMsellSellqQuery"); }
        }

        /// <summary>
        /// The forms whose states pass through SqlFilterHelper, which strips quotes.
        /// </summary>
        private static readonly string[] QuotedStatesForms = { "DAOutindentQuery", "DAOutindentsetQuery", "DAOutindentsqQuery",
            "DAPlanQuery", "DAPlan2Query", "DAPlanskedQuery", "DAQuotaQuery", "DASellfhQuery", "DASellsfhQuery" };

        /// <summary>
        /// Loads the rows, runs the setup, then calls the form with the name=value pairs over the
        /// defaults.
        /// </summary>
        private static DataTable Call(string setup, string form, string method, params string[] pairs)
        {
            using (DbBase db = new DbBase(Program.ConnectionString))
            {
                db.GetDataTable(Data + setup);
                string[] defaults = { "--user", "clerk1", "filter_states=0,1,2", "filter_datetype=0", "filter_begdate=2026-01-01", "filter_enddate=2026-12-31" };
                return Program.Run(db, form, method, Program.ReadParams(defaults.Concat(pairs).ToArray()));
            }
        }

        private static List<int> Ids(string form, string method, params string[] pairs)
        {
            return Call("", form, method, pairs).Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["id"])).ToList();
        }

        [Theory]
        [MemberData(nameof(ListForms))]
        public void ListFormListsItsDocuments(string form, string method, string ids, string column, string values)
        {
            DataTable table = Call("", form, method, "filter_search_text=D00");
            Assert.Equal(ids, string.Join(",", table.Rows.Cast<DataRow>().Select(row => row["id"])));
            if (column != null)
            {
                Assert.Equal(values, string.Join(",", table.Rows.Cast<DataRow>().Select(row => row[column])));
            }
            if (table.Columns.Contains("wms_name"))
            {
                Assert.All(table.Rows.Cast<DataRow>(), row => Assert.Equal(Convert.ToInt32(row["id"]) % 10 == 1 ? "picked" : "", row["wms_name"].ToString()));
            }
        }

        [Theory]
        [InlineData("DADepotMove")]
        [InlineData("DADepotMsell")]
        public void BatchFormSumsTheSelectedDocumentsBySize(string form)
        {
            DataTable table = Call("", form, "getBatchForm", "main_data=[{\"id\":1},{\"id\":2}]");
            IEnumerable<string> rows = table.Rows.Cast<DataRow>().Select(row => row["单号"] + " " + row["尺码"] + " " + row["单据数量"]);
            Assert.Equal(new[] { "D001 M 4", "D001 S 5", "D002 S 5" }, rows.OrderBy(row => row, StringComparer.Ordinal));
        }

        [Theory]
        [InlineData("DADepotMove")]
        [InlineData("DADepotMsell")]
        public void BatchFormRejectsAnEmptySelection(string form)
        {
            ResultException e = Assert.Throws<ResultException>(() => Call("", form, "getBatchForm", "main_data=[]"));
            Assert.Equal("没有选择单据！", e.Message);
        }

        /// <summary>
        /// Document n is id % 10: 7 was created in 2025, 2, 6 and 7 checked in 2026, 2 and 6
        /// confirmed in 2025 (DAMsellSellqQuery: received).
        /// </summary>
        [Theory]
        [MemberData(nameof(Forms))]
        public void DateTypePicksTheDateColumn(string form, string method)
        {
            List<int> all = Ids(form, method, "filter_datetype=9");
            Assert.Contains(all, id => id % 10 == 7);
            Assert.Equal(all.Where(id => id % 10 != 7), Ids(form, method, "filter_datetype=0"));
            Assert.Equal(all.Where(id => id % 10 == 2 || id % 10 == 6 || id % 10 == 7), Ids(form, method, "filter_datetype=1"));
            Assert.Equal(all.Where(id => id % 10 != 2 && id % 10 != 6), Ids(form, method, "filter_datetype=2"));
        }

        [Theory]
        [MemberData(nameof(Forms))]
        public void CrUserKeepsTheUsersOwnDocuments(string form, string method)
        {
            List<int> all = Ids(form, method);
            Assert.Contains(all, id => id % 10 == 2);
            Assert.Equal(all.Where(id => id % 10 != 2), Ids(form, method, "filter_cr_user=1"));
        }

        [Theory]
        [MemberData(nameof(SearchForms))]
        public void SearchTextMatchesCodeCzCodeBillOrComment(string form, string method)
        {
            List<int> all = Ids(form, method);
            Assert.Equal(all, Ids(form, method, "filter_search_text="));
            Assert.Equal(all.Where(id => id % 10 == 1), Ids(form, method, "filter_search_text=D001"));
            Assert.Equal(all.Where(id => id % 10 == 2), Ids(form, method, "filter_search_text=CZ2"));
            Assert.Equal(all.Where(id => id % 10 == 1), Ids(form, method, "filter_search_text=BL1"));
            Assert.Equal(all.Where(id => id % 10 == 2), Ids(form, method, "filter_search_text=CM2"));
        }

        /// <summary>
        /// Only integers reach the IN list, and none lists nothing; SqlFilterHelper also takes quoted
        /// ones.
        /// </summary>
        [Theory]
        [MemberData(nameof(StatesListForms))]
        public void StatesListKeepsOnlyIntegers(string form, string method)
        {
            List<int> all = Ids(form, method);
            List<int> listed = Ids(form, method, "filter_states= 1 ,x,'2'");
            Assert.Equal(QuotedStatesForms.Contains(form) ? all : all.Where(id => id % 10 != 2), listed);
            Assert.Empty(Ids(form, method, "filter_states=x"));
        }

        /// <summary>
        /// 0 is neither checked nor received (document 2), 1 checked (6), 2 received (7); another
        /// value matches nothing, and three or more values match all.
        /// </summary>
        [Theory]
        [InlineData("0", "2")]
        [InlineData("1", "6")]
        [InlineData("2", "7")]
        [InlineData("2,1", "7,6")]
        [InlineData("1,0", "6,2")]
        [InlineData("0,1,2", "7,6,2")]
        [InlineData("", "")]
        [InlineData("5,1", "6")]
        [InlineData("0,1,2,0", "7,6,2")]
        public void SellqStatesPickReceivingConditions(string states, string ids)
        {
            Assert.Equal(ids, string.Join(",", Ids("DAMsellSellqQuery", "GetMianTable", "filter_datetype=9", "filter_states=" + states)));
        }

        /// <summary>
        /// tznums is the order's own whatever date the list is filtered on: order 1, created in 2026,
        /// checked in 2025.
        /// </summary>
        [Fact]
        public void IndentTznumsIgnoresTheDateFilter()
        {
            DataTable table = Call("", "DAIndentQuery", "GetMainTable", "filter_datetype=1", "filter_begdate=2025-01-01", "filter_enddate=2025-12-31");
            Assert.Equal("1 5", string.Join(",", table.Rows.Cast<DataRow>().Select(row => row["id"] + " " + row["tznums"])));
        }

        /// <summary>
        /// The picking list filters the pick state that it shows: sale 1 (state 1) picked as 3.
        /// </summary>
        [Fact]
        public void PickingListFiltersThePickState()
        {
            DataTable table = Call("update dbo.u_sellpick set states = 3 where code = 1", "DASellsfhQuery", "GetMainTable", "filter_states=3,2");
            Assert.Equal("2 2,1 3", string.Join(",", table.Rows.Cast<DataRow>().Select(row => row["id"] + " " + row["states"])));
        }

        /// <summary>
        /// Granting one kind in full lets in the documents that only it shut out: 3 (selected, no
        /// access) and 8 (not selected) by store or supplier, 4 and 9 by depot, 5 by styles; the stock
        /// counts list 3 and 8 already.
        /// </summary>
        [Theory]
        [InlineData("update dbo.sys_power set selection = 1, access = 1 where kind = 'setdpt'", "DAIndentQuery", "GetMainTable", "8,3,2,1")]
        [InlineData("update dbo.sys_power set selection = 1, access = 1 where kind = 'getdpt'", "DAIndentQuery", "GetMainTable", "9,4,2,1")]
        [InlineData("update dbo.sys_power set selection = 1, access = 1 where kind = 'sty'", "DAIndentQuery", "GetMainTable", "5,2,1")]
        [InlineData("update dbo.sys_power set selection = 1, access = 1 where kind = 'dpt'", "DAInventorymainQuery", "GetMainTable", "9,8,4,3,2,1")]
        [InlineData("update dbo.sys_power set selection = 1, access = 1 where kind = 'supp'", "DAPlanQuery", "getMainTable", "8,3,2,1")]
        public void EachPowerKindShutsOutItsDocuments(string grant, string form, string method, string ids)
        {
            DataTable table = Call(grant, form, method);
            Assert.Equal(ids, string.Join(",", table.Rows.Cast<DataRow>().Select(row => row["id"])));
        }
    }
}
