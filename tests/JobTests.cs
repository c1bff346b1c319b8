/*
 * One test for each job of the library, through SQLExecute and SQLExecuteTrans on PostgreSQL.
 */
using Binarytree.Data.Enums;
using Binarytree.Data.Extenders;

namespace Binarytree.Data.Tests;

public class JobTests
{
	[Fact]
	public void Insert_writes_the_generated_key_and_defaults_back()
	{
		var db = Db.Fresh();
		Person ann = db.Insert(new Person { Name = "Ann", Age = 30, Born = new DateTime(1990, 4, 2) });
		List<Person> more = db.Insert(new List<Person> { new() { Name = "Bob" }, new() { Name = "Cid" } });

		// Fresh tables make Ann's key 1.
		Assert.Equal(1, ann.Id);
		// Created was never set; the table default now() is written back.
		Assert.Equal(DateTime.Today, ann.Created.Date);
		Assert.Equal(new[] { 2, 3 }, more.Select(p => p.Id));
		Assert.Equal(new[] { new DateTime(1990, 4, 2), default }, db.Query<Person>("SELECT born FROM person ORDER BY person_id").Take(2).Select(p => p.Born));
	}

	[Fact]
	public void Update_changes_the_row_of_the_key_and_writes_it_back()
	{
		var db = Db.Fresh();
		List<Person> people = Db.People(db, ("Ann", 30), ("Bob", 5));
		people[0].Age = 31;
		// Created is cleared locally, but the returned Person shows today again, so the read-only
		// column was not written and the entity was reread.
		people[0].Created = default;
		Person ann = db.Update(people[0]);
		people[1].Name = "Bo";
		List<Person> bob = db.Update(new List<Person> { people[1] });

		Assert.Equal(DateTime.Today, ann.Created.Date);
		Assert.Equal("Bo", bob[0].Name);
		// Sorting by name puts Ann before Bo.
		Assert.Equal(new[] { "Ann 31", "Bo 5" }, db.Query<Person>("SELECT name, age FROM person ORDER BY name").Select(p => $"{p.Name} {p.Age}"));
	}

	[Fact]
	public void UpSert_updates_the_row_of_the_key_else_inserts_after_auto_values()
	{
		var db = Db.Fresh();
		Person ann = Db.People(db, ("Ann", 30))[0];
		ann.Age = 31;
		// Ann has key 1 and is updated; the new Bob has key 0 and is inserted as 2.
		Person updated = db.UpSert<Person>(ann);
		List<Person> inserted = db.UpSert<Person>(new List<Person> { new() { Name = "Bob", Born = DateTime.Today } });

		Assert.Equal((1, 31, "anon"), (updated.Id, updated.Age, updated.Nickname));
		Assert.Equal((2, "anon"), (inserted[0].Id, inserted[0].Nickname));
		Assert.Equal(2, db.Select<Person>().Count);

		var plainMap = new Configuration.QueryBuilder(dbType.PostgreSQL).GetMapper<Plain>();
		// The builder is called directly with a SET list, a column list, a VALUES list and a
		// WHERE. Running its SQL through Query returns the written row (5, x).
		string sql = new Configuration.pgSQL_QueryBuilder().UpSert(new[] { "\"Label\"='x'", "\"Id\", \"Label\"", "5, 'x'" }, "Where \"Id\"=5", plainMap);
		Assert.Equal((5, "x"), db.Query<Plain>(sql).Select(p => (p.Id, p.Label)).Single());
	}

	[Fact]
	public void Delete_removes_the_row_of_the_key()
	{
		var db = Db.Fresh();
		List<Person> people = Db.People(db, ("Ann", 30), ("Bob", 5));

		Assert.True(db.Delete<Person>(people[0]));
		Assert.Equal("Bob", Assert.Single((List<Person>)db.Select<Person>()).Name);
	}

	[Fact]
	public void Select_gives_all_rows_the_first_row_or_a_page()
	{
		var db = Db.Fresh();
		Db.People(db, ("Ann", 30), ("Bob", 5));
		// Cid's nickname C excludes him from the nickname IS NULL select.
		db.Insert(new Person { Name = "Cid", Age = 40, Nickname = "C" });

		List<Person> all = db.Select<Person>();
		// Where and Sort are raw SQL. SingleRow returns one entity: of Ann (30) and Bob (5), Ann
		// is older.
		Person oldest = db.Select<Person>(new QueryExtender { Where = "nickname IS NULL", Sort = "age DESC" }, SingleRow: true);
		// Sorted by age the rows are Bob, Ann, Cid. Page 2 of size 2 holds only Cid, and 3 rows
		// make 2 pages.
		dynamic page = db.Select<Person>(new QueryExtender { Sort = "age", Paging = true, RowCount = true, pageIndex = 2, pageSize = 2 });

		Assert.Equal(3, all.Count);
		Assert.Equal("Ann", oldest.Name);
		Assert.Equal((2, 3), ((int)page.pages, (int)page.Records));
		Assert.Equal("Cid", Assert.Single(page.Data).Name);
	}

