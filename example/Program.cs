/*
 * Runs each job of Binarytree.Data once against PostgreSQL and prints what it returned:
 * dotnet run --project example -- "<connection string>"
 * Without an argument it reads BINARYTREE_DATA_DB, as the tests do, else the local server.
 */
using Binarytree.Data;
using Binarytree.Data.Configuration;
using Binarytree.Data.Enums;
using Binarytree.Data.Extenders;
using Binarytree.Data.Mapping;
using Npgsql;

// The ?? only replaces a null, so a BINARYTREE_DATA_DB that is set but empty is passed on as the
// connection string.
string connectionString = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BINARYTREE_DATA_DB")
	?? "Host=localhost;Username=postgres;Password=postgres;Database=postgres";
// The same string goes both into the NpgsqlConnection and alongside it, and dbType.PostgreSQL is
// the value later handed to GetExtender.
var info = new ConnectionInfo(new NpgsqlConnection(connectionString), connectionString, dbType.PostgreSQL);
var db = new SQLExecute(info);

// Recreating the table restarts the serial book_id at 1. Its columns match BookMap's names, and
// added's default supplies Added, which the map keeps out of writes.
db.NonQuery("DROP TABLE IF EXISTS example_book; CREATE TABLE example_book (book_id serial PRIMARY KEY, "
	+ "title text NOT NULL, pages int NOT NULL, added timestamp NOT NULL DEFAULT now())");

// The returned Book carries the generated key and the added default, as the tests check, so on a
// fresh table Dune prints as #1.
Book dune = db.Insert(new Book { Title = "Dune", Pages = 412 });
Console.WriteLine($"insert: {dune}");
// Emma and Ulysses come back in list order with keys 2 and 3.
List<Book> more = db.Insert(new List<Book> { new() { Title = "Emma", Pages = 474 }, new() { Title = "Ulysses", Pages = 730 } });
Console.WriteLine($"insert list: {string.Join(", ", more)}");

dune.Pages = 896;
// Id is BookMap's key, so the row with book_id 1 gets 896 pages, while added stays as the database
// set it.
Book updated = db.Update(dune);
Console.WriteLine($"update: {updated}");

// Beloved has no key yet and is inserted as #4. Emma already has key 2, so the next UpSert updates
// that row instead.
Book upserted = db.UpSert<Book>(new Book { Title = "Beloved", Pages = 324 });
Console.WriteLine($"upsert new: {upserted}");
more[0].Title = "Emma (revised)";
upserted = db.UpSert<Book>(more[0]);
Console.WriteLine($"upsert existing: {upserted}");

List<Book> all = db.Select<Book>();
Console.WriteLine($"select all: {all.Count} rows, {string.Join(", ", all)}");

var paging = new PagingExtender { pageIndex = 1, pageSize = 1 };
paging.filter.Add(new FilterNode("400", "Pages", ">"));
paging.quickFilter.Add(new FilterNode("ss", "Title", "like"));
paging.quickFilter.Add(new FilterNode("Dune", "Title", "="));
paging.sort.Add(new SortNode("Pages", dbSortDirection.DESC));
// The page object has Records (matching rows), pages and Data. With pageSize 1, pages equals
// Records.
dynamic page = db.Select<Book>(paging.GetExtender<Book>(dbType.PostgreSQL));
Console.WriteLine($"select page 1: {page.Records} rows in {page.pages} pages, this page: "
	+ string.Join(", ", ((IEnumerable<dynamic>)page.Data).Select(row => $"{row.Title} ({row.Pages} pages)")));

db.Delete<Book>(more[1]);
// Four books minus Ulysses leaves 3 rows.
Console.WriteLine($"delete {more[1].Title}: {db.Select<Book>().Count} rows left");

using (var trans = new SQLExecuteTrans(info))
{
	trans.BeginTransaction();
	// PostgreSQL does not return sequence values on rollback, so the lost book keeps #5 and the
	// kept one gets #6.
	Book lost = trans.Insert(new Book { Title = "Rolled back", Pages = 1 });
	trans.RollbackTransaction();
	// The same SQLExecuteTrans opens a second transaction after the first was rolled back.
	trans.BeginTransaction();
	Book kept = trans.Insert(new Book { Title = "Committed", Pages = 2 });
	trans.CommitTransaction();
	Console.WriteLine($"transaction: inserted {lost.Id} and {kept.Id}, table holds "
		+ string.Join(", ", trans.Query<Book>("SELECT title FROM example_book ORDER BY book_id").Select(b => b.Title)));
}

public class Book
{
	public int Id { get; set; }
	public string Title { get; set; }
	public int Pages { get; set; }
	public DateTime Added { get; set; }

	/// <summary>
	/// Added is printed by date only.
	/// </summary>
	public override string ToString() => $"#{Id} {Title} ({Pages} pages, added {Added:yyyy-MM-dd})";
}

/// <summary>
/// Found by QueryBuilder.GetMapper: table example_book, its generated key and default left out of insert and update.
/// </summary>
public class BookMap : EntityAutoMap<Book>
{
	public BookMap()
	{
		// Without this, the auto map would name the table Book.
		EntityName = "example_book";
		// The lambda boxes the int Id in a Convert, which MappingHelper.GetProperty looks through
		// to find the property.
		Map(b => b.Id).ColumnName = "book_id";
		Map(b => b.Id).Flags[PropertyFlags.isKey] = true;
		Map(b => b.Id).Flags[PropertyFlags.isReadOnly] = true;
		Map(b => b.Title).ColumnName = "title";
		Map(b => b.Pages).ColumnName = "pages";
		Map(b => b.Added).ColumnName = "added";
		Map(b => b.Added).Flags[PropertyFlags.isReadOnly] = true;
	}
}
