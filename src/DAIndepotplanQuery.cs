/*
 * Builds a temp table of u_indepotplan documents with supplier, depot and received-quantity
 * figures and returns the table's name. GetMainTable appends state, date, creator, text and
 * permission conditions to one SELECT INTO. Its single Execute binds the dates, the search text
 * and the caller's name.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAIndepotplanQuery
    {
        public string GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sqb = new SqlBuilderEntity(db, p);
            // cynums treats a NULL on either side as 0, so a plan of 10 with no u_form_refsub row
            // gives 10 and cznums NULL. A ref of 7 gives cynums 3.
            sqb.AppendLine(@"
            --临时表要生成序号字段：system_xuhao
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
            a.*,b.s_name as supplier_name,b.supplierid,
            c.depotid,c.s_name as depot_name,
            --差异
            ISNULL(a.znums,0)-ISNULL(ufr.ckrk_nums,0) AS cynums,ufr.ckrk_nums as cznums
            --字段数据复制固定临时表@@temptable
            into @@temptable
            FROM dbo.u_indepotplan a
            --关联供应商档案表
            left join dbo.b_supplier b on a.supplier_id = b.id
            --关联仓店档案表
            left join dbo.b_depot c on a.depot_id = c.id
            left join dbo.u_form_refsub ufr ON ufr.code = a.id
            where 1=1");
            // Only integer tokens are kept for the concatenated IN list. An empty list gives
            // "in(null)", which lists nothing.
            string filter_states = string.Join(",", (p.Get("filter_states").Value ?? "").Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }).DefaultIfEmpty("null"));
            sqb.AppendLine(string.Format(" and a.states in({0})", filter_states));
            // filter_datetype picks the date column (0 cr_date, 1 chk_date, 2 sure_date); other
            // values add no range.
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
                // The current user's name, not the filter value, is compared with cr_name.
                sqb.AppendLine("and a.cr_name = @username");
            }
            //条件过滤
            if (p.CheckParameter("filter_search_text"))
            {

                // A blank search adds no clause; otherwise the term may appear anywhere in code,
                // cz_code, bill or comment.
                if (p.Get("filter_search_text").Value != "")
                {
                    sqb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //权限过滤
            sqb.AppendLine(" and a.supplier_id in(select id from ##power@supp t1 where t1.selection=1 and t1.access=1)");

            // The depot must be marked selection=1 and access=1 in ##power@getdpt, alongside the
            // supplier check in ##power@supp.
            sqb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // Any permitted style row in u_indepotplanstyle keeps the plan.
            sqb.AppendLine(" and a.id in(select code from dbo.u_indepotplanstyle  t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");
            sqb.Execute(new
            {

                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                filter_search_text = p.Get("filter_search_text").Value,
                username = p.UserName,
            });
            // The caller gets the builder's table name, filled by the into @@temptable statement.
            return sqb.TableName;
        }
    }
}
