/*
 * Lists u_move documents that have get_sure = 1, alongside the quantity of the u_moveplan each
 * came from and the gap to it. It then filters by state, date, creator and access to both depots
 * and to styles. The SQL is built up in a SqlBuilderEntity, executed once with begdate, enddate
 * and username bound, and the builder's TableName is returned.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAMoveSellqQuery
    {
        public String GetMianTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity build = new SqlBuilderEntity(db, p);

            // plan_nums and dsnums replace nulls with 0, and dscynums subtracts them: plan 50 and
            // moved 30 gives 20. The two INNER JOINs drop documents whose setdepot_id or depot_id
            // has no b_depot row. system_xuhao numbers only rows that pass WHERE, newest crdate
            // first.
            build.AppendLine(@"SELECT ROW_NUMBER()OVER (ORDER BY a.crdate DESC ) system_xuhao, 
												ISNULL(g.znums,0) AS plan_nums,
												ISNULL(a.znums,0) dsnums,
                                        ( isnull(g.znums,0) - isnull(a.znums,0) ) AS dscynums,
                                        b.depotid AS setdepotid,
                                        b.s_name AS setdepot_name,
                                        c.depotid AS depotid,
                                        a.*,
                                        c.s_name AS depot_name 
                                        into @@temptable
                                        FROM dbo.u_move a
                                        INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
                                        INNER JOIN dbo.b_depot c ON a.depot_id=c.id
                                        LEFT JOIN dbo.u_form_refsub AS ufr ON ufr.code = a.id 
                                        LEFT JOIN dbo.u_form_ref d ON a.id = d.code 
                                        LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
										LEFT JOIN dbo.u_moveplan g ON g.id = a.cz_id
                                        WHERE a.get_sure = 1");
            //单据状态
            String filter_states = p.Get("filter_states").Value;
            // The state clause is ANDed onto get_sure = 1, so both must hold. An empty or
            // non-numeric state list yields in(null) and no rows.
            build.AppendLine(String.Format("and a.states in({0})", FilterHelper.ToIntList(filter_states)));
            // 0 ranges over cr_date, 1 over chk_date and 2 over sure_date. Other values apply no
            // date range.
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
            // This restricts the list to documents whose cr_name equals the current p.UserName.
            if (p.CheckParameter("filter_cr_user"))
            {
                build.AppendLine(" and a.cr_name = @username");
            }
            //参数验证
            build.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // Both depot IN checks must pass. A null setdepot_id or depot_id would already have
            // been removed by the INNER JOINs.
            build.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // The document needs at least one u_movestyle row with a style marked selection=1 and
            // access=1 in ##power@sty.
            build.AppendLine(" and a.id in(select code from dbo.u_movestyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            //执行
            
            build.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                username = p.UserName,
            });
            // Only the table name is returned; the rows stay in that table.
            return build.TableName;
        }
    }
}