	[Fact]
	public void PagingExtender_turns_filter_quick_search_and_sort_nodes_into_a_query()
	{
		var db = Db.Fresh();
		Db.People(db, ("Ann", 30), ("Bob", 5), ("Cid", 40), ("Dee", 50));
		var paging = new PagingExtender();
		paging.filter.Add(new FilterNode("10", "Age", ">"));
		// Quick-filter nodes are alternatives. The key "name" still finds Name, and "ann" matches
		// Ann.
		paging.quickFilter.AddRange(new[] { new FilterNode("ann", "name", "="), new FilterNode("bob", "Name", "="), new FilterNode("dee", "Name", "=") });
		paging.sort.Add(new SortNode("age", dbSortDirection.DESC));

		List<Person> found = db.Select<Person>(paging.GetExtender<Person>(dbType.PostgreSQL));

		// Age > 10 drops Bob, Cid matches no quick node, and age DESC puts Dee (50) before Ann
		// (30).
		Assert.Equal(new[] { "Dee", "Ann" }, found.Select(p => p.Name));
	}

	[Fact]
	public void Query_and_NonQuery_run_raw_sql()
	{
		var db = Db.Fresh();
		Db.People(db, ("Ann", 30));
		db.NonQuery("UPDATE person SET nickname = upper(name)");

		Assert.Equal("ANN", db.Query<Person>("SELECT nickname FROM person")[0].Nickname);
	}

	[Fact]
	public void Transaction_keeps_only_what_is_committed()
	{
		var db = Db.Fresh();
		using var trans = new SQLExecuteTrans(Db.Info);
		Assert.True(trans.BeginTransaction());
		Person ann = trans.Insert(new Person { Name = "Ann", Nickname = "A" });
		trans.Insert(new List<Person> { new() { Name = "Bob" } });
		ann.Nickname = null;
		// Setting Nickname back to null lets AutoCase apply AutoValue again.
		Person updated = (Person)trans.Update<Person>(ann);
		trans.NonQuery("UPDATE person SET age = length(name)");
		// Both inserts are visible inside the transaction. count(*) is bigint, hence long.
		Assert.Equal(2L, trans.ExecuteScalar<long>("SELECT count(*) FROM person"));
		trans.Delete<Person>(updated);
		// Ann is deleted. Bob's nickname came from AutoValue, and length('Bob') is 3.
		Assert.Equal(new[] { "Bob anon 3" }, trans.Query<Person>("SELECT * FROM person").Select(p => $"{p.Name} {p.Nickname} {p.Age}"));
		Assert.True(trans.RollbackTransaction());
		// db has its own connection and sees nothing after the rollback.
		Assert.Empty(db.Select<Person>());

		trans.BeginTransaction();
		trans.Insert(new Person { Name = "Cid" });
		Assert.True(trans.CommitTransaction());
		Assert.Equal("Cid", Assert.Single((List<Person>)db.Select<Person>()).Name);
	}

	[Fact]
	public void Entity_without_a_map_class_gets_the_auto_map()
	{
		var db = Db.Fresh();
		db.Insert(new Plain { Id = 7, Label = "seven" });

		// With a null extender and SingleRow, the one row comes back as a Plain.
		Plain plain = db.Select<Plain>(null, SingleRow: true);

		Assert.Equal((7, "seven"), (plain.Id, plain.Label));
	}

	[Fact]
	public void Field_takes_the_property_name_from_the_lambda()
	{
		// The Convert boxing p.Age is looked through; the value 18 is kept as object.
		var age = (FieldExtend<Person>)Extender.Field<Person>(p => p.Age, Operator.Greater, 18);
		var name = (FieldExtend<Person>)Extender.Field<Person>(p => p.Name, Operator.Like, "A");

		Assert.Equal(("Age", Operator.Greater, (object)18), (age.PropertyName, age.Operator, age.Value));
		Assert.Equal("Name", name.PropertyName);
	}
}
