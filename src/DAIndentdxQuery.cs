/*
 * Fills a temp table with u_indent orders of d_type 3 and returns its name for the caller to
 * query. GetMainTable appends filters to one SELECT INTO in order: states, one date range,
 * creator, search text, then depot and style permissions. It finishes with one Execute that binds
 * the dates, search text and user name.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAIndentdxQuery
    {
        public string GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sqb = new SqlBuilderEntity(db, p);
            // e sums refnums over every u_quota whose cz_id is the order, so two quotas with 6 and
            // 4 give fhnums 10, and znums 12 leaves fhcynums 2.
            sqb.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
            a.*, d.refnums AS phnums,(a.znums-d.refnums) AS phcynums,
            (a.znums-e.fhnums) AS fhcynums,e.fhnums,
            b.depotid AS setdepotid ,b.s_name AS setdepot_name,
            c.depotid AS depotid ,c.s_name AS depot_name
            into @@temptable
            FROM dbo.u_indent a
            --订货店铺
            INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
            --发货仓库
            INNER JOIN dbo.b_depot c ON a.depot_id = c.id
            LEFT JOIN dbo.u_form_ref d ON a.id = d.code
            LEFT JOIN (
            SELECT a.cz_id, SUM(b.refnums) AS fhnums FROM u_quota a
            INNER JOIN u_form_ref b ON b.code = a.id GROUP BY a.cz_id) e ON e.cz_id = a.id
            WHERE 1=1 and a.d_type=3");
            // Non-integer pieces are dropped before concatenation, so only digits reach SQL. An
            // empty filter yields "in(null)", which lists nothing.
            string filter_states = string.Join(",", (p.Get("filter_states").Value ?? "").Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }).DefaultIfEmpty("null"));
            sqb.AppendLine(string.Format(" and a.states in({0})", filter_states));
            // Each branch tests filter_datetype again; at most one can match, and values outside 0
            // to 2 skip date filtering.
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                sqb.AppendLine(" and a.cr_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 1)
            {
                sqb.AppendLine(" and a.chk_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 2)
            {
                sqb.AppendLine(" and a.sure_date between @begdate and @enddate");
            }
            //审单员
            if (p.CheckParameter("filter_cr_user"))
            {
                // This compares cr_name with p.UserName, which is the logged-in caller rather than
                // a value from the filter.
                sqb.AppendLine("and a.cr_name = @username");
            }
            //条件过滤
            if (p.CheckParameter("filter_search_text"))
            {
                // Both checks are needed: the parameter must be present and non-empty before the
                // LIKE clause is added.
                if (p.Get("filter_search_text").Value != "")
                {
                    sqb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //权限过滤
            sqb.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // The depot clauses require both the ordering and shipping depot to be marked
            // selection=1 and access=1 in the session's ##power tables.
            sqb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // A single allowed style row in u_indentstyle is enough to keep the order.
            sqb.AppendLine(" and a.id in(select code from dbo.u_indentstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            sqb.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                filter_search_text = p.Get("filter_search_text").Value,
                username = p.UserName,
            });
            // The returned name is the builder's table that the into @@temptable target fills.
            return sqb.TableName;
        }
    }
}
