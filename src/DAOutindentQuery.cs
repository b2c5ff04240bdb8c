/*
 * Builds and runs one SQL SELECT ... INTO that fills a result table with u_outindent rows, their
 * two depots, per-code totals from u_tmtake and print info, then returns the table name the
 * builder reports. GetMainTable appends conditions in a fixed order: a state filter, an optional
 * date range, optional creator and search conditions, and three permission subqueries. One Execute
 * call then binds the parameters. Every appended condition starts with "and", so each relies on
 * the "WHERE 1=1" that closes the fixed text.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAOutindentQuery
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
            // The ufr subquery groups u_tmtake by code, so each order joins at most one ufr row.
            // MAX of update_date and MAX of update_name are taken separately, so they need not
            // come from the same row. The INNER JOINs to b_depot drop orders whose setdepot_id or
            // depot_id has no depot row.
            sb.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
            a.*,b.depotid AS setdepotid,b.s_name AS setdepot_name,
	        c.depotid AS depotid,c.s_name AS depot_name ,
            ufr.fcfs_nums fcfs_nums,ufr.update_date AS fcfs_date,ufr.update_name AS fcfs_name,e.prn_count,e.prn_name,e.prn_date
            into @@temptable
            FROM dbo.u_outindent a
            INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
            INNER JOIN dbo.b_depot c ON a.depot_id=c.id
            LEFT JOIN (
	        SELECT t1.code,SUM(d_nums) AS fcfs_nums,MAX(t1.update_date) AS update_date,MAX(t1.update_name) AS update_name 
	        FROM u_tmtake t1 
	        GROUP BY code
            ) AS ufr ON ufr.code=a.id
            LEFT JOIN s_print_info e on e.code=a.id
            WHERE 1=1 ");
            //单据状态
            string filter_state = SqlFilterHelper.ToIntList(p.Get("filter_states").Value);
            // ToIntList keeps only integers, so "1,2" gives "in(1,2)". If nothing parses, it gives
            // "in(null)", which matches no row.
            sb.AppendLine(string.Format(@" and a.states in({0})", filter_state));

            //日期类型为创建日期
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                // filter_datetype 0, 1 and 2 choose the column that @begdate and @enddate bound,
                // inclusive at both ends. Any other value adds no date condition.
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
                    // This is a substring match over four columns. It is skipped when the
                    // parameter is absent or empty, but Execute still binds it.
                    sb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //仓库的权限
            sb.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // A row survives only if both depots, and at least one style linked through
            // u_outindentstyle, are marked selection=1 and access=1 in the power tables. An order
            // with no style rows is dropped.
            sb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            sb.AppendLine(" and a.id in(select code from dbo.u_outindentstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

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
