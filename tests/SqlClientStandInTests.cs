// Tests of the SqlClient stand-in (stubs/SqlClient: System.Data.SqlClient over SQLite, for this
// project's runs on machines without SQL Server), reached only through the data layer's own classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.Classes;
using TELLERA.Repository.DbMapping;
using Xunit;

namespace Tellera.Manager.Service.Tests.StandInSchemaA
{
    /// <summary>
    /// The constructor builds the table from this model, whose namespace ends in the
    /// Tests.StandInSchemaA it passes; ItemID is an identity, so a fresh table answers IDs 1, 2, 3
    /// in save order.
    /// </summary>
    [TableProperty(Name = "STANDIN_ITEMS", IsDbCreate = true)]
    public class StandInItem
    {
        [PrimaryKey] public int ItemID { get; set; }
        public string Name { get; set; }
        public DateTime CreateDate { get; set; }
        public bool Active { get; set; }
        public double Price { get; set; }
        public byte[] Data { get; set; }

        static IList<MapList> DbMap()
        {
            var db = new DbMapping<StandInItem>();
            db.AddDbMap(p => p.ItemID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true });
            db.AddDbMap(p => p.Name, new MapList { Length = 100 });
            db.AddDbMap(p => p.Data, new MapList { Length = -1 });
            return db.liste;
        }
    }
}

namespace Tellera.Manager.Service.Tests.StandInSchemaB
{
    /// <summary>The same table with one more column, as after a model change.</summary>
    [TableProperty(Name = "STANDIN_ITEMS", IsDbCreate = true)]
    public class StandInItem : StandInSchemaA.StandInItem
    {
        /// <summary>
        /// Two columns the first model lacks; ControlAndCreateDb run with this namespace is
        /// expected to add them to the existing table.
        /// </summary>
        public string Note { get; set; }
        public DateTime NoteDate { get; set; }

        static IList<MapList> DbMap()
        {
            var db = new DbMapping<StandInItem>();
            db.AddDbMap(p => p.ItemID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true });
            db.AddDbMap(p => p.Note, new MapList { Length = 200 });
            return db.liste;
        }
    }
}

namespace Tellera.Manager.Service.Tests
{
    using Item = StandInSchemaA.StandInItem;

    /// <summary>The items table seen through a model with a decimal price.</summary>
    [TableProperty(Name = "STANDIN_ITEMS")]
    public class StandInPricedItem
    {
        /// <summary>
        /// No IsDbCreate and a decimal Price over the same table, used to check that a decimal
        /// written under Finnish culture reads back as the double 2.5 through the first model.
        /// </summary>
        [PrimaryKey] public int ItemID { get; set; }
        public string Name { get; set; }
        public DateTime CreateDate { get; set; }
        public decimal Price { get; set; }
    }

    public class SqlClientStandInTests : IDisposable
    {
        /// <summary>
        /// A new temp folder per test instance; xUnit builds one instance per test, so each test
        /// starts with its own empty database.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "standin_" + Guid.NewGuid().ToString("N"));
        readonly string db = "TELLERA_STANDIN";
        /// <summary>
        /// Data Source is the folder and Initial Catalog the database; TELLERA_STANDIN is kept as
        /// the file TELLERA_STANDIN.db inside it, as the first test checks.
        /// </summary>
        string Conn(string catalog) => "Data Source=" + dir + ";Initial Catalog=" + catalog + ";User ID=sa;Password=x";

        public SqlClientStandInTests()
        {
            // Creates the database and the schema A table through a connection to master before
            // each test.
            Assert.True(DbTools.ControlAndCreateDb(db, GetType().Assembly, "Tests.StandInSchemaA", Conn("master")));
        }

