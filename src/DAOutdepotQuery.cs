/*
 * Lists u_outdepot documents with supplier and depot names and filters them by state, date,
 * creator and access. The SQL is built in a SqlBuilderEntity, run once with Execute binding
 * begdate, enddate and username, and the builder's TableName is handed back.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    /// <summary>
    /// 订制类-其他出库单查询
    /// </summary>
    public class DAOutdepotQuery
    {
        public String GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity build = new SqlBuilderEntity(db, p);

            // Supplier and depot are LEFT JOINs, so a missing b_supplier or b_depot row leaves
            // null names rather than dropping the document. system_xuhao numbers the filtered
            // rows, newest crdate first.
            build.AppendLine(@" 
                                        SELECT ROW_NUMBER()OVER (ORDER BY a.crdate DESC ) system_xuhao , 
                                         a.*,b.s_name supplier_name,b.supplierid,
                                         c.depotid,c.s_name depot_name 
                                         --固定临时表使用方法
                                         into @@temptable
                                         FROM dbo.u_outdepot a 
                                         LEFT JOIN dbo.b_supplier b ON a.supplier_id  = b.id
                                         LEFT JOIN dbo.b_depot c ON a.depot_id = c.id 
                                         WHERE 1=1");

            //单据状态
            String filter_states = p.Get("filter_states").Value;
            // ToIntList keeps integer items only, so "1,2" gives in(1,2) and an empty value gives
            // in(null) with no rows.
            build.AppendLine(String.Format("and a.states in({0})", FilterHelper.ToIntList(filter_states)));
            // 0 filters cr_date, 1 chk_date and 2 sure_date; any other value means no date filter.
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                build.AppendLine("and a.cr_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 1)
            {
                build.AppendLine(" and a.chk_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 2)
            {
                build.AppendLine(" and a.sure_date between @begdate and @enddate");
            }
            // When this parameter is reported, only documents whose cr_name equals p.UserName are
            // listed.
            if (p.CheckParameter("filter_cr_user"))
            {
                build.AppendLine(" and a.cr_name = @username");
            }
            //参数验证
            build.AppendLine(" and a.supplier_id in(select id from ##power@supp t1 where t1.selection=1 and t1.access=1)");
            // A null supplier_id or depot_id fails these IN checks, because NULL IN (...) is never
            // true, so such documents are excluded despite the LEFT JOINs.
            build.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // At least one u_outdepotstyle row of the document must have a style flagged
            // selection=1 and access=1 in ##power@sty.
            build.AppendLine(" and a.id in(select code from u_outdepotstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            //执行
            
            build.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                username = p.UserName,
            });

            // The rows live in the returned table; nothing else is returned.
            return build.TableName;
        }

    }
}
