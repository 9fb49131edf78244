-- Stands in for the ASP.NET SQL Server membership/role procedures (aspnet_regsql's aspnet_* procedures) on
-- PostgreSQL, over the aspnet_* tables of the tenant schema (with their extra companyId/xingming columns).
-- A procedure is a function in dbo; "returnvalue" in its result is the procedure's return status, its
-- other columns named like OUTPUT parameters fill them; a function returning rows gives a result set.
-- (In language sql bodies a column of the same name hides a parameter: those refer to parameters as $n.)
set check_function_bodies = off;

create or replace function dbo.aspnet_app_id(appname text) returns uuid language plpgsql as $$
#variable_conflict use_variable
declare id uuid;
begin
  select a.applicationid into id from dbo.aspnet_applications a where a.loweredapplicationname = lower(appname);
  if id is null then
    id := gen_random_uuid();
    insert into dbo.aspnet_applications(applicationname, loweredapplicationname, applicationid) values (appname, lower(appname), id);
  end if;
  return id;
end $$;

create or replace function dbo.aspnet_user_id(appname text, uname text) returns uuid language sql as $$
  select u.userid from dbo.aspnet_users u join dbo.aspnet_applications a on a.applicationid = u.applicationid
  where a.loweredapplicationname = lower(appname) and u.loweredusername = lower(uname) $$;

create or replace function dbo.aspnet_checkschemaversion(feature text, compatibleschemaversion text, out returnvalue int)
language sql as $$ select 0 $$;

create or replace function dbo.aspnet_membership_createuser(applicationname text, username text, password text, passwordsalt text,
  email text, passwordquestion text, passwordanswer text, isapproved boolean, currenttimeutc timestamp, createdate timestamp default null,
  uniqueemail int default 0, passwordformat int default 0, inout userid uuid default null, out returnvalue int)
language plpgsql as $$
#variable_conflict use_variable
declare app uuid := dbo.aspnet_app_id(applicationname); nid uuid;
begin
  createdate := coalesce(createdate, currenttimeutc, localtimestamp);
  nid := dbo.aspnet_user_id(applicationname, username);
  if nid is not null then
    if exists (select 1 from dbo.aspnet_membership m where m.userid = nid) then returnvalue := 6; return; end if;
  else
    nid := coalesce(userid, gen_random_uuid());
    insert into dbo.aspnet_users(applicationid, userid, username, loweredusername, isanonymous, lastactivitydate)
    values (app, nid, username, lower(username), false, createdate);
  end if;
  if coalesce(uniqueemail, 0) = 1 and exists (select 1 from dbo.aspnet_membership m where m.applicationid = app and m.loweredemail = lower(email)) then
    returnvalue := 7; return;
  end if;
  insert into dbo.aspnet_membership(applicationid, userid, password, passwordsalt, email, loweredemail, passwordquestion, passwordanswer,
    passwordformat, isapproved, islockedout, createdate, lastlogindate, lastpasswordchangeddate, lastlockoutdate,
    failedpasswordattemptcount, failedpasswordattemptwindowstart, failedpasswordanswerattemptcount, failedpasswordanswerattemptwindowstart)
  values (app, nid, password, passwordsalt, email, lower(email), passwordquestion, passwordanswer, coalesce(passwordformat, 0), isapproved,
    false, createdate, createdate, createdate, '1754-01-01', 0, '1754-01-01', 0, '1754-01-01');
  userid := nid; returnvalue := 0;
end $$;

create or replace function dbo.aspnet_roles_createrole(applicationname text, rolename text, out returnvalue int)
language plpgsql as $$
#variable_conflict use_variable
declare app uuid := dbo.aspnet_app_id(applicationname);
begin
  if exists (select 1 from dbo.aspnet_roles r where r.applicationid = app and r.loweredrolename = lower(rolename)) then returnvalue := 1; return; end if;
  insert into dbo.aspnet_roles(applicationid, roleid, rolename, loweredrolename) values (app, gen_random_uuid(), rolename, lower(rolename));
  returnvalue := 0;
end $$;

create or replace function dbo.aspnet_roles_roleexists(applicationname text, rolename text, out returnvalue int)
language sql as $$
  select case when exists (select 1 from dbo.aspnet_roles r join dbo.aspnet_applications a on a.applicationid = r.applicationid
    where a.loweredapplicationname = lower($1) and r.loweredrolename = lower($2)) then 1 else 0 end $$;

create or replace function dbo.aspnet_roles_deleterole(applicationname text, rolename text, deleteonlyifroleisempty boolean default false, out returnvalue int)
language plpgsql as $$
#variable_conflict use_variable
declare rid uuid;
begin
  select r.roleid into rid from dbo.aspnet_roles r join dbo.aspnet_applications a on a.applicationid = r.applicationid
  where a.loweredapplicationname = lower(applicationname) and r.loweredrolename = lower(rolename);
  if rid is null then returnvalue := 1; return; end if;
  if deleteonlyifroleisempty and exists (select 1 from dbo.aspnet_usersinroles ur where ur.roleid = rid) then returnvalue := 2; return; end if;
  delete from dbo.aspnet_usersinroles ur where ur.roleid = rid;
  delete from dbo.aspnet_roles r where r.roleid = rid;
  returnvalue := 0;
end $$;

create or replace function dbo.aspnet_roles_getallroles(applicationname text) returns table(rolename text)
language sql as $$
  select r.rolename from dbo.aspnet_roles r join dbo.aspnet_applications a on a.applicationid = r.applicationid
  where a.loweredapplicationname = lower($1) order by r.rolename $$;

create or replace function dbo.aspnet_usersinroles_addusertoroles_one(app uuid, uname text, rname text, now timestamp) returns void
language plpgsql as $$
#variable_conflict use_variable
declare uid uuid; rid uuid;
begin
  select u.userid into uid from dbo.aspnet_users u where u.applicationid = app and u.loweredusername = lower(trim(uname));
  if uid is null then
    uid := gen_random_uuid();
    insert into dbo.aspnet_users(applicationid, userid, username, loweredusername, isanonymous, lastactivitydate)
    values (app, uid, trim(uname), lower(trim(uname)), false, now);
  end if;
  select r.roleid into rid from dbo.aspnet_roles r where r.applicationid = app and r.loweredrolename = lower(trim(rname));
  if rid is null then raise exception 'The role ''%'' was not found.', rname; end if;
  insert into dbo.aspnet_usersinroles(userid, roleid) values (uid, rid) on conflict do nothing;
end $$;

create or replace function dbo.aspnet_usersinroles_addusterstoroles_all(app uuid, usernames text, rolenames text, now timestamp) returns void
language sql as $$
  select dbo.aspnet_usersinroles_addusertoroles_one(app, u, r, now)
  from unnest(string_to_array(usernames, ',')) u, unnest(string_to_array(rolenames, ',')) r $$;

create or replace function dbo.aspnet_usersinroles_adduserstoroles(applicationname text, usernames text, rolenames text,
  currenttimeutc timestamp default null, out returnvalue int)
language plpgsql as $$
begin
  perform dbo.aspnet_usersinroles_addusterstoroles_all(dbo.aspnet_app_id(applicationname), usernames, rolenames, coalesce(currenttimeutc, localtimestamp));
  returnvalue := 0;
end $$;

create or replace function dbo.aspnet_usersinroles_removeusersfromroles(applicationname text, usernames text, rolenames text, out returnvalue int)
language plpgsql as $$
#variable_conflict use_variable
begin
  delete from dbo.aspnet_usersinroles ur using dbo.aspnet_users u, dbo.aspnet_roles r, dbo.aspnet_applications a
  where ur.userid = u.userid and ur.roleid = r.roleid and u.applicationid = a.applicationid and r.applicationid = a.applicationid
    and a.loweredapplicationname = lower(applicationname)
    and u.loweredusername in (select lower(trim(x)) from unnest(string_to_array(usernames, ',')) x)
    and r.loweredrolename in (select lower(trim(x)) from unnest(string_to_array(rolenames, ',')) x);
  returnvalue := 0;
end $$;

create or replace function dbo.aspnet_usersinroles_getrolesforuser(applicationname text, username text) returns table(rolename text)
language sql as $$
  select r.rolename from dbo.aspnet_usersinroles ur join dbo.aspnet_roles r on r.roleid = ur.roleid
  where ur.userid = dbo.aspnet_user_id($1, $2) order by r.rolename $$;

create or replace function dbo.aspnet_usersinroles_getusersinroles(applicationname text, rolename text) returns table(username text)
language sql as $$
  select u.username from dbo.aspnet_usersinroles ur join dbo.aspnet_roles r on r.roleid = ur.roleid join dbo.aspnet_users u on u.userid = ur.userid
  join dbo.aspnet_applications a on a.applicationid = r.applicationid
  where a.loweredapplicationname = lower($1) and r.loweredrolename = lower($2) order by u.username $$;

create or replace function dbo.aspnet_usersinroles_isuserinrole(applicationname text, username text, rolename text, out returnvalue int)
language sql as $$
  select case when dbo.aspnet_user_id($1, $2) is null then 2
    when exists (select 1 from dbo.aspnet_usersinroles ur join dbo.aspnet_roles r on r.roleid = ur.roleid
      where ur.userid = dbo.aspnet_user_id($1, $2) and r.loweredrolename = lower($3)) then 1 else 0 end $$;

create or replace function dbo.aspnet_membership_getuserbyname(applicationname text, username text, currenttimeutc timestamp default null,
  updatelastactivity boolean default false)
returns table(email text, passwordquestion text, comment text, isapproved boolean, createdate timestamp, lastlogindate timestamp,
  lastactivitydate timestamp, lastpasswordchangeddate timestamp, userid uuid, islockedout boolean, lastlockoutdate timestamp)
language plpgsql as $$
#variable_conflict use_column
declare uid uuid := dbo.aspnet_user_id(applicationname, username);
begin
  if updatelastactivity then update dbo.aspnet_users u set lastactivitydate = coalesce(currenttimeutc, localtimestamp) where u.userid = uid; end if;
  return query select m.email::text, m.passwordquestion::text, m.comment::text, m.isapproved, m.createdate, m.lastlogindate, u.lastactivitydate,
    m.lastpasswordchangeddate, u.userid, m.islockedout, m.lastlockoutdate
  from dbo.aspnet_users u join dbo.aspnet_membership m on m.userid = u.userid where u.userid = uid;
end $$;

create or replace function dbo.aspnet_membership_getuserbyuserid(userid uuid, currenttimeutc timestamp default null, updatelastactivity boolean default false)
returns table(email text, passwordquestion text, comment text, isapproved boolean, createdate timestamp, lastlogindate timestamp,
  lastactivitydate timestamp, lastpasswordchangeddate timestamp, username text, islockedout boolean, lastlockoutdate timestamp)
language plpgsql as $$
#variable_conflict use_variable
begin
  if updatelastactivity then update dbo.aspnet_users u set lastactivitydate = coalesce(currenttimeutc, localtimestamp) where u.userid = userid; end if;
  return query select m.email::text, m.passwordquestion::text, m.comment::text, m.isapproved, m.createdate, m.lastlogindate, u.lastactivitydate,
    m.lastpasswordchangeddate, u.username::text, m.islockedout, m.lastlockoutdate
  from dbo.aspnet_users u join dbo.aspnet_membership m on m.userid = u.userid where u.userid = userid;
end $$;

create or replace function dbo.aspnet_membership_getpasswordwithformat(applicationname text, username text,
  updatelastloginactivitydate boolean default false, currenttimeutc timestamp default null)
returns table(password text, passwordformat int, passwordsalt text, failedpasswordattemptcount int, failedpasswordanswerattemptcount int,
  isapproved boolean, lastlogindate timestamp, lastactivitydate timestamp)
language sql as $$
  select m.password::text, m.passwordformat, m.passwordsalt::text, m.failedpasswordattemptcount, m.failedpasswordanswerattemptcount,
    m.isapproved, m.lastlogindate, u.lastactivitydate
  from dbo.aspnet_users u join dbo.aspnet_membership m on m.userid = u.userid
  where u.userid = dbo.aspnet_user_id($1, $2) and not m.islockedout $$;

create or replace function dbo.aspnet_membership_getpassword(applicationname text, username text, maxinvalidpasswordattempts int default 0,
  passwordattemptwindow int default 0, currenttimeutc timestamp default null, passwordanswer text default null)
returns table(password text, passwordformat int)
language sql as $$
  select m.password::text, m.passwordformat from dbo.aspnet_membership m where m.userid = dbo.aspnet_user_id($1, $2) $$;

create or replace function dbo.aspnet_membership_updateuserinfo(applicationname text, username text, ispasswordcorrect boolean,
  updatelastloginactivitydate boolean default false, maxinvalidpasswordattempts int default 5, passwordattemptwindow int default 10,
  currenttimeutc timestamp default null, lastlogindate timestamp default null, lastactivitydate timestamp default null, out returnvalue int)
language plpgsql as $$
#variable_conflict use_variable
declare uid uuid := dbo.aspnet_user_id(applicationname, username); now timestamp := coalesce(currenttimeutc, localtimestamp);
begin
  if uid is null then returnvalue := 1; return; end if;
  if ispasswordcorrect then
    update dbo.aspnet_membership m set failedpasswordattemptcount = 0, failedpasswordattemptwindowstart = '1754-01-01',
      lastlogindate = case when updatelastloginactivitydate then coalesce(lastlogindate, now) else m.lastlogindate end where m.userid = uid;
    if updatelastloginactivitydate then update dbo.aspnet_users u set lastactivitydate = coalesce(lastactivitydate, now) where u.userid = uid; end if;
  else
    update dbo.aspnet_membership m set failedpasswordattemptcount = m.failedpasswordattemptcount + 1, failedpasswordattemptwindowstart = now,
      islockedout = m.failedpasswordattemptcount + 1 >= maxinvalidpasswordattempts,
      lastlockoutdate = case when m.failedpasswordattemptcount + 1 >= maxinvalidpasswordattempts then now else m.lastlockoutdate end
    where m.userid = uid;
  end if;
  returnvalue := 0;
end $$;

create or replace function dbo.aspnet_membership_setpassword(applicationname text, username text, newpassword text, passwordsalt text,
  currenttimeutc timestamp default null, passwordformat int default 0, out returnvalue int)
language plpgsql as $$
#variable_conflict use_variable
declare uid uuid := dbo.aspnet_user_id(applicationname, username);
begin
  if uid is null then returnvalue := 1; return; end if;
  update dbo.aspnet_membership m set password = newpassword, passwordsalt = passwordsalt, passwordformat = coalesce(passwordformat, 0),
    lastpasswordchangeddate = coalesce(currenttimeutc, localtimestamp) where m.userid = uid;
  returnvalue := 0;
end $$;

create or replace function dbo.aspnet_membership_resetpassword(applicationname text, username text, newpassword text,
  maxinvalidpasswordattempts int default 5, passwordattemptwindow int default 10, passwordsalt text default '',
  currenttimeutc timestamp default null, passwordformat int default 0, passwordanswer text default null, out returnvalue int)
language plpgsql as $$
begin
  select s.returnvalue into returnvalue from dbo.aspnet_membership_setpassword(applicationname, username, newpassword, passwordsalt, currenttimeutc, passwordformat) s;
end $$;

create or replace function dbo.aspnet_membership_changepasswordquestionandanswer(applicationname text, username text,
  newpasswordquestion text, newpasswordanswer text, out returnvalue int)
language plpgsql as $$
#variable_conflict use_variable
declare uid uuid := dbo.aspnet_user_id(applicationname, username);
begin
  if uid is null then returnvalue := 1; return; end if;
  update dbo.aspnet_membership m set passwordquestion = newpasswordquestion, passwordanswer = newpasswordanswer where m.userid = uid;
  returnvalue := 0;
end $$;

create or replace function dbo.aspnet_membership_updateuser(applicationname text, username text, email text, comment text,
  isapproved boolean, lastlogindate timestamp, lastactivitydate timestamp, uniqueemail boolean default false, currenttimeutc timestamp default null,
  out returnvalue int)
language plpgsql as $$
#variable_conflict use_variable
declare uid uuid := dbo.aspnet_user_id(applicationname, username);
begin
  if uid is null then returnvalue := 1; return; end if;
  update dbo.aspnet_users u set lastactivitydate = lastactivitydate where u.userid = uid;
  update dbo.aspnet_membership m set email = email, loweredemail = lower(email), comment = comment, isapproved = isapproved,
    lastlogindate = lastlogindate where m.userid = uid;
  returnvalue := 0;
end $$;

create or replace function dbo.aspnet_membership_unlockuser(applicationname text, username text, out returnvalue int)
language plpgsql as $$
begin
  update dbo.aspnet_membership m set islockedout = false, failedpasswordattemptcount = 0 where m.userid = dbo.aspnet_user_id(applicationname, username);
  returnvalue := case when found then 0 else 1 end;
end $$;

create or replace function dbo.aspnet_users_deleteuser(applicationname text, username text, tablestodeletefrom int default 15,
  inout numtablesdeletedfrom int default 0, out returnvalue int)
language plpgsql as $$
declare uid uuid := dbo.aspnet_user_id(applicationname, username);
begin
  numtablesdeletedfrom := 0;
  if uid is not null then
    if tablestodeletefrom & 1 <> 0 then delete from dbo.aspnet_membership m where m.userid = uid; numtablesdeletedfrom := numtablesdeletedfrom + 1; end if;
    if tablestodeletefrom & 2 <> 0 then delete from dbo.aspnet_usersinroles ur where ur.userid = uid; numtablesdeletedfrom := numtablesdeletedfrom + 1; end if;
    if tablestodeletefrom & 8 <> 0 then delete from dbo.aspnet_users u where u.userid = uid; numtablesdeletedfrom := numtablesdeletedfrom + 1; end if;
  end if;
  returnvalue := 0;
end $$;
