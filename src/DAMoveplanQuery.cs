/*
 * Lists u_moveplan documents of d_type 0 with both depots and the quantity recorded against each
 * in u_form_refsub, plus the outstanding difference. It applies state, date, creator and access
 * filters. All clauses are appended to a SqlBuilderEntity in turn, then Execute runs the whole
 * statement with begdate, enddate and username. The return value is the builder's TableName.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.FormQuery.DataAccess
{
    /// <summary>
    /// 订制类-调拨计划单查询
    /// </summary>
    public class DAMoveplanQuery
    {
        public String GetMianTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity build = new SqlBuilderEntity(db, p);

            // dfnums is taken as is and may be null, while dfcynums counts nulls as 0. A plan of
            // 50 with no u_form_refsub row gives dfnums null and dfcynums 50; with 20 recorded it
            // gives 30. d_type = 0 separates these plans from the d_type 1 ones.
            build.AppendLine(@"SELECT ROW_NUMBER()OVER (ORDER BY a.crdate DESC ) system_xuhao, ufr.mvfc_nums AS dfnums ,
                                        ( isnull(a.znums,0) - isnull(ufr.mvfc_nums,0) ) AS dfcynums,
                                        b.depotid AS setdepotid,
                                        b.s_name AS setdepot_name,
                                        c.depotid AS depotid,
                                        a.*,
                                        c.s_name AS depot_name
                                        --,a.znums,a.spsums,a.ov_sure,a.ov_date,a.salestype,a.cr_name,a.cr_date,
                                        -- a.chk_name,a.chk_date,a.sure_name,a.sure_date,a.bill,a.comment,f.wms_name
                                        --固定临时表使用方法
                                        into @@temptable
                                        FROM dbo.u_moveplan a
                                        INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
                                        INNER JOIN dbo.b_depot c ON a.depot_id=c.id
                                        LEFT JOIN dbo.u_form_refsub AS ufr ON ufr.code = a.id 
                                        LEFT JOIN dbo.u_form_ref d ON a.id = d.code 
                                        LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
                                        WHERE a.d_type = 0 ");

            //单据状态
            String filter_states = p.Get("filter_states").Value;
            // Only integer state values survive ToIntList, so "1,a" gives in(1).
            build.AppendLine(String.Format("and a.states in({0})", FilterHelper.ToIntList(filter_states)));
            // 0 selects cr_date, 1 chk_date and 2 sure_date. BETWEEN keeps rows equal to either
            // bound. Other values skip the date filter.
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
            // When this parameter is reported, the list is cut to documents created under
            // p.UserName.
            if (p.CheckParameter("filter_cr_user"))
            {
                build.AppendLine(" and a.cr_name = @username");
            }
            //参数验证
            build.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            // setdepot_id must be permitted in ##power@setdpt and depot_id in ##power@getdpt; a
            // document fails if either is missing.
            build.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // Styles are checked through u_moveplanstyle: at least one of the plan's styles must
            // be flagged selection=1 and access=1 in ##power@sty.
            build.AppendLine(" and a.id in(select code from dbo.u_moveplanstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            //执行
            build.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                username = p.UserName,
            });

            // Execute must run before TableName is read, because the table is only filled by that
            // call.
            return build.TableName;
        }
    }
}
