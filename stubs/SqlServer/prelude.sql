-- Stands in for what SQL Server itself provides to the project's T-SQL, on PostgreSQL: the dbo schema,
-- '+' on strings, bit compared with and assigned from integers, OBJECT_ID and the sys.* catalog views,
-- and the SQL CLR regex functions ufn_RegExReplace/ufn_RegExIsMatch/ufn_RegexMatch* (PostgreSQL's
-- regex flavour: lookahead and lookbehind as .NET; option 1 = IgnoreCase).
set check_function_bodies = off;
create schema if not exists dbo;
create table if not exists dbo._colcase(lname text primary key, name text);
create table if not exists dbo._tsql_proc(name text primary key, src text);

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
