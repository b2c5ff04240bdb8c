/*
 * Fills a result table with u_outindentsq requests, then returns the builder's table name. Each
 * request carries its approved, dispatched and received quantities and their differences from
 * znums. Dispatched and received totals are gathered through u_outindentchk rows whose cz_id is
 * the request; received ones also go through u_outindentset. The fixed text has no WHERE, so the
 * state filter must be appended first with "where", and every later condition with "and".
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAOutindentsqQuery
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
            // Each difference is a.znums minus a total, with NULL as 0: 100 and 70 dispatched give
            // tfcynums 30, and no dispatch gives 100. a.znums itself is not wrapped in ISNULL, so
            // a NULL znums yields NULL differences. Subqueries g and h group by cz_id, so each
            // request joins at most one row of each.
            sb.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
            a.*,f.wms_name,b.depotid AS setdepotid,b.s_name AS setdepot_name,
            c.depotid AS depotid ,c.s_name AS depot_name,		    
            d.thsp_nums AS spnums,--审批数量
            (a.znums-isnull(d.thsp_nums,0)) AS spcynums, --审批差异
            g.thfc_nums AS tfnums,--发货数量
            (a.znums-isnull(g.thfc_nums,0)) AS tfcynums, --退发差异
            h.thsh_nums AS tsnums,--收货数量		   
            (a.znums-isnull(h.thsh_nums,0)) AS tscynums  --退收差异
            into @@temptable
            FROM dbo.u_outindentsq a
            INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
            INNER JOIN dbo.b_depot c ON a.depot_id = c.id    
            LEFT JOIN dbo.u_form_refsub d ON a.id = d.code
            LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
            --退发
            LEFT JOIN (
            SELECT t1.cz_id,SUM(t1.znums) AS chk_nums,SUM(t2.thfc_nums) AS thfc_nums
            FROM dbo.u_outindentchk t1
            LEFT JOIN dbo.u_form_refsub t2 ON t1.id=t2.code
            GROUP BY t1.cz_id
            ) g ON g.cz_id=a.id
            --退收
            LEFT JOIN (
            SELECT t1.cz_id,SUM(t2.znums) AS set_nums,SUM(t3.thsh_nums) AS thsh_nums
            FROM dbo.u_outindentchk t1
            INNER JOIN dbo.u_outindentset t2 ON t1.id=t2.cz_id
            INNER JOIN dbo.u_form_refsub t3 ON t2.id=t3.code
            GROUP BY t1.cz_id
            ) h ON h.cz_id=a.id
            --收货
            LEFT JOIN (
            SELECT sub.cz_id,SUM(sub.znums) AS get_nums FROM (
            SELECT DISTINCT t1.cz_id,t3.znums
            FROM dbo.u_outindentchk t1
            INNER JOIN u_outindentset t2 ON t1.id=t2.cz_id
            INNER JOIN u_outindent t3 ON t2.id=t3.cz_id
            ) as sub GROUP BY sub.cz_id) i ON i.cz_id=a.id");

            //单据状态
            string filter_state = SqlFilterHelper.ToIntList(p.Get("filter_states").Value);
            // This line opens the WHERE clause; putting another condition before it would leave
            // the SQL starting with "and". An empty or non-numeric state list gives in(null),
            // which matches nothing.
            sb.AppendLine(string.Format(@" where a.states in({0})", filter_state));

            //日期类型为创建日期
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                // Values 0, 1 and 2 choose cr_date, chk_date or sure_date, bounded inclusively;
                // other values add no date limit.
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
            //搜索框
            if (p.CheckParameter("filter_search_text"))
            {
                if (p.Get("filter_search_text").Value != "")
                {
                    // This runs only for present, non-empty text, as a contains-match over code,
                    // cz_code, bill and comment.
                    sb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //仓库的权限
            sb.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // Requests pass only if both depots, and a style listed in u_outindentsqstyle, are
            // selection=1 and access=1 in the power tables.
            sb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            sb.AppendLine(" and a.id in(select code from dbo.u_outindentsqstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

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
