/*
 * Lists u_Move documents with their two depots and the quantity of the linked u_moveplan, plus
 * logistics columns. It then narrows the list by state, one date column, creator and three access
 * subqueries. A SqlBuilderEntity accumulates the SQL text, and Execute runs it once with begdate,
 * enddate and username. The caller gets back the builder's TableName, where the numbered rows were
 * written.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    /// <summary>
    /// 订制类-调拨单查询
    /// </summary>
    public class DAMoveQuery
    {
        public String GetMianTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity build = new SqlBuilderEntity(db, p);

            // dscynums is the plan quantity minus the moved quantity, with nulls counted as 0.
            // Plan 100 and moved 80 gives 20; no linked plan and moved 80 gives -80. Each extra
            // row matched in a LEFT JOIN such as u_logistics or u_form_ref repeats the document in
            // the output.
            build.AppendLine(@"SELECT ROW_NUMBER()OVER (ORDER BY a.crdate DESC ) system_xuhao, 
										ISNULL(g.znums,0) AS plan_nums,
										ISNULL(a.znums,0) dsnums,exp_name,exp_number,get_name,get_phone,get_address,
                                        ( isnull(g.znums,0) - isnull(a.znums,0) ) AS dscynums,
                                        b.depotid AS setdepotid,
                                        b.s_name AS setdepot_name,
                                        c.depotid AS depotid,
                                        a.*,
                                        c.s_name AS depot_name 
                                        into @@temptable
                                        FROM dbo.u_Move a
                                        INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
                                        INNER JOIN dbo.b_depot c ON a.depot_id=c.id
                                        LEFT JOIN dbo.u_form_refsub AS ufr ON ufr.code = a.id 
                                        LEFT JOIN dbo.u_form_ref d ON a.id = d.code 
                                        LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
										LEFT JOIN dbo.u_moveplan g ON g.id = a.cz_id
                                        LEFT JOIN u_logistics exm on a.id=exm.code
                                        WHERE 1=1");
            //单据状态
            String filter_states = p.Get("filter_states").Value;
            // ToIntList turns "1,2" into in(1,2); a value with no integers becomes in(null), which
            // matches nothing.
            build.AppendLine(String.Format("and a.states in({0})", FilterHelper.ToIntList(filter_states)));
            // Only one of the three date branches can apply, since all three test the same value:
            // 0 means cr_date, 1 means chk_date, 2 means sure_date.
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
            // When the creator filter is reported, only documents whose cr_name equals p.UserName
            // are kept.
            if (p.CheckParameter("filter_cr_user"))
            {
                build.AppendLine(" and a.cr_name = @username");
            }
            //参数验证
            build.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // Both setdepot_id, checked against ##power@setdpt, and depot_id, checked against
            // ##power@getdpt, must be permitted. Failing either check drops the document.
            build.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // The document also needs at least one u_Movestyle row with a style flagged
            // selection=1 and access=1 in ##power@sty.
            build.AppendLine(" and a.id in(select code from dbo.u_Movestyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            //执行
            build.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                username = p.UserName,
            });
            // The returned name is that of the table the SELECT wrote into.
            return build.TableName;
        }
    }
}
