/*
 * The rules the jobs rest on: map flags, PagingExtender's nodes and filters, and the error paths.
 */
using System.Globalization;
using Binarytree.Data.Enums;
using Binarytree.Data.Extenders;
using Npgsql;

namespace Binarytree.Data.Tests;

public class MapFlagTests
{
	[Fact]
	public void Read_only_column_is_left_out_of_the_commands_its_flag_names()
	{
		var db = Db.Fresh();
		// The Created given here is ignored; the default now() supplies today.
		Person ann = db.Insert(new Person { Name = "Ann", Created = new DateTime(2000, 1, 1) });
		Note note = db.Insert(new Note { Text = "first", Rank = 1 });
		note.Text = "changed";
		// Text is read-only for updates, so the returned note still says first.
		Note updated = db.Update(note);

		Assert.Equal(DateTime.Today, ann.Created.Date);
		Assert.Equal("first", updated.Text);
	}

	[Fact]
	public void Auto_value_is_left_alone_where_its_AutoCase_says_no()
	{
		// Fresh is called only to reset the tables; the transaction uses its own connection.
		Db.Fresh();
		using var trans = new SQLExecuteTrans(Db.Info);

		// AutoCase says no for a nickname that is already set, so Z stays.
		Assert.Equal("Z", trans.Insert(new Person { Name = "Zed", Nickname = "Z" }).Nickname);
	}

	[Fact]
	public void Filter_column_must_be_null_in_every_where_and_sort_column_orders_a_select()
	{
		var db = Db.Fresh();
		List<Note> notes = db.Insert(new List<Note> { new() { Text = "a", Rank = 1 }, new() { Text = "b", Rank = 3, Removed = DateTime.Today }, new() { Text = "c", Rank = 2 } });
		db.Delete<Note>(notes[1]);

		Assert.Equal(new[] { "c", "a" }, ((List<Note>)db.Select<Note>()).Select(n => n.Text));
		// The delete matched nothing because note b has Removed set, so all 3 rows remain. Rank
		// DESC orders the select c (2) before a (1).
		Assert.Equal(3, db.Query<Note>("SELECT id FROM note").Count);
	}

	[Fact]
	public void Select_template_replaces_the_table_with_and_without_paging()
	{
		var db = Db.Fresh();
		db.Insert(new List<Person> { new() { Name = "Ann" }, new() { Name = "Bob", Nickname = "B" } });

		List<Nicknamed> all = db.Select<Nicknamed>();
		// Paging over the template counts only Bob, the one row with a nickname.
		dynamic page = db.Select<Nicknamed>(new QueryExtender { Paging = true, RowCount = true, pageIndex = 1, pageSize = 5 });

		Assert.Equal("Bob B", $"{Assert.Single(all).Name} {all[0].Nickname}");
		Assert.Equal(1, (int)page.Records);
	}
}

public class PagingExtenderTests
{
	/// <summary>
	/// One filter node plus a sort by Name, so results come back in name order.
	/// </summary>
	static IEnumerable<string> Names(SQLExecute db, string key, string mark, string value)
	{
		var paging = new PagingExtender();
		paging.filter.Add(new FilterNode(value, key, mark));
		paging.sort.Add(new SortNode("Name"));
		return ((List<Person>)db.Select<Person>(paging.GetExtender<Person>(dbType.PostgreSQL))).Select(p => p.Name);
	}

	[Fact]
	public void Key_that_is_no_property_is_used_as_a_plain_column_name_else_throws()
	{
		var db = Db.Fresh();
		Db.People(db, ("Ann", 30), ("Bob", 5));

		// person.name is no Person property, so it is used as a column, and the % wildcards come
		// from the value itself.
		Assert.Equal(new[] { "Bob" }, Names(db, "person.name", "like", "%o%"));
		// A key that is neither a property nor a plain column name is refused with
		// ArgumentException.
		Assert.Throws<ArgumentException>(() => Names(db, "name; DROP TABLE person", "=", "Ann"));
	}

