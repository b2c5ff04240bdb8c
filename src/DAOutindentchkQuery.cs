/*
 * Lists u_outindentchk documents with both depots, the reference quantity from u_form_ref and the
 * summed quantity of u_outindent documents reached through u_outindentset. It filters by state,
 * date, creator, optional search text and access to both depots and styles. A SqlBuilderEntity
 * collects the clauses, Execute runs them once with the bound values, and the builder's TableName
 * is returned.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.FormQuery.DataAccess
{
    public class DAOutindentchkQuery
    {
        public String GetMainTable(DbBase db, CloudParamEntity p)
        {
            // shnums is null when no u_outindentset row points to the check, because gt is a LEFT
            // JOIN. An extra u_form_ref row for the same code repeats the check. The INNER JOINs
            // drop checks with no b_depot row for either depot.
            SqlBuilderEntity build = new SqlBuilderEntity(db, p);
            // fhcynums is the check quantity minus refnums from u_form_ref, and it becomes null
            // when either side is null. shnums sums u_outindent through u_outindentset, so the
            // check is listed once.
            build.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,
            d.refnums AS fhnums ,(a.znums - d.refnums) AS fhcynums,b.depotid AS setdepotid,
            b.s_name AS setdepot_name,c.depotid AS depotid,c.s_name AS depot_name,a.*,gt.znums as shnums
            into @@temptable
            FROM dbo.u_outindentchk a
            left join (select st.cz_id,SUM(gt.znums) AS znums from u_outindentset st
            inner join u_outindent gt on st.id=gt.cz_id group by st.cz_id) gt on a.id=gt.cz_id
            INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
            INNER JOIN dbo.b_depot c ON a.depot_id=c.id
            LEFT JOIN dbo.u_form_ref d ON a.id = d.code
            WHERE 1=1");
            //单据状态
            String filter_states = p.Get("filter_states").Value;
            // ToIntList reduces the state list to integers; "1,2" gives in(1,2).
            build.AppendLine(String.Format(" and a.states in({0})", FilterHelper.ToIntList(filter_states)));
            // 0 filters cr_date, 1 chk_date and 2 sure_date. Other values apply no date range.
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                build.AppendLine(" and a.cr_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 1)
            {
                build.AppendLine(" and a.chk_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 2)
            {
                build.AppendLine(" and a.sure_date between @begdate and @enddate");
            }
            // When the creator filter is reported, only checks whose cr_name equals p.UserName
            // stay.
            if (p.CheckParameter("filter_cr_user"))
            {
                build.AppendLine("and a.cr_name = @username");
            }
            // The search clause needs the parameter to be reported and non-empty. It then matches
            // the text as a substring of code, cz_code, bill or comment, passed as a bound
            // parameter.
            if (p.CheckParameter("filter_search_text"))
            {
                if (p.Get("filter_search_text").Value != "")
                {
                    build.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }
            // setdepot_id must be permitted in ##power@setdpt and depot_id in ##power@getdpt.
            build.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            build.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // At least one u_outindentchkstyle row of the check must have a style flagged
            // selection=1 and access=1 in ##power@sty.
            build.AppendLine(" and a.id in(select code from dbo.u_outindentchkstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");
            //连表查询
            build.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                filter_search_text = p.Get("filter_search_text").Value,
                username = p.UserName,
            });

            // The table name is read after Execute, which is the call that fills it.
            return build.TableName;
        }

    }
}
