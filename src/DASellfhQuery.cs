/*
 * Fills a result table with u_sell rows and related data, then returns the builder's table name.
 * The related data are the depots, the WMS state name, summed u_tmtake d_nums and its difference
 * from znums, u_logistics courier fields, and the code of a linked u_selljh record. The fixed
 * query ends in "WHERE 1=1", so state, date, creator, search and permission conditions are
 * appended with "and" before one Execute.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DASellfhQuery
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
            // sfcynums is a.znums less the summed d_nums, with NULL as 0: 40 and 25 give 15.
            // a.znums itself is not wrapped in ISNULL. hb_code comes through the u_selljhcode row
            // whose cz_id is the sale. A sale with several such links or several logistics rows
            // appears once per match.
            sb.AppendLine(@" 
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
            a.* ,f.wms_name ,
            b.depotid AS setdepotid ,
            b.s_name AS setdepot_name ,
            c.depotid AS depotid ,
            c.s_name AS depot_name,
            ufr.fcfs_nums AS shnums,
            cs.exp_number,cs.exp_name,cs.get_name,cs.get_phone,cs.get_address,cs.exp_fkfs,
            (a.znums-ISNULL(ufr.fcfs_nums,0)) AS sfcynums,
			h.code hb_code
            into @@temptable
            FROM dbo.u_sell a
            INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
            INNER JOIN dbo.b_depot c ON a.depot_id = c.id
            LEFT JOIN (SELECT t1.code,SUM(d_nums) AS fcfs_nums FROM u_tmtake t1 GROUP BY code) AS ufr ON ufr.code=a.id
            LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
			LEFT JOIN dbo.u_selljhcode g ON g.cz_id = a.id
            LEFT JOIN dbo.u_selljh h ON h.id = g.code
            LEFT JOIN u_logistics cs ON a.id=cs.code
            WHERE 1=1");
            //单据状态
            string filter_state = SqlFilterHelper.ToIntList(p.Get("filter_states").Value);
            // Unparsable states give in(null) and no rows.
            sb.AppendLine(string.Format(@" and a.states in({0})", filter_state));

            //日期类型为创建日期
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                // Types 0, 1 and 2 add an inclusive range on cr_date, chk_date or sure_date; other
                // values add none.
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
                    // This is skipped when the text is absent or empty. Otherwise a row matches if
                    // code, cz_code, bill or comment contains the text.
                    sb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //仓库的权限
            sb.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // Both depots, and a style listed in u_sellstyle, must be selected and accessible in
            // the power tables.
            sb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            sb.AppendLine(" and a.id in(select code from dbo.u_sellstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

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
