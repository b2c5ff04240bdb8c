-- The tests' rows, loaded inside a transaction that the test never commits.
do $$ declare t text; begin
    for t in select tablename from pg_tables where schemaname = 'dbo' loop
        execute 'delete from dbo.' || t;
    end loop;
end $$;

-- Document n of d_type t has id 10 * t + n. Documents 1 and 2 are listed; each of 3 to 9 is shut out
-- by one rule: 3 and 8 by the ordering store or supplier, 4 and 9 by the depot, 5 by its styles,
-- 6 by its state, 7 by its creation date. Only 2 is not clerk1's. chk_date is in 2026 for 2, 6
-- and 7, sure_date in 2025 for 2 and 6. Only 1 has a WMS state, 3, named picked.
create temp table doc as
select n, t as d_type, 10 * t + n as id, 'D00' || n as code, 'CZ' || n as cz_code, 'BL' || n as bill,
    'CM' || n as comment, s as setdepot_id, s as supplier_id,
    case n when 2 then 2 when 4 then 4 when 9 then 3 else 1 end as depot_id,
    case n when 2 then 2 when 6 then 9 else 1 end as states,
    case n when 7 then timestamp '2025-06-01' else timestamp '2026-03-01' end as cr_date,
    case when n in (2, 6, 7) then timestamp '2026-06-02' else timestamp '2025-06-02' end as chk_date,
    case when n in (2, 6) then timestamp '2025-06-03' else timestamp '2026-06-03' end as sure_date,
    timestamp '2026-01-01' + (10 * t + n) * interval '1 hour' as crdate,
    case n when 2 then 'clerk2' else 'clerk1' end as cr_name,
    10 * n as znums, case n when 1 then 0 else 1 end as get_sure, case n when 1 then 3 end as wms_states
from generate_series(1, 9) n, generate_series(0, 5) t,
    lateral (select case n when 2 then 2 when 3 then 3 when 8 then 4 else 1 end as s) s;

-- Styles 1 and 2 are permitted, 3 has no access and 4 is not selected.
create temp table doc_style as
select n, case n when 5 then 3 else 1 end as style_id from generate_series(1, 9) n
union all select 5, 4 union all select 2, 3;

-- Each main table gets its columns of doc, and its style table the styles.
do $$ declare r record; columns text; begin
    for r in select * from (values ('u_indent', array[0, 1, 2, 3, 4]), ('u_inventory', array[0, 5]),
        ('u_moveplan', array[0, 1]), ('u_indepot', array[0]), ('u_indepotplan', array[0]), ('u_make', array[0]),
        ('u_move', array[0]), ('u_msell', array[0]), ('u_outdepot', array[0]), ('u_outdepotplan', array[0]),
        ('u_outindent', array[0]), ('u_outindentchk', array[0]), ('u_outindentset', array[0]),
        ('u_outindentsq', array[0]), ('u_plan', array[0]), ('u_plansked', array[0]), ('u_quota', array[0]),
        ('u_sell', array[0])) v(name, d_types) loop
        select string_agg(column_name, ', ') into columns from information_schema.columns
        where table_schema = 'dbo' and table_name = r.name
            and column_name in (select attname from pg_attribute where attrelid = 'doc'::regclass);
        execute format('insert into dbo.%I (%s) select %s from doc where d_type = any($1)', r.name, columns, columns)
            using r.d_types;
        execute format('insert into dbo.%I (code, style_id) select id, style_id from doc join doc_style using (n) where d_type = any($1)', r.name || 'style')
            using r.d_types;
    end loop;
end $$;

-- Receiving side of the sales transfers: 1 is not sent (sure 0); 2 is neither received nor checked,
-- 6 checked and 7 received; getchk_date and getsure_date take the dates that chk_date and sure_date
-- have elsewhere, and 6 keeps chk_date and sure_date of document 1.
update dbo.u_msell set sure = case id when 1 then 0 else 1 end, getchk_sure = case id when 6 then 1 else 0 end,
    get_sure = case id when 7 then 1 else 0 end, getchk_date = chk_date, getsure_date = sure_date,
    chk_date = case id when 6 then timestamp '2025-06-02' else chk_date end,
    sure_date = case id when 6 then timestamp '2026-06-03' else sure_date end;

