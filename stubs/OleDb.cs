// Stand-in for System.Data.OleDb, which Mono leaves unimplemented (OLE DB is a Windows component). Like OLE DB's
// provider for ODBC drivers (MSDASQL), it drops the Provider key from the connection string and hands the rest to
// System.Data.Odbc. Only the members that Engine calls are here; compiled with src/ it wins over the framework's.
using System.Data.Common;
using System.Data.Odbc;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal OdbcConnection odbc;

		public OleDbConnection(string connectionString)
		{
			DbConnectionStringBuilder keys = new DbConnectionStringBuilder(true);
			keys.ConnectionString = connectionString;
			keys.Remove("Provider");
			odbc = new OdbcConnection(keys.ConnectionString);
		}
		public void Open(){ odbc.Open(); }
		public void Close(){ odbc.Close(); }
	}

	public class OleDbCommand
	{
		private OdbcCommand odbc;

		public OleDbCommand(string cmdText, OleDbConnection connection){ odbc = new OdbcCommand(cmdText, connection.odbc); }
		public OleDbDataReader ExecuteReader(){ return new OleDbDataReader(odbc.ExecuteReader()); }
		public void Dispose(){ odbc.Dispose(); }
	}

	public class OleDbDataReader
	{
		private OdbcDataReader odbc;

		internal OleDbDataReader(OdbcDataReader reader){ odbc = reader; }
		public int FieldCount { get { return odbc.FieldCount; } }
		public string GetName(int i){ return odbc.GetName(i); }
		public bool Read(){ return odbc.Read(); }
		public object GetValue(int i){ return odbc.GetValue(i); }
		public bool NextResult(){ return odbc.NextResult(); }
		public void Close(){ odbc.Close(); }
	}
}
