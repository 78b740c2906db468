-- SQL Server's catalog tables that DBDocumentor reads, as views over PostgreSQL's own catalog.
CREATE TEMP VIEW sysobjects AS SELECT c.relname::text AS name, c.oid::int AS id, 'U'::text AS type
	FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind = 'r' AND n.nspname = 'public';
CREATE TEMP VIEW syscolumns AS SELECT attname::text AS name, attrelid::int AS id, atttypid::int AS usertype,
	CASE WHEN atttypmod > 4 THEN atttypmod - 4 ELSE attlen END AS length, CASE WHEN attnotnull THEN 0 ELSE 8 END AS status
	FROM pg_attribute WHERE attnum > 0 AND NOT attisdropped;
CREATE TEMP VIEW systypes AS SELECT typname::text AS name, oid::int AS usertype FROM pg_type;
