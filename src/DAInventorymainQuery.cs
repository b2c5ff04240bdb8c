/*
 * Lists u_inventory documents with d_type 0 or 1 in a temp table and returns its name.
 * GetMainTable joins depot, print record, WMS state name and per-document cost totals into one
 * SELECT INTO. It appends state, date, creator, text, depot and style filters, then runs one
 * Execute with named parameters.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAInventorymainQuery
    {
        public string GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sqb = new SqlBuilderEntity(db, p);
            // sty_j_cost sums nums times the style's j_cost, so 2 at 30 plus 1 at 50 gives 110; a
            // line without a style adds NULL, which SUM skips. damount sums dnums*x_price per
            // document, and znums_1 turns a NULL znums into 0.
            sqb.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,a.*,
                isnull(a.znums,0) as znums_1,h.sty_j_cost,h.sty_h_cost,
	            c.depotid AS depotid,c.s_name AS depot_name,f.wms_name,
                (SELECT SUM( uisub.dnums*uisub.x_price) FROM dbo.u_inventorysub AS uisub WHERE a.id=uisub.code) damount,d.prn_name,d.prn_date,d.prn_count
            into @@temptable
            FROM dbo.u_inventory a
            INNER JOIN dbo.b_depot c ON a.depot_id=c.id
            LEFT JOIN s_print_info d ON d.code=a.id 
            LEFT JOIN (select a.id,sum(b.nums*d.j_cost)sty_j_cost,sum(b.nums*d.h_cost)sty_h_cost
            from u_inventory a
            inner join u_inventorysub b on a.id=b.code
            left join b_clothing c on b.clothing_id=c.id
            left join b_style d on c.style_id=d.id
            WHERE a.d_type in(0,1)
            group by a.id)h on a.id=h.id
            LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
            WHERE a.d_type in(0,1)");
            // Keeps integer tokens only. An empty filter makes "in(null)", which lists nothing.
            string filter_states = string.Join(",", (p.Get("filter_states").Value ?? "").Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }).DefaultIfEmpty("null"));
            sqb.AppendLine(string.Format(" and a.states in({0})", filter_states));
            // 0 filters cr_date, 1 chk_date and 2 sure_date. Other values skip date filtering.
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
                // Appended only when filter_cr_user is present; it keeps documents created by
                // p.UserName.
                sqb.AppendLine("and a.cr_name = @username");
            }
            //条件过滤
            if (p.CheckParameter("filter_search_text"))
            {

                // The LIKE clause needs a non-empty term, and it searches four text columns by
                // substring.
                if (p.Get("filter_search_text").Value != "")
                {
                    sqb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //权限过滤

            sqb.AppendLine(" and a.depot_id in(select id from ##power@dpt t2 where t2.selection=1 and t2.access=1)");
            // A document passes when any of its u_inventorystyle rows names an allowed style.
            sqb.AppendLine(" and a.id in(select code from dbo.u_inventorystyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");
            // All four parameters are bound even when their clauses were not appended.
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
