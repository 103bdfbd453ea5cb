using System;
using System.Data.SQLite;
using System.IO;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;

namespace ZALRELIN.Tests
{
	public class SqliteTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own folder and
		/// database file.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "sqltest-" + Guid.NewGuid().ToString("N"));
		readonly SqliteHelper helper;

		public class Item
		{
			public int ROWID;
			public string name;
			public bool flag;
			public byte[] data;
			public DateTime stamp;
		}

		public SqliteTests()
		{
			Directory.CreateDirectory(dir);
			helper = new SqliteHelper(Path.Combine(dir, "t.db"));
			// The note column has no field on Item but has a default, so tests can check what
			// happens to columns a record cannot map.
			helper.ExecuteNonQuery("CREATE TABLE item (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, flag INTEGER, data BLOB, note TEXT DEFAULT 'kept')");
		}

		public void Dispose()
		{
			// The helper is disposed first so the database file is no longer held open when the
			// folder is removed.
			helper.Dispose();
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ExecuteDataListFillsRecordFieldsByColumnName()
		{
			// Two statements run in one call. The second row leaves flag and data NULL, and NULL
			// flag reads back as false.
			helper.ExecuteNonQuery("INSERT INTO item (name, flag, data) VALUES ('a', 1, x'0102'); INSERT INTO item (name) VALUES (NULL)");
			// note AS unused has no matching field and must be skipped. 86400 is read as seconds
			// since the Unix epoch, so one day gives 1970-01-02.
			var list = helper.ExecuteDataList<Item>("SELECT ROWID, name, flag, data, note AS unused, 86400 AS stamp FROM item ORDER BY ROWID");
			Assert.Equal(2, list.Count);
			Assert.Equal(1, list[0].ROWID);
			Assert.Equal("a", list[0].name);
			Assert.True(list[0].flag);
			Assert.Equal(new byte[] { 1, 2 }, list[0].data);
			Assert.Equal(new DateTime(1970, 1, 2), list[0].stamp);
			Assert.Null(list[1].name);
			Assert.False(list[1].flag);
		}

		[Fact]
		public void UpdateTableByDataItemInsertsUpdatesAndDeletesRows()
		{
			Assert.Equal(1, helper.UpdateTableByDataItem("item", DataItemState.Inserted, new Item { name = "a" }));
			Assert.Equal(1, helper.UpdateTableByDataItem("item", DataItemState.Inserted, new Item { name = "b" }));
			// Two inserts give ROWIDs 1 and 2, so the last insert id is 2.
			Assert.Equal(2L, helper.GetLastInsertRowId());
			// Columns the record has no field for keep their default.
			Assert.Equal("kept", helper.ExecuteStringScalar("SELECT note FROM item WHERE ROWID = 1"));

			// Modified takes the original record and then the current one; the row is found by
			// ROWID 1.
			Assert.Equal(1, helper.UpdateTableByDataItem("item", DataItemState.Modified, new Item { ROWID = 1, name = "a" }, new Item { ROWID = 1, name = "c", flag = true }));
			Assert.Equal("c", helper.ExecuteStringScalar("SELECT name FROM item WHERE ROWID = 1 AND flag = 1"));

			Assert.Equal(1, helper.UpdateTableByDataItem("item", DataItemState.Deleted, new Item { ROWID = 2, name = "b" }));
			Assert.Equal(1, helper.ExecuteIntScalar("SELECT count(*) FROM item"));
		}

		[Fact]
		public void ParametersStatementListsScalarsAndMissingTables()
		{
			var p = new SQLiteParameter("@n", "x");
			// The same parameter is bound to every statement in the list, and the returned count
			// totals both inserts, 1 + 1 = 2.
			Assert.Equal(2, helper.ExecuteNonQuery(new[] { "INSERT INTO item (name) VALUES (@n)", "INSERT INTO item (name) VALUES (@n || @n)" }, p));
			Assert.Equal(new[] { "x", "xx" }, helper.ExecuteStringList("SELECT name FROM item WHERE name LIKE @n || '%' ORDER BY ROWID", p).ToArray());
			// Every flag is NULL here, so max() yields NULL, which comes back as 0. A null
			// parameter argument is accepted.
			Assert.Equal(0, helper.ExecuteIntScalar("SELECT max(flag) FROM item", null));
			// A NULL column value comes back as null, not as a database null object.
			Assert.Null(helper.ExecuteScalar("SELECT data FROM item WHERE name = @n", p));
			Assert.True(helper.TableExists("item"));
			Assert.False(helper.TableExists("missing"));
			// A query against a missing table throws even through ExecuteNonQuery.
			Assert.Throws<SQLiteException>(() => helper.ExecuteNonQuery("SELECT * FROM missing LIMIT 1"));
		}

		[SQLiteFunction(Name = "twice_for_test", Arguments = 1, FuncType = FunctionType.Scalar)]
		public class TwiceFunction : SQLiteFunction
		{
			public override object Invoke(object[] args)
			{
				return Convert.ToInt32(args[0]) * 2;
			}
		}

		[Fact]
		public void RegisteredFunctionServesTriggersOfLaterConnections()
		{
			SQLiteFunctionHelper.SafeRegisterFunction(typeof(TwiceFunction));
			// Registering the same function type twice must not throw.
			SQLiteFunctionHelper.SafeRegisterFunction(typeof(TwiceFunction));
			// A connection opened after registration can use the function from a trigger. Row 1
			// gets flag 1 * 2 = 2.
			using (var other = new SqliteHelper(Path.Combine(dir, "t.db")))
			{
				other.ExecuteNonQuery("CREATE TRIGGER t AFTER INSERT ON item BEGIN UPDATE item SET flag = twice_for_test(NEW.ROWID) WHERE ROWID = NEW.ROWID; END");
				other.ExecuteNonQuery("INSERT INTO item (name) VALUES ('a')");
				Assert.Equal(2, other.ExecuteIntScalar("SELECT flag FROM item"));
			}
		}
	}
}
