/*
 * Queries u_make documents with supplier and depot names, the summed u_plansked quantity linked to
 * each (cznums) and the remaining difference. It applies state, date, creator and access filters,
 * then returns the builder's TableName. The SQL is assembled clause by clause in a
 * SqlBuilderEntity and run once by Execute with begdate, enddate and username bound.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAMakeQuery
    {
        public String getMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity build = new SqlBuilderEntity(db, p);
            // cynums is the order quantity minus the u_plansked quantities linked by cz_id, with a
            // missing side counted as 0. Example: 100 ordered and 60 linked gives 40.
            build.AppendLine(@" SELECT ROW_NUMBER()OVER (ORDER BY a.crdate DESC ) system_xuhao , 
                                    a.*,b.s_name supplier_name,b.supplierid,
                                    c.depotid,c.s_name depot_name,ISNULL(d.znums,0) cznums,
                                     --差异
                                   ISNULL(a.znums,0)-ISNULL(d.znums,0) AS cynums
                                    --固定临时表使用方法
                                    into @@temptable
                                    FROM dbo.u_make a 
                                    LEFT JOIN dbo.b_supplier b ON a.supplier_id  = b.id
                                    LEFT JOIN dbo.b_depot c ON a.depot_id = c.id 
                                    LEFT JOIN (SELECT cz_id,SUM(znums) AS znums FROM dbo.u_plansked GROUP BY cz_id) d ON d.cz_id=a.id
                                    WHERE 1=1 ");
            //单据状态
            String filter_states = p.Get("filter_states").Value;
            // States go through ToIntList first, so "0,2" gives in(0,2) and a value with no
            // integers gives in(null), which keeps no rows.
            build.AppendLine(String.Format(" and a.states in({0})", FilterHelper.ToIntList(filter_states)));
            // 0 filters on cr_date, 1 on chk_date and 2 on sure_date, inclusive at both ends. Any
            // other value leaves dates unfiltered, though both dates are still bound.
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                build.AppendLine(" and a.cr_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 1)
            {
                build.AppendLine(" and a.chk_date between @begdate and @enddate");
            }
            // The creator clause sits between the date checks. Because every clause is ANDed, this
            // order does not change the result.
            if (p.CheckParameter("filter_cr_user"))
            {
                build.AppendLine(" and a.cr_name = @username");
            }
            if (p.Get("filter_datetype").AsInt32 == 2)
            {
                build.AppendLine(" and a.sure_date between @begdate and @enddate");
            }
            //参数验证
            build.AppendLine(" and a.supplier_id in(select id from ##power@supp t1 where t1.selection=1 and t1.access=1)");
            // b_supplier and b_depot are LEFT JOINs, yet these IN filters drop rows whose
            // supplier_id or depot_id is null, because NULL IN (...) is never true.
            build.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // The document must have at least one u_makestyle row whose style is flagged
            // selection=1 and access=1 in ##power@sty.
            build.AppendLine(" and a.id in(select code from u_makestyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            //执行
            
            build.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                username = p.UserName,
            });

            // The method does not return the rows themselves, only the table name the builder
            // reports after Execute.
            return build.TableName;
        }
    }
}
