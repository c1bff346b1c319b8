/*
 * The tests' database, entities and maps. BINARYTREE_DATA_DB holds the connection string; by
 * default it is the local server that scripts/postgres.sh readies. Each test starts on new tables.
 */
using Binarytree.Data;
using Binarytree.Data.Configuration;
using Binarytree.Data.Enums;
using Binarytree.Data.Extenders;
using Binarytree.Data.Mapping;
using Npgsql;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Binarytree.Data.Tests;

public static class Db
{
	/// <summary>
	/// An empty BINARYTREE_DATA_DB is kept as it is; only an unset one falls back.
	/// </summary>
	public static readonly string ConnectionString = Environment.GetEnvironmentVariable("BINARYTREE_DATA_DB")
		?? "Host=localhost;Username=postgres;Password=postgres;Database=postgres";

	/// <summary>
	/// Each read builds a new ConnectionInfo and NpgsqlConnection, so every SQLExecute and
	/// SQLExecuteTrans made from it has its own connection.
	/// </summary>
	public static ConnectionInfo Info => new(new NpgsqlConnection(ConnectionString), ConnectionString, dbType.PostgreSQL);

	public static SQLExecute Fresh()
	{
		var db = new SQLExecute(Info);
		// Recreating all three tables restarts the serial keys at 1, which the key assertions rely
		// on. "Plain" and its columns are quoted because PostgreSQL lowercases unquoted names,
		// while the auto map keeps the class and property names as they are.
		db.NonQuery(@"DROP TABLE IF EXISTS person, note, ""Plain"";
			CREATE TABLE person (person_id serial PRIMARY KEY, name text NOT NULL, born timestamp, age int NOT NULL,
				created timestamp NOT NULL DEFAULT now(), nickname text);
			CREATE TABLE note (id serial PRIMARY KEY, text text, rank int NOT NULL, removed timestamp);
			CREATE TABLE ""Plain"" (""Id"" int PRIMARY KEY, ""Label"" text);");
		return db;
	}

	public static List<Person> People(SQLExecute db, params (string Name, int Age)[] people) =>
		db.Insert(people.Select(p => new Person { Name = p.Name, Age = p.Age, Born = new DateTime(2000, 1, 1) }).ToList());
}

public class Person
{
	public int Id { get; set; }
	public string Name { get; set; }
	public DateTime Born { get; set; }
	public int Age { get; set; }
	public DateTime Created { get; set; }
	public string Nickname { get; set; }
}

public class Note
{
	public int Id { get; set; }
	public string Text { get; set; }
	public int Rank { get; set; }
	public DateTime? Removed { get; set; }
}

/// <summary>
/// Plain has no map class, so GetMapper falls back to EntityAutoMap.
/// </summary>
public class Plain
{
	public int Id { get; set; }
	public string Label { get; set; }
}

/// <summary>
/// Nicknamed has no table of its own; NicknamedMap's Select template supplies its rows.
/// </summary>
public class Nicknamed
{
	public string Name { get; set; }
	public string Nickname { get; set; }
}

public class Fn(Func<object, object> f) : IValueExtender
{
	/// <summary>
	/// The column value is passed to the wrapped lambda, and its result is what the mapping uses.
	/// </summary>
	public object ReturnValue(object ColumnValue) => f(ColumnValue);
}

public class PersonMap : EntityAutoMap<Person>
{
	public PersonMap()
	{
		EntityName = "person";
		// Every column is lowercased first, and only Id is then renamed to person_id.
		foreach (DataProperty p in Properties)
			p.ColumnName = p.Name.ToLower();
		Map(p => p.Id).ColumnName = "person_id";
		Map(p => p.Id).Flags[PropertyFlags.isKey] = true;
		Map(p => p.Id).Flags[PropertyFlags.isReadOnly] = true;
		// created is never written, so its default now() applies even when Created is set.
		Map(p => p.Created).Flags[PropertyFlags.isReadOnly] = true;
		Map(p => p.Nickname).Flags[PropertyFlags.isAuto] = true;
		Map(p => p.Nickname).CommandFlags["AutoValue"] = new Fn(v => "anon");
		// AutoCase receives the column value: a null nickname becomes anon, and a nickname that is
		// already set is kept.
		Map(p => p.Nickname).CommandFlags["AutoCase"] = new Fn(v => v == null);
	}
}

public class NoteMap : EntityAutoMap<Note>
{
	public NoteMap()
	{
		EntityName = "note";
		foreach (DataProperty p in Properties)
			p.ColumnName = p.Name.ToLower();
		Map(n => n.Id).Flags[PropertyFlags.isKey] = true;
		Map(n => n.Id).Flags[PropertyFlags.isReadOnly] = true;
		Map(n => n.Text).Flags[PropertyFlags.isReadOnly] = true;
		// Text is kept out of updates only, so an insert writes it but an update leaves the stored
		// value.
		Map(n => n.Text).CommandFlags["ReadOnly"] = dbCommandType.Update;
		Map(n => n.Rank).Flags[PropertyFlags.isSort] = true;
		Map(n => n.Rank).CommandFlags["Sort"] = dbSortDirection.DESC;
		// The generated WHERE of each command also requires removed to be NULL, so a removed note
		// is neither selected nor deleted.
		Map(n => n.Removed).Flags[PropertyFlags.isFilter] = true;
	}
}

public class NicknamedMap : EntityAutoMap<Nicknamed>
{
	public NicknamedMap()
	{
		// The template replaces the table in the select, so only people with a nickname are
		// returned.
		QueryTemplates["Select"] = "(SELECT name, nickname FROM person WHERE nickname IS NOT NULL) nicknamed";
		foreach (DataProperty p in Properties)
			p.ColumnName = p.Name.ToLower();
	}
}
