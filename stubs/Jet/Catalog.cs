// Stand-in for the COM class ADOX.Catalog (ADO Extensions), which OleDbMgr.OleDBMgr uses to
// create an empty Jet database file: here an empty SQLite database for the Jet stand-in.
using System.Data.OleDb;
using System.IO;
using Mono.Data.Sqlite;

namespace ADOX
{
	public class Catalog
	{
		public object Create(string connectString)
		{
			string path = JetSql.DataSource(connectString);
			if (File.Exists(path)) throw new OleDbException("Database already exists.", null);
			SqliteConnection.CreateFile(path);
			return null;
		}
	}
}