        public void Dispose()
        {
            // An IOException, such as from a file still held open, is ignored so that cleanup
            // cannot fail a test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>Runs a step under Finnish culture: comma decimals, and '.' between hours and minutes.</summary>
        static void InFinnish(Action step)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
            // The finally restores the previous culture even when the step throws, so later code
            // on the thread is unaffected.
            try { step(); } finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ControlAndCreateDb_CreatesDatabaseAndTables_ThenAddsMissingColumn()
        {
            Assert.True(File.Exists(Path.Combine(dir, db + ".db")));
            Assert.True(DbTools.TableControl("STANDIN_ITEMS", Conn(db)));
            // A row saved before the schema change, to check that it survives the added columns.
            Assert.True(new Repository<Item>(Conn(db)).Save(new Item { Name = "old" }, true).ResultInt > 0);

            InFinnish(() => Assert.True(DbTools.ControlAndCreateDb(db, GetType().Assembly, "Tests.StandInSchemaB", Conn(db))));
            // Through a connection to another database the columns are read from the target one.
            Assert.True(DbTools.ControlAndCreateDb(db, GetType().Assembly, "Tests.StandInSchemaB", Conn("master")));

            var columns = DbTools.TabloAlanListesi("STANDIN_ITEMS", Conn(db));
            Assert.Contains(columns, c => c.COLUMN_NAME == "Note" && c.DATA_TYPE == "nvarchar");
            Assert.Contains(columns, c => c.COLUMN_NAME == "ItemID" && c.DATA_TYPE == "int");
            // The old row reads back with the new columns defaulted: Note as empty text, NoteDate
            // as 1899-12-30.
            var rows = new Repository<StandInSchemaB.StandInItem>(Conn(db)).GetAll();
            Assert.Null(rows.Error);
            Assert.Equal("", rows.ResultList.Single().Note);
            Assert.Equal(new DateTime(1899, 12, 30), rows.ResultList.Single().NoteDate);
        }

        [Fact]
        public void Save_AnswersNewId_AndValuesReadBackTyped()
        {
            var repo = new Repository<Item>(Conn(db));
            var item = new Item { Name = "It'em", CreateDate = new DateTime(2024, 5, 6, 7, 8, 9), Active = true, Price = 1.5, Data = new byte[] { 1, 2, 3 } };
            // The fresh table's identity answers 1 and then 2; the name with a quote, the date,
            // the flag, the double and the bytes must all read back with their types.
            Assert.Equal(1, repo.Save(item, true).ResultInt);
            Assert.Equal(2, repo.Save(new Item { Name = "second" }, true).ResultInt);

            var read = repo.GetById("", "ItemID = 1").ResultT;
            Assert.Equal("It'em", read.Name);
            Assert.Equal(item.CreateDate, read.CreateDate);
            Assert.True(read.Active);
            Assert.Equal(1.5, read.Price);
            Assert.Equal(item.Data, read.Data);
            // NOLOCK is accepted, and like 'IT%' matches It'em regardless of case but not second,
            // so the count is 1.
            Assert.Equal(1, repo.GetByInt("select count(*) from STANDIN_ITEMS WITH (NOLOCK) where Name like 'IT%'").ResultInt);

            // The decimal model's save under Finnish culture takes ID 3; read through the double
            // model it must give 2.5 and the same date.
            InFinnish(() => Assert.Equal(3, new Repository<StandInPricedItem>(Conn(db)).Save(new StandInPricedItem { Name = "priced", CreateDate = item.CreateDate, Price = 2.5m }, true).ResultInt));
            var priced = repo.GetById("", "ItemID = 3").ResultT;
            Assert.Equal(2.5, priced.Price);
            Assert.Equal(item.CreateDate, priced.CreateDate);

            // A failed read answers its reason; a sum over no rows is 0.
            Assert.Contains("NO_SUCH_TABLE", repo.GetAll("select Name from NO_SUCH_TABLE").Error);
            Assert.True(new DbProvider(DbProvider.ProviderType.SqlClient, Conn("NO_SUCH_DB")).RunGetReader("select 1", true).HasError);
            // No row has ItemID 0, since identities start at 1.
            var none = repo.GetByDouble("select sum(Price) from STANDIN_ITEMS where ItemID = 0");
            Assert.Null(none.Error);
            Assert.Equal(0, none.ResultDouble);
        }

        [Fact]
        public void RowInsertedInTransaction_IsSeenByAnotherConnection_AndGoneAfterRollback()
        {
            // The provider holds the transaction while the repository uses its own connection, so
            // its NOLOCK count shows the uncommitted row as 1, then 0 after rollback.
            var provider = new DbProvider(DbProvider.ProviderType.SqlClient, Conn(db));
            var other = new Repository<Item>(Conn(db));
            const string count = "select count(*) from STANDIN_ITEMS WITH (NOLOCK) where Name = 'in tx'";
            const string insert = "insert into STANDIN_ITEMS (Name, CreateDate) values (N'in tx', '20240101 00:00:00')";

            provider.ConTranOpen();
            Assert.Equal(1, provider.RunExecuteNonQuery(insert, false).ResultInt);
            Assert.Equal(1, other.GetByInt(count).ResultInt);
            provider.ConTranRollBack();

            Assert.Equal(0, other.GetByInt(count).ResultInt);

            // A transaction that cannot begin, or a commit that fails, is reported.
            provider.ConTranOpen();
            // Opening while a transaction is already open throws InvalidOperationException.
            Assert.ThrowsAny<InvalidOperationException>(() => provider.ConTranOpen());
            provider.ConTranOpen();
            provider.RunExecuteNonQuery(insert, false);
            // A scalar run with true while this transaction holds an insert is expected to fail,
            // and the insert is then not seen by the other connection.
            Assert.True(provider.RunExecuteScalar(count, true).HasError);
            Assert.Equal(0, other.GetByInt(count).ResultInt);
            provider.ConTranOpen();
            provider.RunExecuteNonQuery(insert, false);
            provider.myConnectionState(false); // the connection is lost, and its transaction with it
            // Committing after the connection is dropped throws, and nothing is committed.
            Assert.ThrowsAny<InvalidOperationException>(() => provider.ConTranCommit());
            Assert.Equal(0, other.GetByInt(count).ResultInt);
        }

        [Fact]
        public void OneArgumentWrites_JoinTheOpenTransaction_ElseRunInTheirOwn()
        {
            var repo = new Repository<Item>(Conn(db));
            // With no open transaction, a one-argument save commits on its own and answers the new
            // ID.
            var id = repo.Save(new Item { Name = "own" }).ResultInt;
            Assert.True(id > 0);

            // Once repo.dbprovider has a transaction open, the one-argument update and SQL save
            // join it, so the rollback undoes both.
            repo.dbprovider.ConTranOpen();
            repo.Update(new Item { ItemID = id, Name = "renamed" });
            repo.Save("insert into STANDIN_ITEMS (Name) values ('joined')");
            repo.dbprovider.ConTranRollBack();
            Assert.Equal("own", repo.GetById("", "ItemID = " + id).ResultT.Name);
            Assert.Equal(0, repo.GetByInt("select count(*) from STANDIN_ITEMS where Name = 'joined'").ResultInt);

            // Delete answers 1 affected row; the table then holds no rows, read as plain strings
            // through Repository<string>.
            Assert.Equal(1, repo.Delete(new Item { ItemID = id }).ResultInt);
            Assert.Empty(new Repository<string>(Conn(db)).GetAllSimple("select Name from STANDIN_ITEMS").ResultList);
        }

        [Fact]
        public void DbProvider_BindsParameters_WithOrWithoutAt()
        {
            var repo = new Repository<Item>(Conn(db));
            // alpha takes ID 1 and beta ID 2 in the fresh table.
            repo.Save(new Item { Name = "alpha", Price = 2 }, true);
            repo.Save(new Item { Name = "beta", Price = 3 }, true);

            // The parameter key may carry the @ or, as below, leave it off; both bind to @Name.
            var byAt = repo.GetAll("", "Name = @Name", paramlist: new Dictionary<string, object> { { "@Name", "beta" } });
            Assert.Equal(3, byAt.ResultList.Single().Price);
            var provider = new DbProvider(DbProvider.ProviderType.SqlClient, Conn(db));
            var bare = provider.RunExecuteScalar("select ItemID from STANDIN_ITEMS where Name = @Name", true, true, new Dictionary<string, object> { { "Name", "alpha" } });
            Assert.Equal(1, bare.ResultInt);
            // The shared command takes a repeated parameter's new value.
            var again = provider.RunExecuteScalar("select ItemID from STANDIN_ITEMS where Name = @Name", true, true, new Dictionary<string, object> { { "Name", "beta" } });
            Assert.Equal(2, again.ResultInt);
            // @id given as the string "2" still matches ItemID 2, so exactly one row takes Price
            // 9.5.
            var updated = repo.Update("update STANDIN_ITEMS set Price = @p where ItemID = @id", true, new Dictionary<string, object> { { "@p", 9.5 }, { "@id", "2" } });
            Assert.Equal(1, updated.ResultInt);
            Assert.Equal(9.5, repo.GetByDouble("select Price from STANDIN_ITEMS where ItemID = 2").ResultDouble);
        }
    }
}
