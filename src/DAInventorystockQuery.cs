/*
 * Lists u_inventory documents of every d_type in a temp table and returns its name. GetMainTable
 * joins the depot, print info and per-document style cost totals into one SELECT INTO. It adds
 * state, date, creator, search, depot and style permission filters, then executes once with named
 * parameters.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAInventorystockQuery
    {
        public string GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sqb = new SqlBuilderEntity(db, p);
            // Unlike DAInventorymainQuery, neither the outer query nor the cost subquery limits
            // d_type. h still yields one row per document, for example 3 lines at j_cost 20 each
            // giving sty_j_cost 60.
            sqb.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,a.*,h.sty_j_cost,h.sty_h_cost,
	        c.depotid AS depotid,c.s_name AS depot_name,d.prn_name,d.prn_date,d.prn_count
            into @@temptable
            FROM dbo.u_inventory a
            INNER JOIN dbo.b_depot c ON a.depot_id=c.id
            LEFT JOIN s_print_info d ON d.code=a.id 
            Left JOIN (select a.id,sum(b.nums*d.j_cost)sty_j_cost,sum(b.nums*d.h_cost)sty_h_cost
            from u_inventory a
            inner join u_inventorysub b on a.id=b.code
            left join b_clothing c on b.clothing_id=c.id
            left join b_style d on c.style_id=d.id
            group by a.id)h on a.id=h.id
            WHERE 1=1");
            // Only integers are joined into the IN list. An empty value yields "in(null)".
            string filter_states = string.Join(",", (p.Get("filter_states").Value ?? "").Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }).DefaultIfEmpty("null"));
            sqb.AppendLine(string.Format(" and a.states in({0})", filter_states));
            // Values 0, 1 and 2 choose cr_date, chk_date and sure_date; others apply no date
            // range.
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
                // A present filter_cr_user restricts rows to documents the caller created.
                sqb.AppendLine("and a.cr_name = @username");
            }
            //条件过滤
            if (p.CheckParameter("filter_search_text"))
            {

                // An empty search term adds no clause, so all documents pass this step.
                if (p.Get("filter_search_text").Value != "")
                {
                    sqb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //权限过滤

            sqb.AppendLine(" and a.depot_id in(select id from ##power@dpt t2 where t2.selection=1 and t2.access=1)");
            // At least one u_inventorystyle row must map to an allowed style in ##power@sty.
            sqb.AppendLine(" and a.id in(select code from dbo.u_inventorystyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");
            sqb.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                filter_search_text = p.Get("filter_search_text").Value,
                username = p.UserName,
            });
            // The result is the builder's table name, which the caller queries for the listed
            // rows.
            return sqb.TableName;
        }
    }
}
