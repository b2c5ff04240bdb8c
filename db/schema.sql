-- The tables that the list forms read, in schema dbo. No rows: the data are the user's.
create schema if not exists dbo;

create table if not exists dbo.b_clothing (
    clothingid varchar,
    color_id int,
    colorid varchar,
    id int,
    size_id int,
    sizeid varchar,
    style_id int,
    styleid varchar
);
create table if not exists dbo.b_color (
    colorid varchar,
    colorname varchar,
    id int
);
create table if not exists dbo.b_depot (
    depotid varchar,
    id int,
    merchant_id int,
    s_name varchar
);
create table if not exists dbo.b_merchant (
    id int,
    merchantid varchar,
    s_name varchar
);
create table if not exists dbo.b_size (
    id int,
    showorder int,
    sizeid varchar
);
create table if not exists dbo.b_style (
    h_cost numeric,
    id int,
    j_cost numeric,
    s_name varchar,
    st_pitch varchar,
    st_type varchar,
    st_xl varchar,
    styleid varchar
);
create table if not exists dbo.b_supplier (
    id int,
    s_name varchar,
    supplierid varchar
);
create table if not exists dbo.s_print_info (
    code int,
    prn_count int,
    prn_date timestamp,
    prn_name varchar
);
create table if not exists dbo.u_form_ref (
    code int,
    refnums numeric
);
create table if not exists dbo.u_form_refsub (
    ckrk_nums numeric,
    code int,
    kqfs_nums numeric,
    mvfc_nums numeric,
    phfc_nums numeric,
    sczd_nums numeric,
    thfc_nums numeric,
    thsh_nums numeric,
    thsp_nums numeric
);
create table if not exists dbo.u_indent (
    bill varchar,
    chk_date timestamp,
    code varchar,
    comment varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_code varchar,
    d_type int,
    depot_id int,
    id int,
    setdepot_id int,
    states int,
    sure_date timestamp,
    znums numeric
);
create table if not exists dbo.u_indentstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_indentsub (
    code int,
    nums numeric,
    y_nums numeric
);
create table if not exists dbo.u_indepot (
    chk_date timestamp,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_id int,
    depot_id int,
    id int,
    states int,
    supplier_id int,
    sure_date timestamp
);
create table if not exists dbo.u_indepotplan (
    bill varchar,
    chk_date timestamp,
    code varchar,
    comment varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_code varchar,
    depot_id int,
    id int,
    states int,
    supplier_id int,
    sure_date timestamp,
    znums numeric
);
create table if not exists dbo.u_indepotplanstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_indepotstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_inventory (
    bill varchar,
    chk_date timestamp,
    code varchar,
    comment varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_code varchar,
    d_type int,
    depot_id int,
    id int,
    states int,
    sure_date timestamp,
    wms_states int,
    znums numeric
);
create table if not exists dbo.u_inventorystyle (
    code int,
    style_id int
);
create table if not exists dbo.u_inventorysub (
    clothing_id int,
    code int,
    dnums numeric,
    nums numeric,
    x_price numeric
);
create table if not exists dbo.u_logistics (
    code int,
    exp_fkfs varchar,
    exp_name varchar,
    exp_number varchar,
    get_address varchar,
    get_name varchar,
    get_phone varchar
);
create table if not exists dbo.u_make (
    chk_date timestamp,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_id int,
    depot_id int,
    id int,
    states int,
    supplier_id int,
    sure_date timestamp,
    znums numeric
);
create table if not exists dbo.u_makestyle (
    code int,
    style_id int
);
create table if not exists dbo.u_move (
    chk_date timestamp,
    code varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_id int,
    depot_id int,
    get_sure int,
    id int,
    setdepot_id int,
    states int,
    sure_date timestamp,
    wms_states int,
    znums numeric
);
create table if not exists dbo.u_moveplan (
    chk_date timestamp,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    d_type int,
    depot_id int,
    id int,
    setdepot_id int,
    states int,
    sure_date timestamp,
    wms_states int,
    znums numeric
);
create table if not exists dbo.u_moveplanstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_movestyle (
    code int,
    style_id int
);
create table if not exists dbo.u_movesub (
    clothing_id int,
    code int,
    nums numeric
);
create table if not exists dbo.u_msell (
    chk_date timestamp,
    code varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_id int,
    depot_id int,
    get_sure int,
    getchk_date timestamp,
    getchk_sure int,
    getsure_date timestamp,
    id int,
    setdepot_id int,
    states int,
    sure int,
    sure_date timestamp,
    wms_states int,
    znums numeric
);
create table if not exists dbo.u_msellstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_msellsub (
    clothing_id int,
    code int,
    nums numeric
);
create table if not exists dbo.u_outdepot (
    chk_date timestamp,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_id int,
    depot_id int,
    id int,
    states int,
    supplier_id int,
    sure_date timestamp,
    znums numeric
);
create table if not exists dbo.u_outdepotplan (
    chk_date timestamp,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    depot_id int,
    id int,
    states int,
    supplier_id int,
    sure_date timestamp,
    znums numeric
);
create table if not exists dbo.u_outdepotplanstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_outdepotstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_outindent (
    bill varchar,
    chk_date timestamp,
    code varchar,
    comment varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_code varchar,
    cz_id int,
    depot_id int,
    id int,
    setdepot_id int,
    states int,
    sure int,
    sure_date timestamp,
    sure_name varchar,
    znums numeric
);
create table if not exists dbo.u_outindentchk (
    bill varchar,
    chk_date timestamp,
    code varchar,
    comment varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_code varchar,
    cz_id int,
    depot_id int,
    id int,
    setdepot_id int,
    states int,
    sure_date timestamp,
    znums numeric
);
create table if not exists dbo.u_outindentchkstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_outindentset (
    bill varchar,
    chk_date timestamp,
    code varchar,
    comment varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_code varchar,
    cz_id int,
    depot_id int,
    id int,
    setdepot_id int,
    states int,
    sure_date timestamp,
    wms_states int,
    znums numeric
);
create table if not exists dbo.u_outindentsetstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_outindentsq (
    bill varchar,
    chk_date timestamp,
    code varchar,
    comment varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_code varchar,
    depot_id int,
    id int,
    setdepot_id int,
    states int,
    sure_date timestamp,
    wms_states int,
    znums numeric
);
create table if not exists dbo.u_outindentsqstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_outindentstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_plan (
    chk_date timestamp,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    depot_id int,
    id int,
    states int,
    supplier_id int,
    sure_date timestamp,
    znums numeric
);
create table if not exists dbo.u_plansked (
    chk_date timestamp,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_id int,
    depot_id int,
    id int,
    states int,
    supplier_id int,
    sure_date timestamp,
    znums numeric
);
create table if not exists dbo.u_planskedstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_planstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_quota (
    bill varchar,
    chk_date timestamp,
    code varchar,
    comment varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_code varchar,
    cz_id int,
    depot_id int,
    id int,
    setdepot_id int,
    spsums numeric,
    states int,
    sure_date timestamp,
    znums numeric
);
create table if not exists dbo.u_quotastyle (
    code int,
    style_id int
);
create table if not exists dbo.u_sell (
    bill varchar,
    chk_date timestamp,
    chk_name varchar,
    chk_sure int,
    code varchar,
    comment varchar,
    comment1 varchar,
    cr_date timestamp,
    cr_name varchar,
    crdate timestamp,
    cz_code varchar,
    cz_id int,
    depot_id int,
    id int,
    jpsums numeric,
    salestype int,
    selltype int,
    setdepot_id int,
    spsums numeric,
    states int,
    sure int,
    sure_date timestamp,
    sure_name varchar,
    wms_states int,
    xpsums numeric,
    znums numeric
);
create table if not exists dbo.u_selljh (
    code varchar,
    id int
);
create table if not exists dbo.u_selljhcode (
    code int,
    cz_id int
);
create table if not exists dbo.u_sellpick (
    box_count int,
    box_nums numeric,
    code int,
    prn_count int,
    prn_date timestamp,
    prn_name varchar,
    states int,
    tz_date timestamp,
    tz_name varchar
);
create table if not exists dbo.u_sellstyle (
    code int,
    style_id int
);
create table if not exists dbo.u_tmtake (
    code int,
    d_nums numeric,
    update_date timestamp,
    update_name varchar
);

-- The WMS state names, filled by the user; a table in place of the view that earlier runs made.
do $$ begin
    if exists (select 1 from pg_views where schemaname = 'dbo' and viewname = 'view_wms_states') then
        drop view dbo.view_wms_states;
    end if;
end $$;
create table if not exists dbo.view_wms_states (
    wms_name varchar,
    wms_states int
);
