-- The table and columns of the 2.X RMServer database that the program reads, as SQLite DDL with
-- SQL Server's type names, for the SQL Server stand-in (stubs/SqlClient.cs).
CREATE TABLE MigrationInfoes (MigrationOff bit, MigrationStatus int);
