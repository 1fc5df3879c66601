// Stand-in : remplace System.Data.OleDb (fournisseur Microsoft.Jet.OLEDB.4.0) sous Mono, où OleDb
// n'est pas implémenté et Jet introuvable. Le fichier « Data Source » est une base SQLite
// (Mono.Data.Sqlite) ; le SQL Jet envoyé par LEDDA est traduit en SQL SQLite (JetSql) et
// l'import de fichiers texte ([Text;Database=...].[FICHIER] + schema.ini) est refait ici.
// Seuls les membres appelés par LEDDA sont présents.
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType { VarChar, SmallInt, Double, LongVarChar }

	public class OleDbConnection : IDisposable
	{
		internal SqliteConnection Sqlite;
		private readonly string _Fichier;

		public OleDbConnection(string connectionString)
		{
			_Fichier = JetSql.DataSource(connectionString);
		}

		public void Open()
		{
			JetSql.Enregistrer();
			// journal WAL : une connexion peut lire pendant qu'une autre écrit, comme sous Jet
			Sqlite = new SqliteConnection("Data Source=" + _Fichier + ";Version=3;FailIfMissing=True;Journal Mode=WAL;Default Timeout=30");
			Sqlite.Open();
		}

		internal bool Ouverte
		{
			get { return Sqlite != null; }
		}

		public void Close()
		{
			if (Sqlite != null)
			{
				Sqlite.Close();
				Sqlite.Dispose();
				Sqlite = null;
			}
		}

		public void Dispose()
		{
			Close();
		}
	}

	public class OleDbParameter
	{
		public string ParameterName;
		public OleDbType OleDbType;
		public int Size;
		public string SourceColumn;
		public object Value;
	}

	public class OleDbParameterCollection : List<OleDbParameter>
	{
		public OleDbParameter Add(string name, OleDbType type, int size, string sourceColumn)
		{
			OleDbParameter p = new OleDbParameter { ParameterName = name, OleDbType = type, Size = size, SourceColumn = sourceColumn };
			Add(p);
			return p;
		}
	}

	public class OleDbCommand : IDisposable
	{
		public OleDbConnection Connection;
		public string CommandText;
		/// <summary>
		/// CommandTimeout is ignored here, unlike OleDb, where it bounds how long a command may
		/// run.
		/// </summary>
		public int CommandTimeout;
		public readonly OleDbParameterCollection Parameters = new OleDbParameterCollection();

		public OleDbCommand()
		{
		}

		public OleDbCommand(string commandText, OleDbConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		private SqliteCommand Preparer(string sql)
		{
			if (Connection == null || !Connection.Ouverte)
			{
				throw new InvalidOperationException("La connexion n'est pas ouverte");
			}
			SqliteCommand cmd = new SqliteCommand(sql, Connection.Sqlite);
			foreach (OleDbParameter p in Parameters)
			{
				// Parameters are bound by name here, whereas the OleDb provider binds them by
				// position in the order they were added.
				cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value ?? DBNull.Value));
			}
			return cmd;
		}

		public int ExecuteNonQuery()
		{
			if (JetSql.ImporterTexte(CommandText, Connection == null ? null : Connection.Sqlite))
			{
				return 0;
			}
			using (SqliteCommand cmd = Preparer(JetSql.Traduire(CommandText)))
			{
				return cmd.ExecuteNonQuery();
			}
		}

		public object ExecuteScalar()
		{
			using (SqliteCommand cmd = Preparer(JetSql.Traduire(CommandText)))
			{
				return cmd.ExecuteScalar();
			}
		}

		public OleDbDataReader ExecuteReader()
		{
			SqliteCommand cmd = Preparer(JetSql.Traduire(CommandText));
			return new OleDbDataReader(cmd, cmd.ExecuteReader());
		}

		/// <summary>
		/// Dispose does nothing here, unlike OleDbCommand, which releases its resources.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class OleDbDataReader : IDisposable
	{
		private readonly SqliteCommand _Cmd;
		internal readonly SqliteDataReader Lecteur;

		internal OleDbDataReader(SqliteCommand cmd, SqliteDataReader lecteur)
		{
			_Cmd = cmd;
			Lecteur = lecteur;
		}

		public bool Read()
		{
			return Lecteur.Read();
		}

		public object this[string name]
		{
			get { return Lecteur[name]; }
		}

		public void Close()
		{
			if (!Lecteur.IsClosed)
			{
				Lecteur.Close();
				// Closing the reader also disposes its command here, which the real
				// OleDbDataReader.Close leaves alone.
				_Cmd.Dispose();
			}
		}

		public void Dispose()
		{
			Close();
		}
	}

	public class OleDbDataAdapter : IDisposable
	{
		private readonly string _Select;
		private readonly string _Cnx;
		public OleDbCommand InsertCommand;

		public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
		{
			_Select = selectCommandText;
			_Cnx = selectConnectionString;
		}

		/// <summary>Charge le résultat de la requête dans la table nommée du DataSet</summary>
		public int Fill(DataSet dataSet, string srcTable)
		{
			using (OleDbConnection cnx = new OleDbConnection(_Cnx))
			{
				cnx.Open();
				OleDbCommand cmd = new OleDbCommand(_Select, cnx);
				using (OleDbDataReader dr = cmd.ExecuteReader())
				{
					DataTable dt = dataSet.Tables[srcTable] ?? dataSet.Tables.Add(srcTable);
					List<object[]> lignes = new List<object[]>();
					while (dr.Read())
					{
						object[] v = new object[dr.Lecteur.FieldCount];
						dr.Lecteur.GetValues(v);
						lignes.Add(v);
					}
					if (dt.Columns.Count == 0)
					{
						for (int i = 0; i < dr.Lecteur.FieldCount; i++)
						{
							string nom = dr.Lecteur.GetName(i);
							dt.Columns.Add(dt.Columns.Contains(nom) ? nom + i : nom, JetSql.TypeColonne(dr.Lecteur.GetDataTypeName(i), lignes, i));
						}
					}
					foreach (object[] v in lignes)
					{
						DataRow r = dt.NewRow();
						// Values are matched to columns by position here, while DataAdapter.Fill
						// maps existing columns by name.
						for (int i = 0; i < v.Length && i < dt.Columns.Count; i++)
						{
							r[i] = v[i] == null || v[i] is DBNull ? DBNull.Value : Convert.ChangeType(v[i], dt.Columns[i].DataType, Globalization.CultureInfo.InvariantCulture);
						}
						dt.Rows.Add(r);
					}
					dt.AcceptChanges();
					return lignes.Count;
				}
			}
		}

		/// <summary>Insère les lignes ajoutées de la table par InsertCommand (valeurs prises dans les colonnes sources)</summary>
		public int Update(DataSet dataSet, string srcTable)
		{
			int n = 0;
			OleDbConnection cnx = InsertCommand.Connection;
			bool bOuvrir = !cnx.Ouverte;
			if (bOuvrir)
			{
				cnx.Open();
			}
			try
			{
				foreach (DataRow r in dataSet.Tables[srcTable].Rows)
				{
					// Only added rows are sent and none are accepted afterwards, unlike
					// DbDataAdapter.Update, which also runs update and delete commands and by
					// default accepts each updated row.
					if (r.RowState != DataRowState.Added)
					{
						continue;
					}
					foreach (OleDbParameter p in InsertCommand.Parameters)
					{
						p.Value = r.Table.Columns.Contains(p.SourceColumn) ? r[p.SourceColumn] : DBNull.Value;
					}
					n += InsertCommand.ExecuteNonQuery();
				}
			}
			finally
			{
				if (bOuvrir)
				{
					cnx.Close();
				}
			}
			return n;
		}

		public void Dispose()
		{
		}
	}
}
