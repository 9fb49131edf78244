-- Stands in for what SQL Server itself provides to the project's T-SQL, on PostgreSQL: the dbo schema,
-- '+' on strings, bit compared with and assigned from integers, OBJECT_ID and the sys.* catalog views,
-- and the SQL CLR regex functions ufn_RegExReplace/ufn_RegExIsMatch/ufn_RegexMatch* (PostgreSQL's
-- regex flavour: lookahead and lookbehind as .NET; option 1 = IgnoreCase).
set check_function_bodies = off;
create schema if not exists dbo;
create table if not exists dbo._colcase(lname text primary key, name text);
create table if not exists dbo._tsql_proc(name text primary key, src text, oname text);
create table if not exists dbo._tsql_param(proc text, name text, parameter_id int, type text);

create or replace function dbo.tsql_concat(text, text) returns text language sql immutable as $$ select $1 || $2 $$;
create operator dbo.+ (leftarg = text, rightarg = text, function = dbo.tsql_concat);
create or replace function dbo.tsql_booleq(boolean, integer) returns boolean language sql immutable as $$ select $1 = ($2 <> 0) $$;
create or replace function dbo.tsql_boolne(boolean, integer) returns boolean language sql immutable as $$ select $1 <> ($2 <> 0) $$;
create or replace function dbo.tsql_intbooleq(integer, boolean) returns boolean language sql immutable as $$ select ($1 <> 0) = $2 $$;
create or replace function dbo.tsql_intboolne(integer, boolean) returns boolean language sql immutable as $$ select ($1 <> 0) <> $2 $$;
create operator dbo.= (leftarg = boolean, rightarg = integer, function = dbo.tsql_booleq);
create operator dbo.<> (leftarg = boolean, rightarg = integer, function = dbo.tsql_boolne);
create operator dbo.= (leftarg = integer, rightarg = boolean, function = dbo.tsql_intbooleq);
create operator dbo.<> (leftarg = integer, rightarg = boolean, function = dbo.tsql_intboolne);
update pg_cast set castcontext = 'a' where castsource = 'integer'::regtype and casttarget = 'boolean'::regtype;

create or replace function dbo.ufn_regexreplace(input text, pattern text, replacement text, options integer default 0) returns text
language sql immutable as $$
  select regexp_replace(input, pattern,
    regexp_replace(replace(replacement, '\', '\\'), '\$(\d)', '\\\1', 'g'),
    case when coalesce(options, 0) & 1 = 1 then 'gi' else 'g' end) $$;
create or replace function dbo.ufn_regexismatch(input text, pattern text, options integer default 0) returns boolean
language sql immutable as $$ select input ~ (case when coalesce(options, 0) & 1 = 1 then '(?i)' else '' end || pattern) $$;
create or replace function dbo.ufn_regexmatch(input text, pattern text) returns text
language sql immutable as $$ select regexp_substr(input, pattern) $$;
create or replace function dbo.ufn_regexmatchnumberic(input text, pattern text) returns numeric
language sql immutable as $$ select cast(nullif(regexp_replace(regexp_substr(input, pattern), '^\+', ''), '') as numeric) $$;
create or replace function dbo.ufn_regexmatchdatetime(input text, pattern text) returns timestamp
language sql immutable as $$ select cast(nullif(regexp_substr(input, pattern), '') as timestamp) $$;

-- catalog views for the lookups of procedures (T-SQL procedures are kept in dbo._tsql_proc by the stand-in)
create schema if not exists sys;
create or replace view sys.types as select * from (values (56, 'int'), (231, 'nvarchar'), (231, 'sysname'), (36, 'uniqueidentifier'),
  (61, 'datetime'), (104, 'bit'), (106, 'decimal'), (108, 'numeric'), (62, 'float'), (127, 'bigint'), (167, 'varchar'), (99, 'ntext'),
  (35, 'text'), (52, 'smallint'), (48, 'tinyint'), (59, 'real'), (42, 'datetime2'), (40, 'date'), (165, 'varbinary'), (175, 'char'),
  (239, 'nchar'), (60, 'money'), (241, 'xml')) t(system_type_id, name);
create or replace view sys.procedures as select abs(hashtext(p.name)) as object_id, p.oname as name, 'P'::text as type from dbo._tsql_proc p;
create or replace view sys.objects as
  select object_id, name, type from sys.procedures
  union all select c.oid::int, c.relname::text, 'U' from pg_class c join pg_namespace n on n.oid = c.relnamespace where n.nspname = 'dbo' and c.relkind = 'r';
create or replace view sys.tables as select object_id, name from sys.objects where type = 'U';
create or replace view sys.parameters as
  select abs(hashtext(p.proc)) as object_id, p.name, p.parameter_id, t.system_type_id from dbo._tsql_param p
  left join (select distinct on (name) name, system_type_id from sys.types) t on t.name = p.type;
create or replace function dbo.object_id(n text) returns int language sql stable as $$
  select o.object_id from sys.objects o
  where lower(o.name) = lower(btrim(regexp_replace(n, '^\s*\[?(dbo|public)\]?\.', '', 'i'), '[]"')) limit 1 $$;

-- SqlBulkCopy asks for the collations of the target table's columns (one row per column, in order)
create or replace function dbo.sp_tablecollations_100(object text)
returns table(colid int, name text, tds_collation bytea, collation_name text) language sql stable as $$
  select a.attnum::int, a.attname::text, null::bytea, null::text from pg_attribute a
  where a.attrelid = to_regclass('dbo.' || lower(btrim(regexp_replace(object, '^.*\.', ''), '[]"'))) and a.attnum > 0 and not a.attisdropped
  order by a.attnum $$;

-- ISNULL: COALESCE, and a bit column with an integer default (isnull(flag, 0))
create or replace function dbo.isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as $$ select coalesce($1, $2) $$;
create or replace function dbo.isnull(boolean, integer) returns boolean language sql immutable as $$ select coalesce($1, $2 <> 0) $$;
create or replace function dbo.isnull(text, text) returns text language sql immutable as $$ select coalesce($1, $2) $$;
