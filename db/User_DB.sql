-- User_DB: the tables and procedures that the site reads and calls.
-- PostgreSQL's dialect: the SQL Server stand-in (stubs/SqlServer) hands the site's statements on to PostgreSQL,
-- and each procedure is a function that returns the string its caller compares.
-- start.sh loads this file, as the login role of Web.config, into a fresh database "User_DB".

create schema dbo;
set search_path to dbo;
alter database "User_DB" set search_path to dbo, public;

create table role_tb (
    r_id   text primary key,   -- text-typed: role-list runs r_id LIKE @id
    r_name text not null
);

create table user_tb (
    u_account text primary key,
    u_name    text,
    u_tel     text,
    u_email   text,
    u_pwd     text,
    u_image   text,
    u_role    text
);

-- a menu whose m_parentId is 0 is a top-level menu
create table menu_tb (
    m_id       serial primary key,
    m_name     text not null unique,
    m_action   text,
    m_parentId integer not null default 0
);

insert into role_tb (r_id, r_name) values ('1', '管理员'), ('2', '普通用户');

create function registerUser_proc(account text, name text = null, tel text = null, email text = null,
                                  pwd text = null, image text = null, role text = '2') returns text as $$
begin
    if exists (select 1 from user_tb where u_account = account) then
        return 'already-exist';
    end if;
    insert into user_tb (u_account, u_name, u_tel, u_email, u_pwd, u_image, u_role)
    values (account, name, tel, email, pwd, image, role);
    return 'success';
end $$ language plpgsql;

-- the values not given stay as they are
create function updateUser_proc(account text = null, name text = null, tel text = null, email text = null,
                                pwd text = null, image text = null, role text = null) returns text as $$
begin
    if not exists (select 1 from user_tb where u_account = account) then
        return 'User-does-not-exist';
    end if;
    update user_tb set u_name = coalesce(name, u_name), u_tel = coalesce(tel, u_tel),
                       u_email = coalesce(email, u_email), u_pwd = coalesce(pwd, u_pwd),
                       u_image = coalesce(image, u_image), u_role = coalesce(role, u_role)
    where u_account = account;
    return 'success';
end $$ language plpgsql;

create function modify_password_proc(account text = null, pwd text = null) returns text as $$
begin
    if not exists (select 1 from user_tb where u_account = account) then
        return 'User-does-not-exist';
    end if;
    update user_tb set u_pwd = pwd where u_account = account;
    return 'success';
end $$ language plpgsql;

create function Add_to_proc(id text, name text) returns text as $$
begin
    if exists (select 1 from role_tb where r_id = id) then
        return 'already-exist';
    end if;
    insert into role_tb (r_id, r_name) values (id, name);
    return 'success';
end $$ language plpgsql;

create function updateRole_proc(id text = null, name text = null) returns text as $$
begin
    if not exists (select 1 from role_tb where r_id = id) then
        return 'Role-does-not-exist';
    end if;
    update role_tb set r_name = coalesce(name, r_name) where r_id = id;
    return 'success';
end $$ language plpgsql;

create function Menu_Add_proc(name text, menuAction text = null, parentId integer = 0) returns text as $$
begin
    if exists (select 1 from menu_tb where m_name = name) then
        return 'already-exist';
    end if;
    if parentId <> 0 and not exists (select 1 from menu_tb where m_id = parentId) then
        return 'The-parent-node-does-not-exist';
    end if;
    insert into menu_tb (m_name, m_action, m_parentId) values (name, menuAction, parentId);
    return 'success';
end $$ language plpgsql;

create function deleteMenu_proc(id integer = null) returns text as $$
begin
    if not exists (select 1 from menu_tb where m_id = id) then
        return 'Menu-does-not-exist';
    end if;
    if exists (select 1 from menu_tb where m_parentId = id) then
        return 'Menu-has-child-node';
    end if;
    delete from menu_tb where m_id = id;
    return 'success';
end $$ language plpgsql;

-- the values not given stay as they are
create function updateMenu_proc(id integer = null, name text = null, menuAction text = null,
                                parentId integer = null) returns text as $$
begin
    if not exists (select 1 from menu_tb where m_id = id) then
        return 'Menu-does-not-exist';
    end if;
    update menu_tb set m_name = coalesce(name, m_name), m_action = coalesce(menuAction, m_action),
                       m_parentId = coalesce(parentId, m_parentId)
    where m_id = id;
    return 'success';
end $$ language plpgsql;
