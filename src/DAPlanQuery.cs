/*
 * Fills a result table with u_plan rows plus supplier and depot names, then returns the builder's
 * table name. Rows are filtered by state, by an optional date range and creator, and by supplier,
 * depot and style permissions. The filters are the same as in DAPlan2Query, without the u_make
 * totals.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAPlanQuery
    {
        #region 获取主列表
        /// <summary>
        /// 获取主列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string getMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db, p);
            sb.AppendLine(@"SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
    a.*,b.s_name as supplier_name,b.supplierid,
    c.depotid,c.s_name as depot_name
--固定临时表使用方法
into @@temptable
FROM dbo.u_plan a
left join b_supplier b on a.supplier_id = b.id
left join b_depot c on a.depot_id = c.id
where 1=1
");

            //单据状态
            string filter_state = SqlFilterHelper.ToIntList(p.Get("filter_states").Value);
            // An unparsable state list gives in(null), which yields no rows.
            sb.AppendLine(string.Format(@" and a.states in({0})", filter_state));

            //日期类型为创建日期
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                // Only types 0 to 2 add a range, inclusive at both ends, on the chosen date
                // column.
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
                sb.AppendLine(" and a.cr_name = @username");
            }
            // Plans are removed if their supplier, their depot, or every one of their styles is
            // not selection=1 and access=1 in the power tables. A NULL supplier_id never passes.
            sb.AppendLine(" and a.supplier_id in(select id from ##power@supp t1 where t1.selection=1 and t1.access=1)");
            sb.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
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
