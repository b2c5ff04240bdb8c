/*
 * Lists u_msell documents with both depots, warehouse state name, logistics contact columns, print
 * counts and the linked u_moveplan quantity. It then applies state, date, creator and access
 * filters and returns the builder's TableName. The SQL is appended to a SqlBuilderEntity and sent
 * once by Execute with begdate, enddate and username.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAMsellQuery
    {
        public String GetMianTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity build = new SqlBuilderEntity(db, p);
            // dscynums is znums minus kqfs_nums with nulls as 0, so 60 and 45 give 15. dsnums and
            // plan_nums are not wrapped in ISNULL and come out null when no u_form_refsub or
            // u_moveplan row matches. Extra matches in u_logistics or s_print_info repeat the
            // document.
            build.AppendLine(@"
SELECT ROW_NUMBER()OVER (ORDER BY a.crdate DESC ) system_xuhao, a.*,b.depotid AS setdepotid,b.s_name AS setdepot_name,
	c.depotid AS depotid,c.s_name AS depot_name,f.wms_name,dd.exp_name,dd.exp_number,dd.get_address,dd.get_name,dd.get_phone
,ufr.kqfs_nums  dsnums, ISNULL(a.znums,0)-ISNULL(ufr.kqfs_nums,0) dscynums ,e.prn_count,e.prn_name,e.prn_date,g.znums AS plan_nums
into @@temptable
FROM dbo.u_msell a
left join u_logistics dd  on a.id=dd.code
INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.u_form_refsub AS ufr ON ufr.code = a.id
LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
LEFT JOIN s_print_info e on e.code=a.id
LEFT JOIN dbo.u_moveplan g ON g.id=a.cz_id  
WHERE 1=1");
            String filter_states = p.Get("filter_states").Value;
            // ToIntList allows only integers into this IN list; "3" gives in(3).
            build.AppendLine(String.Format("and a.states in({0})", FilterHelper.ToIntList(filter_states)));
            // 0 filters cr_date, 1 chk_date and 2 sure_date, inclusive at both ends. Other values
            // add no date clause.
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
            // Both setdepot_id and depot_id must be permitted in their power tables.
            build.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            // The document must have at least one u_msellstyle row whose style is flagged
            // selection=1 and access=1.
            build.AppendLine(" and a.id in(select code from dbo.u_msellstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            //执行
            
            build.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                username = p.UserName,
            });
            // The method returns the table name once Execute has filled it.
            return build.TableName;
        }
    }
}
