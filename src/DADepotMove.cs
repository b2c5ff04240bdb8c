/*
 * Collects the items on a selected set of move documents into a temp table for a batch form.
 * getBatchForm reads the JSON in main_data and stops if nothing is selected. It then binds the
 * document ids as a table parameter, runs one SELECT INTO, and returns a query over the builder's
 * table.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DADepotMove
    {
        public string getBatchForm(DbBase db, CloudParamEntity p)
        {
            CloudParameter data = p.Get("main_data");
            DbArray main_data = JsonHelper.JsonToDbArray(data.Value);
            // An empty array throws a ResultException before any SQL is built or run.
            if (main_data.Count == 0)
            {
                throw new ResultException("没有选择单据！");
            }
            System.Data.DataTable dt = main_data.AsTableForKey("id");
            SqlBuilderEntity sqb = new SqlBuilderEntity(db);
            // Rows are grouped per document, item, colour and size, so two lines for the same item
            // in one document add up into one 单据数量. 序号 numbers rows in style-type, style, colour
            // and size display order.
            sqb.AppendLine(@"select  ROW_NUMBER()OVER(ORDER BY sty.st_type,sty.st_pitch,sty.st_xl,c.styleid,col.colorid,s1.showorder,s1.sizeid) AS 序号,
    sty.st_type as 款式种类,sty.st_pitch as 款式定位,sty.st_xl as 款式小类,
    c.styleid as 款式编码,sty.s_name as 款式名称,
    c.colorid as 颜色编号,col.colorname as 颜色名称,c.sizeid as 尺码,c.clothingid as 货号,
    dep.s_name as 收货地名称,b.code as 单号,
    sum(a.nums) as 单据数量
into @@temptable
from dbo.u_movesub a inner join u_move b on a.code=b.id 
left join dbo.b_clothing c on a.clothing_id=c.id
left join dbo.b_depot dep on b.depot_id=dep.id
left join dbo.b_style sty on c.styleid=sty.styleid
left join dbo.b_color col on c.color_id=col.id
left join b_size s1 on c.size_id = s1.id
where b.id in(select value from @type_table)
group by sty.st_type,sty.st_pitch,sty.st_xl,c.clothingid,c.styleid,sty.s_name,c.colorid,col.colorname,c.sizeid,
dep.s_name,b.code,col.colorid,s1.showorder,s1.sizeid;
");
            // The id table is bound after the SQL text and before Execute, because the query reads
            // @type_table.
            db.AddParameterKeyList("@type_table", dt);
            sqb.Execute();
            return "select * from " + sqb.TableName;
        }
    }
}
