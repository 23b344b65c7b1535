-- Stand-in for a ProjectWise datasource: the schema of the SQLite file that the
-- stand-in's libraries (dmscli.c, pwsearch.c) work on. Only the tables and columns
-- that they use; environments' attribute tables are made by the datasource itself
-- (see sample.sql): a_attrno, o_projectno, o_itemno and the attribute columns.

-- folders; a folder of a class (o_classno) is a rich project
create table dms_proj (
    o_projectno integer primary key,
    o_parentno integer not null default 0,
    o_projectname text not null collate nocase,
    o_projectdesc text,
    o_envno integer not null default 0,
    o_classno integer not null default 0,
    unique (o_parentno, o_projectname)
);

-- documents; o_original is 0 for an original, else the o_itemno it is a version of
create table dms_doc (
    o_projectno integer not null,
    o_itemno integer not null,
    o_itemname text not null collate nocase,
    o_itemdesc text,
    o_filename text collate nocase,
    o_mimetype text,
    o_original integer not null default 0,
    o_checkedout integer not null default 0,
    primary key (o_projectno, o_itemno),
    unique (o_projectno, o_itemname),
    unique (o_projectno, o_filename)
);

create table dms_env (
    o_envno integer primary key,
    o_envname text not null,
    o_tabno integer not null
);

create table dms_tabl (
    o_tabno integer primary key,
    o_tabname text not null
);

create table dms_user (
    o_userno integer primary key,
    o_username text not null unique collate nocase,
    o_admin integer not null default 0
);

create table dms_setting (
    o_userno integer not null,
    o_settingno integer not null,
    o_value text,
    primary key (o_userno, o_settingno)
);

-- rich project classes and the property values of their projects
create table dms_class (
    o_classno integer primary key,
    o_classname text not null collate nocase
);

create table dms_projprop (
    o_projectno integer not null,
    o_propname text not null collate nocase,
    o_propvalue text
);

-- saved searches: owner (0 shared), folder they are kept in (0 at the top), parent
-- search, and the criteria: folder searched, its subfolders too, name, file name and
-- description patterns (* and ?), originals only, environment (0 any)
create table dms_squery (
    o_queryno integer primary key,
    o_name text not null,
    o_userno integer not null default 0,
    o_projectno integer not null default 0,
    o_parentno integer not null default 0,
    o_searchproj integer not null,
    o_subfolders integer not null default 0,
    o_docname text,
    o_filename text,
    o_docdesc text,
    o_originals integer not null default 0,
    o_envno integer not null default 0
);
