-- The tables and columns of the 1.X RMServer database that the program reads, as SQLite DDL with
-- SQL Server's type names, for the SQL Server stand-in (stubs/SqlClient.cs).
CREATE TABLE Server (ProductVersion nvarchar(50));
CREATE TABLE Job (JobStatus int);
CREATE TABLE Radio (RadioStatus int);
