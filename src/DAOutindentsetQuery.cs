/*
 * Fills a result table with u_outindentset rows and related data, then returns the builder's table
 * name. The related data are depot names, the WMS state name, print info, thsh_nums, and the
 * confirmation of a linked u_outindent. The fixed query ends in "WHERE 1=1", so the appended
 * state, date, creator, search and permission conditions can each begin with "and". Execute runs
 * once at the end, binding the date range, search text and user name as parameters.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAOutindentsetQuery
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
            // shcynums is znums less thsh_nums, with NULLs as 0. For example, 100 and 60 give 40,
            // and a set with no u_form_refsub row gives 100. The t1 join matches only u_outindent
            // rows with sure > 0 whose cz_id is this set, so getsure_name and getsure_date stay
            // NULL until such a row exists.
            sb.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
            a.*,ufr.thsh_nums AS shnums,ISNULL(a.znums, 0) - ISNULL(ufr.thsh_nums, 0) AS shcynums, b.depotid AS setdepotid,
            b.s_name AS setdepot_name,c.depotid AS depotid,c.s_name AS depot_name,
            f.wms_name,e.prn_count,e.prn_name,e.prn_date,
            t1.sure_name as getsure_name,t1.sure_date as getsure_date
            into @@temptable
            FROM dbo.u_outindentset a
            INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
            INNER JOIN dbo.b_depot c ON a.depot_id = c.id
            LEFT JOIN dbo.u_form_refsub AS ufr ON ufr.code = a.id
            LEFT JOIN dbo.u_form_ref d ON a.id = d.code
            LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
            LEFT JOIN s_print_info e on e.code = a.id
            left join u_outindent t1 on a.id = t1.cz_id and t1.sure > 0
            WHERE 1 = 1");

            //单据状态
            string filter_state = SqlFilterHelper.ToIntList(p.Get("filter_states").Value);
            // A state list with no valid integer becomes in(null) and returns no rows.
            sb.AppendLine(string.Format(@" and a.states in({0})", filter_state));

            //日期类型为创建日期
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                // Only datetype 0, 1 or 2 adds a range, inclusive at both ends; other values leave
                // dates unfiltered.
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
                    // Empty text adds no condition. Otherwise a row matches if code, cz_code, bill
                    // or comment contains the text.
                    sb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //仓库的权限
            sb.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // Both depot ids and a linked style must be selected and accessible in the power
            // tables. The style check goes through u_outindentsetstyle.
            sb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            sb.AppendLine(" and a.id in(select code from dbo.u_outindentsetstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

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