	[Fact]
	public void Date_filter_gives_the_same_condition_under_any_culture()
	{
		var db = Db.Fresh();
		db.Insert(new List<Person> { new() { Name = "Bob", Born = new DateTime(2020, 3, 5) },
			new() { Name = "Cid", Born = new DateTime(2020, 12, 18) }, new() { Name = "Ann", Born = new DateTime(2020, 3, 5, 12, 30, 0) } });
		CultureInfo culture = CultureInfo.CurrentCulture;
		try
		{
			// "" is the invariant culture; en-GB reads dates day first and en-US month first. Each
			// must read 2020-03-05 as 5 March.
			foreach (string name in new[] { "", "en-GB", "en-US" })
			{
				CultureInfo.CurrentCulture = new CultureInfo(name);
				Assert.Equal(new[] { "Bob" }, Names(db, "Born", "=", "2020-03-05"));
				Assert.Equal(new[] { "Cid" }, Names(db, "Born", "=", "2020-12-18"));
				// = gives only Bob at midnight, while <= also gives Ann at 12:30 the same day.
				Assert.Equal(new[] { "Ann", "Bob" }, Names(db, "Born", "<=", "2020-03-05"));
			}
		}
		finally
		{
			// Restoring the culture in finally keeps a failed assertion from changing the culture
			// for later tests.
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void String_filter_lowers_its_value_as_it_lowers_the_column()
	{
		var db = Db.Fresh();
		Db.People(db, ("Bob", 5), ("Cid", 6), ("Ann", 7));

		Assert.Equal(new[] { "Bob" }, Names(db, "Name", "=", "Bob"));
		// The in and notin values are comma-separated lists.
		Assert.Equal(new[] { "Bob", "Cid" }, Names(db, "Name", "in", "Bob,Cid"));
		Assert.Equal(new[] { "Ann" }, Names(db, "Name", "notin", "Bob,Cid"));
	}
}

public class ErrorPathTests
{
	[Fact]
	public void Delete_without_key_value_or_filter_throws()
	{
		var db = Db.Fresh();

		// An anonymous object without Id has no key value, so Delete refuses to run.
		Assert.Equal("DOES NOT CONTAIN FILTER", Assert.Throws<Exception>(() => db.Delete<Person>(new { Name = "Ann" })).Message);
	}

	[Fact]
	public void NE_calls_keep_the_error_and_return_their_failure_value()
	{
		Db.Fresh();
		using var trans = new SQLExecuteTrans(Db.Info);

		// A Person without Name breaks the NOT NULL constraint; the call returns false and keeps
		// the PostgresException.
		Assert.False(trans.InsertNE(new Person()));
		Assert.IsType<PostgresException>(trans.last_error);
		Assert.False(trans.InsertNE(new List<Person> { new() }));
		Assert.IsType<PostgresException>(trans.last_error);
		// No row has key 9. UpdateNE returns a boxed false, hence the object comparison, and keeps
		// an ArgumentOutOfRangeException.
		Assert.Equal(false, trans.UpdateNE<Person>(new Person { Id = 9, Name = "Nobody" }));
		Assert.IsType<ArgumentOutOfRangeException>(trans.last_error);
		Assert.Null(trans.QueryNE<Person>("SELECT * FROM missing"));
		Assert.IsType<PostgresException>(trans.last_error);
		Assert.Null(trans.NonQueryNE("DELETE FROM missing"));
		Assert.IsType<PostgresException>(trans.last_error);
		// After the failures, the same object still runs a query, which returns an empty list
		// rather than null.
		Assert.Empty(trans.QueryNE<Person>("SELECT * FROM person"));
		// On failure, ExecuteScalarNE returns default(long), 0.
		Assert.Equal(0L, trans.ExecuteScalarNE<long>("SELECT count(*) FROM missing"));
		Assert.IsType<PostgresException>(trans.last_error);
	}

	[Fact]
	public void SQLExecute_without_connection_info_names_the_missing_connection()
	{
		// The parameterless constructor names the missing connection parameter.
		Assert.Equal("connection", Assert.Throws<ArgumentNullException>(() => new SQLExecute()).ParamName);
	}

	[Fact]
	public void Dispose_rolls_back_what_was_not_committed()
	{
		var db = Db.Fresh();
		using (var trans = new SQLExecuteTrans(Db.Info))
		{
			trans.BeginTransaction();
			trans.Insert(new Person { Name = "Ann" });
		}

		// Leaving the using block without a commit rolls back Ann's insert.
		Assert.Empty(db.Select<Person>());
	}
}
