/*
 * Fills a result table with u_quota rows, the names of both depots, and phfc_nums with its
 * difference from znums, then returns the builder's table name. Conditions follow "WHERE 1=1" in
 * this order: states, date range, creator, search text, then permissions on both depots and on
 * styles in u_quotastyle. All depot joins are LEFT, so only the permission subqueries limit rows
 * by depot.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAQuotaQuery
    {
        #region 获取主列表
        /// <summary>
        /// 获取主列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db, p);
            // pfcynums is znums less phfc_nums, with NULLs as 0: 50 and 20 give 30. A quota with
            // no u_form_refsub row gets a NULL fhnums, and its pfcynums equals znums.
            sb.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
            b.depotid AS setdepotid ,b.s_name AS setdepot_name ,
            c.depotid AS depotid ,c.s_name AS depot_name,a.*
            ,ufr.phfc_nums fhnums, ISNULL(a.znums,0)-ISNULL(ufr.phfc_nums,0) pfcynums
            --字段数据复制固定临时表@@temptable
            into @@temptable
            FROM dbo.u_quota a
            left JOIN dbo.b_depot b ON a.setdepot_id = b.id
            left JOIN dbo.b_depot c ON a.depot_id = c.id
            left JOIN dbo.u_form_refsub AS ufr ON ufr.code=a.id
            left JOIN dbo.u_form_ref d ON a.id = d.code
            WHERE 1=1");

            //单据状态
            string filter_state = SqlFilterHelper.ToIntList(p.Get("filter_states").Value);
            // An empty or bad state list gives in(null) and returns no quotas.
            sb.AppendLine(string.Format(@" and a.states in({0})", filter_state));

            //日期类型为创建日期
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                // Values 0, 1 and 2 select cr_date, chk_date or sure_date for an inclusive range;
                // other values skip it.
                sb.AppendLine(" and a.cr_date between @begdate and @enddate");
            }

            //日期类型为审核日期
            if (p.Get("filter_datetype").AsInt32 == 1)
            {
                sb.AppendLine(" and a.chk_date between @begdate and @enddate");
            }
            //日期类型为验货日期
            if (p.Get("filter_datetype").AsInt32 == 2)
            {
                sb.AppendLine(" and a.sure_date between @begdate and @enddate");
            }

            //创建人
            if (p.CheckParameter("filter_cr_user"))
            {
                sb.AppendLine("and a.cr_name = @username");
            }
            // Search applies only when the parameter exists and is non-empty; it is a
            // contains-match on four columns.
            if (p.CheckParameter("filter_search_text"))
            {
                if (p.Get("filter_search_text").Value != "")
                {
                    sb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            // Rows need both depot ids, and a linked style, marked selection=1 and access=1. A
            // NULL depot id fails IN.
            sb.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            sb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            sb.AppendLine(" and a.id in(select code from dbo.u_quotastyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            //这里@begdate--@enddate对应文本框filter_begdate--filter_enddate
            sb.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                filter_search_text = p.Get("filter_search_text").Value,
                username = p.UserName
            });
            return sb.TableName;
        }
        #endregion


    }
}
