/*
 * Runs DbClient against a live database through the Oracle path. The tests cover connecting and
 * failed logins, query formatting, transactions, stored procedures, table management, writing back
 * changed rows, and DbInterface text building. Each test opens its own client with Connect and
 * drops and recreates the tables it uses, so no test depends on another's data. Statements run
 * through Sql fail the test at the first error, with DbClient.LastError as the message.
 */
using System;
using System.Data;
using System.Globalization;
using DbServices;
using GenericUtilities;
using Xunit;

namespace WelmeRa.Tests
{
    // DbServices on the Oracle path: the Oracle client stand-in hands on to the PostgreSQL of .ci/database.
    public class DbServicesTests
    {
        /// <summary>
        /// Reads the settings through ConnectionSettings.Initialize and hands them to a new client.
        /// Most tests run statements without calling Connect, so the client is expected to open the
        /// connection on first use.
        /// </summary>
        static DbClient Connect()
        {
            ConnectionSettings settings = new ConnectionSettings();
            settings.Initialize();
            return new DbClient(settings);
        }

        static void Sql(DbClient db, params string[] statements)
        {
            foreach (string sql in statements)
                Assert.False(db.ExecuteNonQuery(sql).IsError, db.LastError);
        }

        [Fact]
        public void ConnectsFromTheConfigFileAndReportsAFailedConnect()
        {
            DbClient db = Connect();
            db.Connect();
            Assert.True(db.Open);
            Assert.False(db.IsError);
            db.Disconnect();

            // The wrong password makes the connect fail without throwing: Open stays false and the
            // server's message lands in LastError.
            DbClient bad = new DbClient("oracle") { ServerAddress = "localhost", Catalog = "welmera", Username = "welmera", Password = "wrong" };
            bad.Connect();
            Assert.False(bad.Open);
            Assert.True(bad.IsError);
            Assert.Contains("password authentication failed", bad.LastError);
            // Later calls on the failed client do not throw either: a statement reports IsError, a
            // query returns null, and LastError keeps the login failure.
            Assert.True(bad.ExecuteNonQuery("select 1").IsError);
            Assert.Null(bad.ExecuteQuery("select 1"));
            Assert.Contains("password authentication failed", bad.LastError);

            // the fields not set are read from a connection string
            Assert.Equal("welmera", new DbClient("oracle") { ConnectionString = "User ID=welmera;Password=welmera" }.Username);
        }

