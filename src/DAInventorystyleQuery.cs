/*
 * Builds and runs a filtered query over u_inventory documents of d_type 5, joined to their depot,
 * and returns the name of the table the rows were selected into. A SqlBuilderEntity collects the
 * base SELECT and then one AND clause per active filter: states, one date column, creator, search
 * text and two access subqueries. Execute then runs it with named parameters, so every @name used
 * in a clause must be a member of that anonymous object.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.FormQuery.DataAccess
{
    /// <summary>
    /// 订制类-盘点单查询
    /// </summary>
    public class DAInventorystyleQuery
    {
        public string GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity build = new SqlBuilderEntity(db, p);

            // ROW_NUMBER is evaluated after WHERE, so system_xuhao runs 1, 2, 3 over the kept rows
            // only, newest crdate first. The INNER JOIN drops documents whose depot_id has no
            // b_depot row.
            build.AppendLine(@"
            SELECT ROW_NUMBER()OVER(ORDER BY a.crdate DESC) AS system_xuhao,a.*,
	        c.depotid AS depotid,c.s_name AS depot_name
            into @@temptable
            FROM dbo.u_inventory a
            INNER JOIN dbo.b_depot c ON a.depot_id=c.id
            WHERE a.d_type=5");

            String filter_states = p.Get("filter_states").Value;
            // ToIntList keeps only integer items, so "1, 3,x" becomes in(1,3).
            build.AppendLine(String.Format(" and a.states in({0})", FilterHelper.ToIntList(filter_states)));
            // filter_datetype picks the date column: 0 is cr_date, 1 is chk_date and 2 is
            // sure_date. Any other value adds no date range. BETWEEN includes both ends.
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

            if (p.CheckParameter("filter_cr_user"))
            {
                build.AppendLine("and a.cr_name = @username");
            }

            // The search clause is added only when the parameter is reported and its value is
            // non-empty. It matches the text anywhere in code, cz_code, bill or comment.
            if (p.CheckParameter("filter_search_text"))
            {
                if (p.Get("filter_search_text").Value != "")
                {
                    build.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
                }
            }
            build.AppendLine(" and a.depot_id in(select id from ##power@dpt t2 where t2.selection=1 and t2.access=1)");
            // A document passes only if at least one of its u_inventorystyle rows has a style with
            // selection=1 and access=1 in ##power@sty, so a document with no style rows is
            // excluded.
            build.AppendLine(" and a.id in(select code from dbo.u_inventorystyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");
            // filter_search_text is bound even when its clause was not added.
            build.Execute(new { 
               begdate = p.Get("filter_begdate").Value,
               enddate = p.Get("filter_enddate").Value,
               filter_search_text = p.Get("filter_search_text").Value,
               username = p.UserName,
               });
            return build.TableName;
        }

    }
}