-- Permissions of each kind: 1 and 2 granted, 3 selected without access, 4 accessible but not selected.
insert into dbo.sys_power (user_name, kind, id, selection, access)
select 'clerk1', kind, id, case id when 4 then 0 else 1 end, case id when 3 then 0 else 1 end
from unnest(array['setdpt', 'getdpt', 'dpt', 'supp', 'sty']) kind, generate_series(1, 4) id;

insert into dbo.b_depot (id, depotid, s_name, merchant_id) select id, 'DP' || id, 'Depot ' || id, 1 from generate_series(1, 4) id;
insert into dbo.b_supplier (id, supplierid, s_name) select id, 'SP' || id, 'Supplier ' || id from generate_series(1, 4) id;
insert into dbo.b_merchant (id, merchantid, s_name) values (1, 'M1', 'Merchant 1');
insert into dbo.view_wms_states (wms_states, wms_name) values (3, 'picked');

-- What document 1 of each d_type has done: 4 of 10 in every step, and linked documents of 4 (a
-- transfer plan of 25 for transfer 1). Production plan 1, production order 1 and outbound plan 1
-- each have a second linked document of 2, receipt plan 1 two receipts, and check 1 two receipt
-- steps with transfer orders of 3 and 2.
insert into dbo.u_form_ref (code, refnums) select id, 4 from doc where n = 1;
insert into dbo.u_form_refsub (code, ckrk_nums, kqfs_nums, mvfc_nums, phfc_nums, sczd_nums, thfc_nums, thsh_nums, thsp_nums)
select id, 4, 4, 4, 4, 4, 4, 4, 4 from doc where n = 1;
insert into dbo.u_plansked (id, cz_id, znums) values (100, 1, 4), (101, 1, 2);
insert into dbo.u_outdepot (id, cz_id, znums) values (100, 1, 4), (101, 1, 2);
insert into dbo.u_make (id, cz_id, znums) values (100, 1, 4), (101, 1, 2);
insert into dbo.u_indepot (id, cz_id) values (100, 1), (101, 1);
insert into dbo.u_outindentset (id, cz_id) values (100, 1), (101, 1);
insert into dbo.u_outindent (id, cz_id, znums) values (100, 100, 3), (101, 101, 2);
insert into dbo.u_moveplan (id, znums) values (100, 25);
update dbo.u_move set cz_id = 100 where id = 1;
insert into dbo.u_tmtake (code, d_nums) values (1, 3), (1, 1);
insert into dbo.u_sellpick (code, box_nums, states) values (1, 4, 1), (2, null, 2), (6, null, 9);
insert into dbo.u_indentsub (code, nums, y_nums) values (1, 2, 5), (1, 1, 3);
insert into dbo.u_inventorysub (code, clothing_id, dnums, nums, x_price) values (1, 1, 2, 1, 3), (1, 1, 1, 2, 4);

-- Goods in two sizes, and the lines of transfers and sales transfers 1, 2 and 3.
insert into dbo.b_style (id, styleid, s_name, j_cost, h_cost) values (1, 'ST1', 'Style 1', 5, 7);
insert into dbo.b_color (id, colorid, colorname) values (1, 'RD', 'Red');
insert into dbo.b_size (id, sizeid, showorder) values (1, 'S', 1), (2, 'M', 2);
insert into dbo.b_clothing (id, clothingid, style_id, styleid, color_id, colorid, size_id, sizeid)
values (1, 'ST1RDS', 1, 'ST1', 1, 'RD', 1, 'S'), (2, 'ST1RDM', 1, 'ST1', 1, 'RD', 2, 'M');
insert into dbo.u_movesub (code, clothing_id, nums) values (1, 1, 2), (1, 1, 3), (1, 2, 4), (2, 1, 5), (3, 1, 100);
insert into dbo.u_msellsub (code, clothing_id, nums) select code, clothing_id, nums from dbo.u_movesub;