        [Fact]
        public void QueriesAreFormattedAndReadBack()
        {
            DbClient db = Connect();
            Sql(db, "drop table if exists d_query", "create table d_query (id int, name varchar(20), price float8)",
                "insert into d_query values (1, 'a<b', 2.5), (2, 'two', 3)");
            DataTable dt = db.ExecuteQuery("select * from d_query order by id");
            Assert.Equal("a<b", db.GetStringValue(dt, 0, "name"));
            // A column can be read by index as well as by name; the int id 2 comes back as the
            // string "2".
            Assert.Equal("2", db.GetStringValue(dt, 1, 0));
            Assert.Equal(2.5, db.GetDoubleValue(dt, 0, "price", -1));
            Assert.Equal(2, db.GetIntegerValue(dt, 1, "id", -1));
            Assert.Equal(2, db.GetRecordCount("d_query"));
            Assert.Single(db.ExecuteQueryDS("select * from d_query").Tables);
            // The XML text escapes "<" as "&lt;", and each value, even a number, is tagged with
            // type "text".
            Assert.Contains("<name type=\"text\">a&lt;b</name>", db.FormatResultXml(dt, false));
            Assert.Contains("<price type=\"text\">2.5</price>", db.FormatResultXml(dt, false));
            Assert.Contains("{\"colName\":\"name\", \"type\":\"text\", \"value\":\"two\"}", db.FormatResultJson(dt, false));
            JSONParser parser = new JSONParser();
            Assert.NotNull(parser.LoadJSON(db.FormatResultJson(db.ExecuteQuery("select 'say \"hi\"' as v"), false)));
            Assert.Contains(parser.PropertiesList, p => "say \"hi\"".Equals(p.Value));
            DataTable said = db.ExecuteQuery("select 'say \"hi\"' as v, 'a' || chr(10) || 'b' as w");
            Assert.Contains("\"value\":\"a\\u000ab\"", db.FormatResultJson(said, false));
            Assert.Equal("{\"v\":\"say \\\"hi\\\"\",\"w\":\"a\nb\"}", db.FormatResultKeyValue(said, false));
            // With includeHeader the CSV starts with the quoted column names; every field is
            // quoted and each line ends in CRLF.
            Assert.Equal("\"id\",\"name\",\"price\"\r\n\"1\",\"a<b\",\"2.5\"\r\n\"2\",\"two\",\"3\"\r\n", db.FormatResultCSV(dt, "includeHeader"));
            Assert.Equal("\"id\":\"1\",\"name\":\"a<b\",\"price\":\"2.5\"", db.FormatResultKeyValue(dt, 0, false, true));
            // The sample query is Oracle rownum text; the test only compares the returned string
            // and does not run it.
            Assert.Equal("select * from d_query where rownum <= 100", db.SelectSampleFromTable("d_query"));
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            DbClient db = Connect();
            Sql(db, "drop table if exists d_trx", "create table d_trx (id int)");
            db.BeginTransaction();
            Sql(db, "insert into d_trx values (1)");
            db.Rollback();
            db.BeginTransaction();
            Sql(db, "insert into d_trx values (2)");
            db.Commit();
            // Without a header argument the CSV begins with an empty line, hence the leading CRLF;
            // only the committed 2 is there.
            Assert.Equal("\r\n\"2\"\r\n", db.FormatResultCSV(db.ExecuteQuery("select id from d_trx")));
            // a transaction left open by a disconnect is gone with it
            db.BeginTransaction();
            db.Disconnect();
            // So the insert of 3 runs outside any transaction and is kept; 4 then commits in a new
            // transaction, which gives 2, 3, 4 below.
            Sql(db, "insert into d_trx values (3)");
            db.BeginTransaction();
            Sql(db, "insert into d_trx values (4)");
            db.Commit();
            Assert.Equal("\r\n\"2\"\r\n\"3\"\r\n\"4\"\r\n", db.FormatResultCSV(db.ExecuteQuery("select id from d_trx order by id")));
        }

        [Fact]
        public void StoredProceduresReturnTheirCodeAndOutputs()
        {
            DbClient db = Connect();
            // Each function has an OUT iv_retcode, and the test expects its value as ReturnValue:
            // 7 for d_add and 1 for d_greet.
            Sql(db, "create or replace function d_add(a int, b int, out iv_retcode int, out total int) as $$ begin total := a + b; iv_retcode := 7; end $$ language plpgsql",
                "create or replace function d_greet(n varchar, out iv_retcode int, out greeting varchar) as $$ begin greeting := 'hello ' || n; iv_retcode := 1; end $$ language plpgsql");
            SpCallingSequence call = new SpCallingSequence("d_add", new DatabaseParameter("a", DbType.Int32, 2),
                new DatabaseParameter("b", DbType.Int32, 3), new DatabaseParameter("total", DbType.Int32));
            DatabaseReturnValue ret = db.ExecuteNonQuery(call);
            Assert.Equal(7, ret.ReturnValue);
            // Output parameters get their values back by name from the function's OUT columns: 2 +
            // 3 gives a total of 5.
            Assert.Equal(5, call["total"].Value);
            SpCallingSequence greet = new SpCallingSequence("d_greet", new DatabaseParameter("n", DbType.String, "bob"), new DatabaseParameter("greeting", DbType.String));
            Assert.Equal(1, db.ExecuteNonQuery(greet).ReturnValue);
            Assert.Equal("hello bob", greet["greeting"].Value);
            // a sequence built by Add reads its outputs back; a parameter replaced by name is sent as given
            SpCallingSequence added = new SpCallingSequence { Name = "d_add" };
            added.Add(new DatabaseParameter("a", DbType.Int32, 2));
            added.Add(new DatabaseParameter("b", DbType.Int32, 3));
            added.Add(new DatabaseParameter("total", DbType.Int32));
            // Replacing a by name sends 10, so total is 10 + 3 = 13.
            added["a"] = new DatabaseParameter("a", DbType.Int32, 10);
            db.ExecuteNonQuery(added);
            Assert.Equal(13, added["total"].Value);
            // The exec text form takes named and positional arguments mixed; a=4 with 5 gives
            // total 9 in a one-row result.
            Assert.Equal(9, db.GetIntegerValue(db.ExecuteQuery("exec d_add a=4,5"), 0, "total", -1));
            Sql(db, "drop table if exists d_log", "create table d_log (i int, m varchar(20))",
                "create or replace function d_put(i int, m varchar) returns void as $$ begin insert into d_log values (i, m); end $$ language plpgsql",
                "exec d_put i=7,m=seven");
            Assert.Equal(1, db.GetRecordCount("d_log"));
        }

