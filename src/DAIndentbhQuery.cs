/*
 * Lists u_indent orders with d_type 1 in a temp table and returns the table's name. GetMainTable
 * joins each order to its two depots, its allocation reference and the summed shipment refnums of
 * the quotas created from it. It then narrows by state, one chosen date column, creator, search
 * text and permission tables before a single parameterised Execute.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAIndentbhQuery
    {
        public string GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sqb = new SqlBuilderEntity(db, p);
            // Worked example: znums 20, refnums 12 and fhnums 15 give phcynums 8 and fhcynums 5.
            // When either left join finds nothing, the matching difference is NULL.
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
            WHERE 1=1 and a.d_type=1");
            // Keeps only the pieces that parse as integers, so "1, 2,x" becomes "1,2" and only
            // digits reach the concatenated IN list. An empty or null value gives "in(null)", which
            // lists nothing.
            string filter_states = string.Join(",", (p.Get("filter_states").Value ?? "").Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }).DefaultIfEmpty("null"));
            sqb.AppendLine(string.Format(" and a.states in({0})", filter_states));
            // Only 0, 1 or 2 select a date column: cr_date, chk_date or sure_date. Other values
            // leave the date range unused.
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
                // This clause is added when the filter_cr_user parameter is present, and it
                // compares cr_name with p.UserName.
                sqb.AppendLine("and a.cr_name = @username");
            }
            //条件过滤
            if (p.CheckParameter("filter_search_text"))
            {
                // A search that is present but empty adds no clause, so every order passes this
                // step.
                if (p.Get("filter_search_text").Value != "")
                {
                    sqb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //权限过滤
            sqb.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // Shipping depots must be marked selection=1 and access=1 in ##power@getdpt, just as
            // ordering depots are in ##power@setdpt.
            sqb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // An order is kept if at least one of its style rows is allowed in ##power@sty.
            sqb.AppendLine(" and a.id in(select code from dbo.u_indentstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            // All four values are bound whether or not their clauses were appended.
            sqb.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                filter_search_text = p.Get("filter_search_text").Value,
                username = p.UserName,
            });
            return sqb.TableName;
        }
    }
}
