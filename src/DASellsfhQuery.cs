/*
 * Fills a result table with u_sell rows shaped by an explicit column list, then returns the
 * builder's table name. The columns include the u_sellpick states, box count, tz and print data,
 * courier fields, and znums less box_nums. State filtering here uses the pick row. The fixed query
 * ends in "WHERE 1=1", so the appended date, creator, search and permission conditions begin with
 * "and".
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DASellsfhQuery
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
            // The INNER JOINs require a b_merchant row for both depots, so sales whose depot has
            // no merchant are dropped. A sale without a u_sellpick row gets states 0, and its
            // cy_nums equals znums: 30 with no boxes gives 30. The output crdate column is
            // e.tz_date, while the numbering uses a.crdate.
            sb.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
            a.id,a.code,a.bill,a.cz_code,b.depotid AS setdepotid,
            b.s_name AS setdepot_name,
	        c.depotid AS depotid,c.s_name AS depot_name,d.merchantid,d.s_name AS merchant_name,
	        a.znums,e.box_nums,ISNULL(a.znums,0)-ISNULL(e.box_nums,0) AS cy_nums,a.xpsums,a.jpsums,
            a.spsums,e.tz_name,e.tz_date,a.cr_name,a.cr_date,a.chk_name,a.chk_date,a.sure_date,
            a.sure_name,a.comment,a.comment1,prn_count,a.selltype,e.tz_date as crdate,
            ISNULL(e.states,0) AS states,a.depot_id,a.chk_sure,a.sure,a.cz_id,a.salestype,
            e.prn_name,e.prn_date,e.box_count AS box_count,log.exp_name,log.exp_number
            into @@temptable
            FROM dbo.u_sell a
            INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
            INNER JOIN dbo.b_depot c ON a.depot_id=c.id
            INNER JOIN b_merchant d ON c.merchant_id = d.id
            INNER JOIN b_merchant f1 ON b.merchant_id = f1.id
            LEFT JOIN u_sellpick e ON a.id=e.code
            LEFT JOIN u_logistics log ON a.id=log.code
            WHERE  1=1");

            //单据状态
            string filter_state = SqlFilterHelper.ToIntList(p.Get("filter_states").Value);
            // This filters on the pick states column shown in the list, not on a.states from
            // u_sell.
            sb.AppendLine(string.Format(@" and ISNULL(e.states,0) in({0})", filter_state));

            //日期类型为创建日期
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                // Types 0, 1 and 2 bound the sale's cr_date, chk_date or sure_date inclusively;
                // other values add no range.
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
                    // This runs only for present, non-empty text, matching substrings in four
                    // u_sell columns.
                    sb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }

            //仓库的权限
            sb.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // Sales pass only if both depots, and a style in u_sellstyle, are selection=1 and
            // access=1 in the power tables.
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