        [Fact]
        public void TablesAreCreatedFilledClearedAndDropped()
        {
            DbClient db = Connect();
            Sql(db, "drop table if exists d_ddl");
            DDLmanagerBase ddl = db.CreateDDLmanager();
            Assert.True(ddl.CreateTable("d_ddl", new DatabaseParameter("id", DbType.Int32, 0, false, true, true), new DatabaseParameter("name", DbType.String, 20, true),
                new DatabaseParameter("born", DbType.DateTime, 0, true)));
            // After CreateTable, ddl.SQL is expected to hold the unique index statement for id.
            Assert.Equal("create unique index d_ddl_id on d_ddl (id)", ddl.SQL);
            Assert.True(db.AddToTable("d_ddl", "5"));
            Assert.Equal(1, db.GetRecordCount("d_ddl"));
            Assert.True(db.ClearTable("d_ddl"));
            Assert.Equal(0, db.GetRecordCount("d_ddl"));
            Assert.True(ddl.DropTable("d_ddl"));
            // Dropping a table that no longer exists returns false rather than throwing.
            Assert.False(ddl.DropTable("d_ddl"));
        }

        [Fact]
        public void CommitChangesWritesChangedRowsBack()
        {
            DbClient db = Connect();
            Sql(db, "drop table if exists d_commit", "create table d_commit (id int primary key, name varchar(20))",
                "insert into d_commit values (1, 'one'), (2, 'two')");
            DataTable dt = db.ExecuteQuery("select * from d_commit order by id");
            dt.Rows[0]["name"] = "uno";
            dt.Rows[1].Delete();
            dt.Rows.Add(3, "three");
            // The table has a primary key, which the generated update and delete commands need;
            // one update, one delete and one insert give the expected 3.
            Assert.Equal(3, db.CommitChanges(dt).ReturnValue);
            Assert.Equal("\r\n\"1\",\"uno\"\r\n\"3\",\"three\"\r\n", db.FormatResultCSV(db.ExecuteQuery("select * from d_commit order by id")));
        }

        [Fact]
        public void DbInterfaceBuildsSqlText()
        {
            DbInterface sql = new DbInterface();
            sql.InsertInto("d_table");
            sql.Col("id");
            sql.Col("name");
            sql.Values();
            sql.Val(1);
            sql.Val("o'k");
            sql.End();
            // Strings are quoted with any single quotes inside doubled, so o'k becomes 'o''k';
            // numbers are written bare.
            Assert.Equal("insert into d_table ( id , name ) values ( 1 , 'o''k')", sql.SQL);
            DbInterface upd = new DbInterface();
            upd.Update("d_table");
            upd.Set("name = {0}", "x");
            upd.Where("id = {0}", 1);
            Assert.Equal("update d_table set name = 'x' where id = 1", upd.SQL);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes 2.5 as "2,5", yet PrepareValue is expected to give a dot and a
            // yyyy/MM/dd date text; the finally block restores the culture for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("2.5 0.25 '2020/01/02 03:04:05.000'", string.Join(" ", DbInterface.PrepareValue(2.5), DbInterface.PrepareValue(0.25m), DbInterface.PrepareValue(new DateTime(2020, 1, 2, 3, 4, 5))));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
