-- Stand-in for a ProjectWise datasource: the sample for the example and the tests.
-- Load after schema.sql: sqlite3 build/sample.db < stubs/schema.sql < ... (see README).

insert into dms_user (o_userno, o_username, o_admin) values (1, 'admin', 1), (2, 'jsmith', 0);

-- -1527 web service address, -1528 parameters file GUID, -1529 owner key, -1530 default
-- e-mail, -1531 default scheme; jsmith has no web service address
insert into dms_setting (o_userno, o_settingno, o_value) values
    (1, -1527, 'http://localhost/AlroLor/Service.svc'),
    (1, -1528, '6f1c2a7e-3b4d-4e5f-8a9b-0c1d2e3f4a5b'),
    (1, -1529, 'NORVERIO'),
    (1, -1530, 'admin@example.com'),
    (1, -1531, 'https'),
    (2, -1530, 'jsmith@example.com');

create table env_documents (
    a_attrno integer primary key,
    o_projectno integer not null,
    o_itemno integer not null,
    O_SUGGESTED_DOC_NAME text,
    O_DOC_DESCRIPTION text
);

create table env_drawings (
    a_attrno integer primary key,
    o_projectno integer not null,
    o_itemno integer not null,
    O_SUGGESTED_DOC_NAME text,
    O_DOC_DESCRIPTION text,
    O_DISCIPLINE text
);

insert into dms_tabl (o_tabno, o_tabname) values (1, 'env_documents'), (2, 'env_drawings');
insert into dms_env (o_envno, o_envname, o_tabno) values (1, 'Documents', 1), (2, 'Drawings', 2);
insert into dms_class (o_classno, o_classname) values (1, 'Project');

insert into dms_proj (o_projectno, o_parentno, o_projectname, o_projectdesc, o_envno, o_classno) values
    (1, 0, 'Projects', 'All projects', 1, 0),
    (2, 1, 'Alpha', 'Alpha tower', 1, 1),
    (3, 2, 'Drawings', 'Alpha drawings', 2, 0),
    (4, 1, 'Beta', 'Beta bridge', 1, 1),
    (5, 0, 'Archive', 'No environment', 0, 0);

insert into dms_projprop (o_projectno, o_propname, o_propvalue) values
    (2, 'Client', 'Norverio'), (2, 'Region', 'North'),
    (4, 'Client', 'Ellera'), (4, 'Region', 'North');

insert into dms_doc (o_projectno, o_itemno, o_itemname, o_itemdesc, o_filename, o_mimetype, o_original, o_checkedout) values
    (2, 1, 'Report', 'Quarterly report', 'Report.docx', 'application/vnd.openxmlformats-officedocument.wordprocessingml.document', 0, 1),
    (2, 2, 'Specification', 'Draft', 'Spec.pdf', 'application/pdf', 0, 1),
    (2, 3, 'Specification-2', 'Draft, second version', 'Spec-2.pdf', 'application/pdf', 2, 0),
    (3, 4, 'Plan A', 'Ground floor', 'PlanA.dwg', 'image/vnd.dwg', 0, 0),
    (3, 5, 'Plan B', 'First floor', 'PlanB.dwg', 'image/vnd.dwg', 0, 0),
    (4, 6, 'Notes', 'Site notes', 'Notes.txt', 'text/plain', 0, 0),
    (5, 7, 'Old report', 'Archived', 'Old.docx', 'application/vnd.openxmlformats-officedocument.wordprocessingml.document', 0, 0);

insert into env_documents (a_attrno, o_projectno, o_itemno, O_SUGGESTED_DOC_NAME, O_DOC_DESCRIPTION) values
    (1, 2, 2, 'ALP-SPEC-001', 'Specification');
insert into env_drawings (a_attrno, o_projectno, o_itemno, O_SUGGESTED_DOC_NAME, O_DOC_DESCRIPTION, O_DISCIPLINE) values
    (1, 3, 4, NULL, NULL, 'Civil'),
    (2, 3, 5, NULL, NULL, 'Structural');

-- saved searches: shared at the top, admin's own in Projects, shared in Projects\Alpha
insert into dms_squery (o_queryno, o_name, o_userno, o_projectno, o_searchproj, o_subfolders, o_docname, o_filename, o_docdesc, o_originals, o_envno) values
    (1, 'All Drawings', 0, 0, 1, 1, NULL, '*.dwg', NULL, 0, 0),
    (2, 'My Reports', 1, 1, 1, 1, 'Report*', NULL, NULL, 0, 0),
    (3, 'Alpha Specs', 0, 2, 2, 0, 'Spec*', NULL, NULL, 1, 0);
