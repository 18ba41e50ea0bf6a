// The catalogue step of the build: turns the SQL text shipped beside the host (app.sql) into the
// app's read-only catalogue database (app.db) in its streaming assets, as the app package holds it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class Catalogue
{
	public const string SqlFileName = "app.sql";
	public const string DbFileName = "app.db";

	/// <summary>Writes app.db into the streaming assets from app.sql, replacing an older one.</summary>
	public static void Install()
	{
		string dbPath = Path.Combine(Application.streamingAssetsPath, DbFileName);
		if (File.Exists(dbPath))
			File.Delete(dbPath);
		string sql = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, SqlFileName));
		using (var db = new SQLite.SQLiteConnection(dbPath))
		{
			db.RunInTransaction(() =>
			{
				foreach (string statement in Statements(sql))
					db.Execute(statement);
			});
		}
	}

	/// <summary>The script's statements; each ends with a line that ends in ';'.</summary>
	static IEnumerable<string> Statements(string sql)
	{
		var statement = new StringBuilder();
		foreach (string line in sql.Split('\n'))
		{
			if (line.TrimStart().StartsWith("--"))
				continue;
			statement.AppendLine(line);
			if (line.TrimEnd().EndsWith(";"))
			{
				yield return statement.ToString();
				statement.Clear();
			}
		}
	}
}
