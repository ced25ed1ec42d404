// Part of the Jet OLE DB stand-in: reads the Jet connection string and rewrites the code's
// Jet SQL for SQLite, leaving quoted values untouched.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	internal static class JetSql
	{
		private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
		private static readonly Regex AlterAdd = new Regex(@"^\s*ALTER\s+TABLE\s+(\S+)\s+ADD\s+COLUMN\s+(.*?)[\s;]*$", Options | RegexOptions.Singleline);
		private static readonly Regex NotNull = new Regex(@"\bNOT\s+NULL\b", Options);
		private static readonly string[,] Rules =
		{
			{ @"\bDELETE\s+\*\s+FROM\b", "DELETE FROM" },
			// A Jet Yes/No field holds No when no value is given, in new rows as in added columns.
			{ @"\bYESNO\b", "BOOLEAN DEFAULT 0" },
			// Jet compares text without regard to case.
			{ @"\bMEMO\b", "TEXT COLLATE NOCASE" },
			{ @"\b(VARCHAR\s*\(\s*\d+\s*\))", "$1 COLLATE NOCASE" },
			{ @"\bTrue\b", "1" },
			{ @"\bFalse\b", "0" },
		};

		/// <summary>The file named by "Data Source=" in a Jet connection string, as a path of this system.</summary>
		public static string DataSource(string connectionString)
		{
			foreach (string part in (connectionString ?? "").Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
				{
					string path = part.Substring(eq + 1).Trim();
					// SQLite opens the file natively, where MONO_IOMAP does not map backslashes.
					return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
				}
			}
			throw new OleDbException("No Data Source in the connection string.", null);
		}

		/// <summary>The SQLite statements that do what the Jet statement does.</summary>
		public static string[] Translate(string sql)
		{
			StringBuilder sb = new StringBuilder();
			string[] parts = (sql ?? "").Split('\'');
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				// Even parts lie outside quotes; a doubled quote gives an empty odd part.
				if (i % 2 == 0)
					for (int r = 0; r < Rules.GetLength(0); r++) part = Regex.Replace(part, Rules[r, 0], Rules[r, 1], Options);
				if (i > 0) sb.Append('\'');
				sb.Append(part);
			}
			sql = sb.ToString();

			// Jet adds several columns in one ALTER TABLE; SQLite one a statement. SQLite also
			// refuses a NOT NULL column without a default, where Jet leaves the existing rows null.
			Match m = AlterAdd.Match(sql);
			if (!m.Success) return new string[] { sql };
			List<string> statements = new List<string>();
			int depth = 0, start = 0;
			string columns = m.Groups[2].Value + ",";
			for (int i = 0; i < columns.Length; i++)
			{
				char c = columns[i];
				if (c == '(') depth++;
				else if (c == ')') depth--;
				else if (c == ',' && depth == 0)
				{
					string column = NotNull.Replace(columns.Substring(start, i - start), "").Trim();
					if (column.Length > 0) statements.Add("ALTER TABLE " + m.Groups[1].Value + " ADD COLUMN " + column);
					start = i + 1;
				}
			}
			return statements.ToArray();
		}
	}
}
