/*
 * Fills a result table with u_plan rows, their supplier and depot names, and the total in u_make
 * against each plan, then returns the builder's table name. Conditions are appended after "WHERE
 * 1=1" in a fixed order: states, optional date range, optional creator, then supplier, depot and
 * style permissions. There is no search-text filter, and Execute binds only the dates and the user
 * name.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAPlan2Query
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
            // The LEFT JOINs keep plans that have no supplier, depot or u_make rows; for such a
            // plan cznums is 0 and cynums equals znums.
            SqlBuilderEntity sb = new SqlBuilderEntity(db, p);
            // cynums is plan quantity minus made quantity, with NULLs as 0. Example: 200 planned
            // and 150 made gives 50. The made quantities are summed per plan.
            sb.AppendLine(@"SELECT ROW_NUMBER()OVER (ORDER BY a.crdate DESC ) system_xuhao , 
                                    a.*,b.s_name supplier_name,b.supplierid,
                                    c.depotid,c.s_name depot_name,
                                    ISNULL(d.znums,0) cznums,
                                     --差异
                                   ISNULL(a.znums,0)-ISNULL(d.znums,0) AS cynums
                                    --固定临时表使用方法
                                    into @@temptable
                                    FROM dbo.u_plan a 
                                    LEFT JOIN dbo.b_supplier b ON a.supplier_id  = b.id
                                    LEFT JOIN dbo.b_depot c ON a.depot_id = c.id
                                     LEFT JOIN (SELECT cz_id,SUM(znums) AS znums FROM dbo.u_make GROUP BY cz_id) d ON d.cz_id=a.id
                                    WHERE 1=1 ");

            //单据状态
            string filter_state = SqlFilterHelper.ToIntList(p.Get("filter_states").Value);
            // A non-numeric or empty state list becomes in(null) and returns no plans.
            sb.AppendLine(string.Format(@"and a.states in({0})", filter_state));

            //日期类型为创建日期
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                // datetype 0, 1 and 2 bound cr_date, chk_date and sure_date inclusively; other
                // values skip the date range.
                sb.AppendLine("and a.cr_date between @begdate and @enddate");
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
                sb.AppendLine("  and  a.cr_name = @username");
            }
           
            // A NULL supplier_id fails this IN test, so plans without a supplier are left out here
            // even though the join kept them.
            sb.AppendLine(" and a.supplier_id in(select id from ##power@supp t1 where t1.selection=1 and t1.access=1)");
            sb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // At least one of the plan's styles in u_planstyle must be selected and accessible.
            sb.AppendLine(" and a.id in(select code from u_planstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            //这里@begdate--@enddate对应文本框filter_begdate--filter_enddate
            sb.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                username = p.UserName
            });
            return sb.TableName;
        }
        #endregion
        
    }
}
