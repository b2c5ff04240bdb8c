/*
 * Lists u_msell documents with sure > 0, comparing each with the u_moveplan it came from. Unlike
 * the other queries, its state filter is built from the getchk_sure and get_sure flags, and its
 * date filter uses the receiving-side date columns. Clauses are appended to a SqlBuilderEntity in
 * order, the OR group is bracketed, and Execute runs the statement with begdate, enddate and
 * username before TableName is returned.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAMsellSellqQuery
    {
        public String GetMianTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity build = new SqlBuilderEntity(db, p);
            // plan_nums and dsnums count nulls as 0, and dscynums is plan minus document quantity:
            // 100 and 90 give 10. a.sure > 0 keeps any positive value, not only 1.
            build.AppendLine(@"
SELECT ROW_NUMBER()OVER (ORDER BY a.crdate DESC ) system_xuhao, 
       ISNULL(g.znums,0) AS plan_nums,
       ISNULL(a.znums,0) dsnums,
       ( isnull(g.znums,0) - isnull(a.znums,0) ) AS dscynums,
       b.depotid AS setdepotid,
       b.s_name AS setdepot_name,
       c.depotid AS depotid,
       a.*,
       c.s_name AS depot_name 
INTO @@temptable
FROM dbo.u_msell a
INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.u_form_refsub AS ufr ON ufr.code = a.id 
LEFT JOIN dbo.u_form_ref d ON a.id = d.code 
LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
LEFT JOIN dbo.u_moveplan g ON g.id = a.cz_id
WHERE a.sure > 0");
            String filter_states = p.Get("filter_states").Value;
            // Split is done on the raw string with no trimming, so " 1" does not match "1" and
            // falls to the default branch. An empty value gives one empty item, which yields 1=0
            // and no rows. A null Value would throw here.
            String[] states = filter_states.Split(',');

            // The state conditions are wrapped in parentheses so their ORs cannot escape the
            // surrounding ANDs. Without the brackets, a row matching get_sure = 1 would skip the
            // date, creator and access filters.
            build.AppendLine("AND (");
            if (states.Length == 1)
            {
                // 0 means neither receive-checked nor receive-confirmed, 1 means getchk_sure = 1
                // and 2 means get_sure = 1. Any other value matches nothing (1=0).
                switch (states[0])
                {
                    case "0":
                        build.AppendLine("(getchk_sure = 0 AND get_sure = 0)");
                        break;
                    case "1":
                        build.AppendLine("getchk_sure = 1");
                        break;
                    case "2":
                        build.AppendLine("get_sure = 1");
                        break;
                    default:
                        build.AppendLine("1=0");
                        break;
                }
            }
            // With two values, the first uses the plain switch and the second is prefixed by OR.
            // For example, "0,2" gives (getchk_sure = 0 AND get_sure = 0) OR get_sure = 1.
            if (states.Length == 2)
            {
                switch (states[0])
                {
                    case "0":
                        build.AppendLine("(getchk_sure = 0 AND get_sure = 0)");
                        break;
                    case "1":
                        build.AppendLine("getchk_sure = 1");
                        break;
                    case "2":
                        build.AppendLine("get_sure = 1");
                        break;
                    default:
                        build.AppendLine("1=0");
                        break;
                }
                // The second switch adds nothing on an unknown value, so "1,9" gives just
                // getchk_sure = 1. An unknown first value still writes 1=0, so "9,1" gives 1=0 OR
                // getchk_sure = 1.
                switch (states[1])
                {
                    case "0":
                        build.AppendLine("OR (getchk_sure = 0 AND get_sure = 0)");
                        break;
                    case "1":
                        build.AppendLine("OR getchk_sure = 1");
                        break;
                    case "2":
                        build.AppendLine("OR get_sure = 1");
                        break;
                    default:
                        break;
                }
            }
            // Three or more values select all three conditions, whatever the values actually are.
            if (states.Length >= 3)
            {
                // These three conditions cover every row whose flags are each 0 or 1.
                build.AppendLine("(getchk_sure = 0 AND get_sure = 0) OR getchk_sure = 1 OR get_sure = 1");
            }
            // This closing bracket matches the one opened before the switches and is always
            // written, even if a branch added nothing.
            build.AppendLine(")");
            if (p.Get("filter_datetype").AsInt32 == 0)
            {
                build.AppendLine("AND a.cr_date between @begdate AND @enddate");
            }
            // In this query 1 filters getchk_date and 2 filters getsure_date; 0 still uses
            // cr_date. Other values leave dates open.
            if (p.Get("filter_datetype").AsInt32 == 1)
            {
                build.AppendLine("AND a.getchk_date between @begdate AND @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 2)
            {
                build.AppendLine("AND a.getsure_date between @begdate AND @enddate");
            }
            if (p.CheckParameter("filter_cr_user"))
            {
                build.AppendLine("AND a.cr_name = @username");
            }
            //参数验证
            build.AppendLine("AND a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 AND t1.access=1)");
            build.AppendLine("AND a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 AND t2.access=1)");
            // Both depots and at least one u_msellstyle style must be permitted, each flagged
            // selection=1 and access=1.
            build.AppendLine("AND a.id in(select code from dbo.u_msellstyle t1,##power@sty t2 where t1.style_id=t2.id AND t2.selection=1 AND t2.access=1)");

            //执行
            
            build.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                username = p.UserName,
            });
            // Only the table name reported after Execute is returned.
            return build.TableName;
        }
    }
}
