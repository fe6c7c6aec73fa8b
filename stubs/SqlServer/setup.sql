-- Stand-in for SQL Server used by ImpresionDeKardex's tests and start command: the program's SQL
-- is handed to PostgreSQL, and this file prepares the database for it before db/escolar.sql is
-- loaded. Run it as the database's owner (start.sh runs it as role kardex).

-- The program names its tables dbo.Table, and sometimes without the schema.
CREATE SCHEMA dbo;
DO $$ BEGIN
    EXECUTE format('ALTER DATABASE %I SET search_path = dbo, public', current_database());
END $$;
SET search_path = dbo, public;

-- T-SQL joins strings with +: 'a' + 'b' is 'ab', while 1 + 2 stays 3.
CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

-- db/escolar.sql declares DATETIME columns (SQL Server keeps milliseconds).
CREATE DOMAIN dbo.datetime AS timestamp(3);
