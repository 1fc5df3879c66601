// Stand-in (suite) : traduction du SQL Jet en SQL SQLite, fonctions Jet (FIRST, CLNG, CSTR, LEFT)
// et import des fichiers texte comme le pilote texte de Jet (schema.ini). Voir JetOleDb.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal static class JetSql
	{
		private const RegexOptions O = RegexOptions.IgnoreCase | RegexOptions.Singleline;
		private static bool _Enregistre;

		internal static string DataSource(string connectionString)
		{
			foreach (string s in connectionString.Split(';'))
			{
				int i = s.IndexOf('=');
				if (i > 0 && s.Substring(0, i).Trim().ToLower() == "data source")
				{
					return s.Substring(i + 1).Trim();
				}
			}
			throw new ArgumentException("Data Source absent de la chaîne de connexion");
		}

		internal static void Enregistrer()
		{
			if (!_Enregistre)
			{
				SqliteFunction.RegisterFunction(typeof(First));
				SqliteFunction.RegisterFunction(typeof(CLng));
				SqliteFunction.RegisterFunction(typeof(CStr));
				SqliteFunction.RegisterFunction(typeof(JetLeft));
				_Enregistre = true;
			}
		}

		/// <summary>SQL Jet -> SQL SQLite</summary>
		internal static string Traduire(string sql)
		{
			string s = sql.Trim().TrimEnd(';').Trim();
			s = Regex.Replace(s, @"^DELETE\s+\*\s+FROM", "DELETE FROM", O);
			s = Regex.Replace(s, @"\[(SELECT[^\]]*)\]\.", "($1)", O);
			s = Regex.Replace(s, @"\s+WITH\s+IGNORE\s+NULL\s*$", "", O);
			s = Regex.Replace(s, @"\bTRIM\$\s*\(", "TRIM(", O);
			s = Regex.Replace(s, @"\bLEFT\s*\(", "JETLEFT(", O);
			if (Regex.IsMatch(s, @"^CREATE\s+TABLE", O))
			{
				s = Regex.Replace(s, @"\bMEMO\b", "TEXT", O);
			}
			Match m = Regex.Match(s, @"^SELECT\s+(.*?)\s+INTO\s+(\w+)\s+FROM\s+(.*)$", O);
			if (m.Success)
			{
				return "CREATE TABLE " + m.Groups[2].Value + " AS SELECT " + m.Groups[1].Value + " FROM " + m.Groups[3].Value;
			}
			m = Regex.Match(s, @"^UPDATE\s+(\w+)\s+INNER\s+JOIN\s+(\w+)\s+ON\s+(.*?)\s+SET\s+(.*?)(?:\s+WHERE\s+(.*))?$", O);
			if (m.Success)
			{
				return "UPDATE " + m.Groups[1].Value + " SET " + Colonnes(m.Groups[4].Value) + " FROM " + m.Groups[2].Value
					+ " WHERE (" + m.Groups[3].Value + ")" + (m.Groups[5].Success ? " AND (" + m.Groups[5].Value + ")" : "");
			}
			m = Regex.Match(s, @"^UPDATE\s+(\w+)\s+SET\s+(.*?)((?:\s+WHERE\s+.*)?)$", O);
			if (m.Success)
			{
				return "UPDATE " + m.Groups[1].Value + " SET " + Colonnes(m.Groups[2].Value) + m.Groups[3].Value;
			}
			return s;
		}

		// SET T.x = ... -> SET x = ... (SQLite refuse la colonne qualifiée)
		private static string Colonnes(string set)
		{
			return Regex.Replace(set, @"(^|,)\s*\w+\.(\w+)\s*=", "$1 $2 =", O);
		}

		/// <summary>SELECT * INTO T FROM [Text;Database=DIR;...].[FICHIER] : import du fichier texte dans T</summary>
		internal static bool ImporterTexte(string sql, SqliteConnection cnx)
		{
			Match m = Regex.Match(sql.Trim(), @"^SELECT\s+\*\s+INTO\s+(\w+)\s+FROM\s+\[Text;Database=([^;\]]*)[^\]]*\]\.\[([^\]]+)\]$", O);
			if (!m.Success)
			{
				return false;
			}
			string sFic = Path.Combine(m.Groups[2].Value, m.Groups[3].Value).Replace('\\', '/');
			string sRep = Path.GetDirectoryName(sFic);
			string sNom = Path.GetFileName(sFic);
			char cSep = ',';
			// Without a ColNameHeader entry the first line is kept as data here, whereas Jet's
			// text driver by default reads it as column names.
			bool bEntete = false;
			List<string> noms = new List<string>();
			List<string> types = new List<string>();
			string sSchema = Path.Combine(sRep, "schema.ini");
			if (File.Exists(sSchema))
			{
				bool bSection = false;
				foreach (string l in File.ReadAllLines(sSchema, Encoding.Default))
				{
					string t = l.Trim();
					if (t.StartsWith("["))
					{
						bSection = string.Equals(t, "[" + sNom + "]", StringComparison.OrdinalIgnoreCase);
						continue;
					}
					if (!bSection || t.IndexOf('=') < 0)
					{
						continue;
					}
					// Only Format=Delimited(x), ColNameHeader and ColN keys are read; keys Jet's
					// text driver honours such as CharacterSet, and formats such as TabDelimited,
					// are ignored here, files always being read with Encoding.Default.
					string cle = t.Substring(0, t.IndexOf('=')).Trim().ToLower();
					string val = t.Substring(t.IndexOf('=') + 1).Trim();
					Match f = Regex.Match(val, @"^Delimited\((.)\)$", O);
					if (cle == "format" && f.Success)
					{
						cSep = f.Groups[1].Value[0];
					}
					else if (cle == "colnameheader")
					{
						bEntete = val.ToLower() == "true";
					}
					else if (Regex.IsMatch(cle, @"^col\d+$"))
					{
						string[] def = val.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						noms.Add(def[0]);
						string typ = def.Length > 1 ? def[1].ToLower() : "char";
						// Any ColN type other than Long or Double becomes TEXT, so Jet types such
						// as Short, Date or Currency arrive as text.
						types.Add(typ == "long" ? "INTEGER" : typ == "double" ? "REAL" : "TEXT");
					}
				}
			}
			List<string[]> lignes = new List<string[]>();
			foreach (string l in File.ReadAllLines(sFic, Encoding.Default))
			{
				if (l.Length > 0)
				{
					// Lines are split on every separator, with none of the double-quote text
					// qualifier handling Jet's text driver applies, so a quoted field holding the
					// separator is cut in two.
					lignes.Add(l.Split(cSep));
				}
			}
			if (bEntete && lignes.Count > 0)
			{
				lignes.RemoveAt(0);
			}
			if (noms.Count == 0)
			{
				int n = 1;
				foreach (string[] l in lignes)
				{
					n = Math.Max(n, l.Length);
				}
				for (int i = 1; i <= n; i++)
				{
					noms.Add("F" + i);
					types.Add("TEXT");
				}
			}
			string[] cols = new string[noms.Count];
			string[] pars = new string[noms.Count];
			for (int i = 0; i < noms.Count; i++)
			{
				cols[i] = "[" + noms[i] + "] " + types[i];
				pars[i] = "@p" + i;
			}
			using (SqliteTransaction tr = cnx.BeginTransaction())
			{
				using (SqliteCommand cmd = new SqliteCommand("CREATE TABLE " + m.Groups[1].Value + " (" + string.Join(",", cols) + ")", cnx, tr))
				{
					cmd.ExecuteNonQuery();
				}
				using (SqliteCommand cmd = new SqliteCommand("INSERT INTO " + m.Groups[1].Value + " VALUES (" + string.Join(",", pars) + ")", cnx, tr))
				{
					foreach (string[] l in lignes)
					{
						cmd.Parameters.Clear();
						for (int i = 0; i < noms.Count; i++)
						{
							string v = i < l.Length ? l[i].Trim() : "";
							object o = DBNull.Value;
							long lv;
							double dv;
							if (v == "")
							{
							}
							else if (types[i] == "INTEGER" && long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out lv))
							{
								o = lv;
							}
							else if (types[i] == "REAL" && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out dv))
							{
								o = dv;
							}
							else if (types[i] == "TEXT")
							{
								o = v;
							}
							cmd.Parameters.Add(new SqliteParameter("@p" + i, o));
						}
						cmd.ExecuteNonQuery();
					}
				}
				tr.Commit();
			}
			return true;
		}

		/// <summary>Type .NET d'une colonne d'après son type déclaré, sinon d'après ses valeurs</summary>
		internal static Type TypeColonne(string sDecl, List<object[]> lignes, int i)
		{
			string d = (sDecl ?? "").ToUpper();
			if (d.Contains("CHAR") || d.Contains("TEXT") || d.Contains("MEMO"))
				return typeof(string);
			if (d.Contains("SMALLINT") || d.Contains("SHORT"))
				return typeof(short);
			if (d.Contains("INT") || d.Contains("LONG"))
				return typeof(int);
			if (d.Contains("DOUB") || d.Contains("REAL") || d.Contains("FLOA") || d.Contains("NUM"))
				return typeof(double);
			Type t = null;
			foreach (object[] v in lignes)
			{
				if (v[i] != null && !(v[i] is DBNull))
				{
					Type tv = v[i] is string ? typeof(string) : v[i] is double ? typeof(double) : typeof(long);
					t = t == null || t == tv ? tv : typeof(string);
				}
			}
			return t ?? typeof(string);
		}

		[SqliteFunction(Name = "FIRST", Arguments = 1, FuncType = FunctionType.Aggregate)]
		private class First : SqliteFunction
		{
			public override void Step(object[] args, int stepNumber, ref object contextData)
			{
				if (stepNumber == 1)
				{
					contextData = args[0];
				}
			}

			public override object Final(object contextData)
			{
				return contextData;
			}
		}

		[SqliteFunction(Name = "CLNG", Arguments = 1, FuncType = FunctionType.Scalar)]
		private class CLng : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				if (args[0] == null || args[0] is DBNull)
					return DBNull.Value;
				// Results are 64-bit and out-of-range values raise no error, unlike Jet's CLng,
				// which returns a 32-bit Long and fails on overflow.
				return (long)Math.Round(Convert.ToDouble(args[0], CultureInfo.InvariantCulture));
			}
		}

		[SqliteFunction(Name = "CSTR", Arguments = 1, FuncType = FunctionType.Scalar)]
		private class CStr : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				if (args[0] == null || args[0] is DBNull)
					return DBNull.Value;
				return Convert.ToString(args[0], CultureInfo.InvariantCulture);
			}
		}

		[SqliteFunction(Name = "JETLEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
		private class JetLeft : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				if (args[0] == null || args[0] is DBNull)
					return DBNull.Value;
				string s = Convert.ToString(args[0], CultureInfo.InvariantCulture);
				return s.Substring(0, Math.Min(s.Length, Convert.ToInt32(args[1])));
			}
		}
	}
}
