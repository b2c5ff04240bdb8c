-- Stand-in for SQL Server: makes PostgreSQL accept the T-SQL that the queries use.
set client_min_messages = warning;
create schema if not exists dbo;

-- ISNULL(x, y)
create or replace function dbo.isnull(anycompatible, anycompatible) returns anycompatible
    language sql immutable as 'select coalesce($1, $2)';

-- '%'+@text+'%'
drop operator if exists dbo.+ (text, text);
create operator dbo.+ (leftarg = text, rightarg = text, function = textcat);

-- The user's permissions that ##power@KIND reads (kind: setdpt, getdpt, dpt, sty or supp).
create table if not exists dbo.sys_power (
    user_name varchar not null,
    kind varchar not null,
    id int not null,
    selection int not null,
    access int not null
);
