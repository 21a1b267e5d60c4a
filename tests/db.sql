-- The tests' database: role, database and table that tests/site/db.xml reads (run by tests/run as postgres).
DROP DATABASE IF EXISTS xmlbysql;
DROP ROLE IF EXISTS xmlbysql;
CREATE ROLE xmlbysql LOGIN PASSWORD 'xmlbysql';
CREATE DATABASE xmlbysql OWNER xmlbysql;
\c xmlbysql
CREATE TABLE fruit (id int, name text, note text);
INSERT INTO fruit VALUES (1, 'apple', '<b>red</b>'), (2, 'pear', 'green & ripe');
GRANT SELECT ON fruit TO xmlbysql;
