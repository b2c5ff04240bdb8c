/*
 * Lists u_indepot documents with their supplier and depot names in a temp table and returns that
 * table's name. GetMainTable starts from one SELECT INTO and appends state, date and creator
 * conditions. It then adds supplier, depot and style permission checks and binds the dates and
 * user name in one Execute. This listing has no free-text search.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAIndepot2Query
    {
		public string GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sqb = new SqlBuilderEntity(db, p);
            // Left joins keep a document even without a matching supplier or depot row. The
            // supplier permission clause below still needs supplier_id to be listed.
            sqb.AppendLine(@"SELECT ROW_NUMBER()OVER (ORDER BY a.crdate DESC ) system_xuhao , 
                                         a.*,b.s_name supplier_name,b.supplierid,
                                         c.depotid,c.s_name depot_name  
                                         --固定临时表使用方法
                                         into @@temptable
                                         FROM dbo.u_indepot  a 
                                         LEFT JOIN dbo.b_supplier b ON a.supplier_id  = b.id
                                         LEFT JOIN dbo.b_depot c ON a.depot_id = c.id  
                                         WHERE 1=1 ");
            // Non-integers are removed before concatenation. An empty list gives "in(null)".
            string filter_states = string.Join(",", (p.Get("filter_states").Value ?? "").Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }).DefaultIfEmpty("null"));
            sqb.AppendLine(string.Format("and a.states in({0})", filter_states));
            // 0 picks cr_date, 1 chk_date and 2 sure_date. Any other value leaves the range unused
            // even when dates are passed.
            if (p.Get("filter_datetype").AsInt32 == 0)
            {

                sqb.AppendLine("and a.cr_date between @begdate and @enddate");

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
                // Present filter_cr_user limits rows to documents whose cr_name equals the current
                // user.
                sqb.AppendLine(" and a.cr_name = @username");
            }
            //权限过滤
            sqb.AppendLine(" and a.supplier_id in(select id from ##power@supp t1 where t1.selection=1 and t1.access=1)");
            // The document's depot must be marked selection=1 and access=1 in ##power@getdpt, just
            // as its supplier is checked in ##power@supp.
            sqb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // A document passes if any u_indepotstyle row maps to an allowed style.
            sqb.AppendLine(" and a.id in(select code from u_indepotstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");
            // No search parameter is bound, matching the absence of a LIKE clause in this query.
            sqb.Execute(new
            {

                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                username = p.UserName,
            });
            return sqb.TableName;
        }
    }
}
