using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Collections;
using System.Configuration;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using QUATEVIA.API.PP.DATIM.EXTRACT;
using QUATEVIA.API.PP.UTILS;
using QUATEVIA.API.PP.UTILS.BD;

using any2csv;

using LEDDA2.Fichiers;
using LEDDA2.Signature;

namespace LEDDA2.Metier
{
	/// <summary>
	/// Traitements métier de l'application.
	/// </summary>
	public class CTraitements
	{
		private string PathApplication;
		private CsignatureCalculee oSignCalc;

		private string _WksDir;
		private string[,] _ArrayParam;

		#region Propriétés
		public string WksDir
		{
			get
			{
				return this._WksDir;
			}
		}

		public string[,] ArrayParam
		{
			get
			{
				// Empty until ImportFe, RecupParamRssDef or RechFicCfg has filled it.
				if (this._ArrayParam != null)
				{
					return this._ArrayParam;
				}
				else
				{
					throw new NullReferenceException("Aucun paramètre de configuration valide n'a pu être récupéré.");
				}
			}
		}
		#endregion
		
		#region Constructor

		public CTraitements(string sPath)
		{
			this.oSignCalc = new CsignatureCalculee();
			PathApplication=sPath;
			// Configuration paths are appended without a separator, so the settings must carry
			// their own separators. Later code appends file names such as "rss_def.txt" directly.
			this._WksDir=PathApplication+ConfigurationSettings.AppSettings["WksDir"];
		}

		#endregion

		#region Méthodes

		/// <summary>
		/// vérifie si la valeur passée en paramètre est un entier
		/// </summary>
		/// <param name="Valeur">valeur à tester</param>
		/// <returns>vrai si la valeur est un entier</returns>
		public bool IsInteger(string Valeur)
		{
			try
			{
				// Convert.ToInt64 returns 0 for null, so null counts as an integer. The value must
				// fit in a long.
				System.Convert.ToInt64(Valeur);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// double les apostrophes d'une valeur insérée dans une requête SQL
		/// </summary>
		/// <param name="sValeur">valeur à protéger</param>
		/// <returns>valeur protégée</returns>
		private string EchapperValeurSql(string sValeur)
		{
			// A null value stays null. Concatenated into a query, it becomes empty text between
			// the quotes.
			if (sValeur == null)
			{
				return null;
			}
			// For example, "l'an" becomes "l''an".
			return sValeur.Replace("'", "''");
		}

		/// <summary>
		/// Copier les paramètres dans la base de données de configuration
		/// </summary>
		/// <param name="sPathApp">répertoire de l'application</param>
		/// <param name="sVar">variable mise à jour</param>
		/// <param name="sData">donnée à utiliser</param>
		public void CopieDataToBDD(string sPathApp, string sVar, string sData)
		{
			string sBDD = sPathApp + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;
			AccesBD oBDD = new AccesBD(connectString);

			// There is no WHERE clause, so every Config row is updated. sVar is a column name
			// inserted as is. Only the value is escaped.
			if(!oBDD.doREQ_ACT("UPDATE Config SET " + sVar + " = '" + this.EchapperValeurSql(sData) + "'"))
			{
				throw new Exception("La copie des paramètres dans la base de données a échoué.");
			}
		}

		/// <summary>
		/// Fonction qui supprime un répertoire complet
		/// </summary>
		/// <param name="sFolderPath">Chemin du repertoire</param>
		/// <returns>
		/// Retourne vrai si la suppression s'est bien déroulée
		/// Retourne faux si l'utilisateur n'avait pas les permissions suffisantes.
		/// Retourne true si le dossier n'existe pas
		///</returns>
		public bool DeleteFolder(string sFolderPath)
		{
			try
			{
				// The deletion is recursive and removes all content.
				Directory.Delete(sFolderPath, true);
			}
			catch(DirectoryNotFoundException)
			{
			}
			catch(System.Security.SecurityException)
			{
				return false;
			}
			catch(UnauthorizedAccessException)
			{
				return false;
			}
			catch(IOException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Fonction qui crée un répertoire
		/// </summary>
		/// <param name="sFolderPath">Chemin du repertoire</param>
		/// <returns>Retourne vrai si la création s'est bien déroulée
		/// Retourne faux si l'utilisateur n'avait pas les permissions suffisantes.
		/// </returns>
		public bool CreateFolder(string sFolderPath)
		{
			try
			{
				// CreateDirectory does nothing when the folder exists. Other exceptions than the
				// two caught here propagate.
				Directory.CreateDirectory(@sFolderPath);
			}
			catch(DirectoryNotFoundException)
			{
			}
			catch(System.Security.SecurityException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Fonction qui nettoie un répertoire
		/// </summary>
		/// <param name="sDir">répertoire à nettoyer</param>
		public void ReinitDir(string sDir)
		{
			string sFolderPath=sDir;
			if (Directory.Exists(sFolderPath))
			{
				// The result is ignored. If the deletion fails, the folder keeps its old content
				// because creating an existing folder does nothing.
				this.DeleteFolder(sFolderPath);
			}

			this.CreateFolder(sFolderPath);
		}

		/// <summary>
		/// ne permet pas de sélectionner un fichier dans un répertoire compris dans le répertoire de l'application.
		/// </summary>
		/// <param name="sFilePath">chemin du fichier sélectionné</param>
		/// <param name="sPathApplication">répertoire de l'application</param>
		/// <returns>faux si le fichier se trouve dans le répertoire de l'application</returns>
		public bool isThePathCorrect(string sFilePath, string sPathApplication)
		{
			// A plain prefix test on the two strings.
			if (sFilePath.StartsWith(sPathApplication))
			{
				return false;
			}
			else
			{
				return true;
			}
		}


		// fonction qui reprend les fonctions existantes au niveau de DATIM pour
		// créer des tables dans la base de données à partir de fichiers textes
		public void ImportFicBDD(string sPathApplication, string[] tChamps, string[] tFic, string sep)
		{
			string sBDD = sPathApplication + ConfigurationSettings.AppSettings["bd"];	
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;

			string sRepWk = sPathApplication + ConfigurationSettings.AppSettings["bdwks"];
			string sRepFmt = sPathApplication + ConfigurationSettings.AppSettings["bdfmt"];

			foreach(string s in tFic)
			{
				if (!File.Exists(s)) throw new ArgumentException("Fichier introuvable", s);
			}

			// The work folder is emptied before the import so no copy from an earlier run is
			// reused.
			this.ReinitDir(sRepWk);

			this.ImportFileToBase(sPathApplication, sBDD, connectString, tChamps, tFic, sRepWk, sRepFmt, sep);

			// This still throws when the import itself succeeded but the work folder could not be
			// removed.
			if (!this.DeleteFolder(sRepWk))
			{
				throw new Exception("Impossible de supprimer le dossier");
			}
		}

		public void Renommer(string sOldName, string sNewName)
		{
			try
			{
				Directory.Move(sOldName, sNewName);
			}
			catch
			{
				throw new Exception("Impossible de renommer le nom de fichier " + sOldName);
			}
		}
		
		/// <summary>
		/// sListTables and sListFic are paired by index: table i is loaded from file i, using the
		/// format file &lt;table&gt;.fmt.
		/// </summary>
		public void ImportFileToBase(string sPathApplication, string sNomBD, string connectString, string[] sListTables, string[] sListFic, string sRepWks, string sRepFmt, string sep)
		{
			AccesBD oBDD = new AccesBD(connectString);
			any2csv.AnyToCsv to2csv = new any2csv.AnyToCsv();
			
			if (sRepWks == "" || sRepWks == null)
			{
				throw new ArgumentException("Répertoire inexistant ou invalide", sRepWks);
			}
			if (!Directory.Exists(sRepWks))
			{
				throw new ArgumentException("Répertoire introuvable", sRepWks);
			}
			
			if (sRepFmt == "" || sRepFmt == null)
			{
				throw new ArgumentException("Répertoire inexistant ou invalide", sRepFmt);
			}
			if (!Directory.Exists(sRepFmt))
			{
				throw new ArgumentException("Répertoire introuvable", sRepFmt);
			}

			if (sListTables == null)
			{
				throw new NullReferenceException("Création de tables impossible");
			}

			if (sListFic == null)
			{
				throw new NullReferenceException("Aucune référence de fichiers n'existe.Importation impossible.");
			}

			foreach(string s in sListTables)
			{
				if (s == "" || s == null)
				{
					throw new ArgumentException("Un des fichiers de la liste est invalide", s+ ".fmt");
				}
				if (!File.Exists(sPathApplication + ConfigurationSettings.AppSettings["bdfmt"] + s + ".fmt"))
				{
					throw new ArgumentException("Fichier introuvable", s + ".fmt");
				}
			}

			foreach(string f in sListFic)
			{
				if (f == "" || f == null)
				{
					throw new ArgumentException("Un des fichiers de la liste est invalide", f);
				}
				if (!File.Exists(f))
				{
					throw new ArgumentException("Fichier introuvable", f);
				}
			}

			try
			{
				// sListFic must have at least as many entries as sListTables.
				for(int i=0; i<sListTables.Length; i++)
				{
					string sNomTable = sListTables[i];
					string sNomFic = sListFic[i];
					string sPathFic;
					string sNomFicSans;
				
					// With a separator, the file is described by schema.ini and copied into the
					// work folder. Without one, any2csv converts it to <table>.txt using the .fmt
					// layout.
					if (sep != null)
					{
						this.SchemaIni(sPathApplication, sNomFic, sep, sRepFmt + sNomTable + ".fmt");
						sNomFicSans = Path.GetFileName(sNomFic);
						sPathFic = sPathApplication + ConfigurationSettings.AppSettings["bdwks"] + sNomFicSans;
				
						// An existing copy is kept. ImportFicBDD resets the work folder first, so
						// the copy comes from the current file.
						if (File.Exists(sPathFic)==false)
						{
							File.Copy(sNomFic, sPathFic);
						}
					}
					else
					{
						sPathFic=sRepWks+sNomTable+".txt";
						// Any non-zero return from any2csv counts as failure.
						if (to2csv.lance_any2csv(sNomFic, sNomTable + ".txt", sRepWks, sRepFmt+sNomTable+".fmt") != 0)
						{
							throw new Exception("Erreur lors de la création de la table " + sNomTable);
						}
					}

					if (!oBDD.ImporterFichier(sPathFic, sNomTable, 1))
					{
						throw new Exception("Erreur lors de l'importation du fichier " + sNomFic);
					}
				}
			}
			catch(ArgumentException)
			{
				throw new Exception("Chaine de connection invalide");
			}
			catch(NullReferenceException)
			{
				throw new Exception("Aucune référence n'existe pour cet liste");
			}
		}

		public void SchemaIni(string sPathApplication, string sNomFic, string sep, string sFicFmt)
		{
			string sLigFmt;
			string sFicSch = sPathApplication + ConfigurationSettings.AppSettings["Schema"];
			string sNomFicSans = Path.GetFileName(sNomFic);

			if (sNomFic == "" || sNomFic == null)
			{
				throw new ArgumentException("Fichier inexistant ou invalide", sNomFic);
			}
			if (!File.Exists(sNomFic))
			{
				throw new ArgumentException("Fichier introuvable", sNomFic);
			}
			
			FileStream fsFic = new FileStream(sNomFic, FileMode.Open);
			StreamReader srFic = new StreamReader(fsFic, Encoding.Default);
			FileStream fsFmt = null;
			StreamWriter swSch = null;
			
			try
			{
				// crée un fichier schema.ini pour le séparateur souhaité
				fsFmt = new FileStream(sFicFmt, FileMode.Open);
				StreamReader srFmt = new StreamReader(fsFmt, Encoding.Default);
				// The schema file is overwritten on every call and holds a single section.
				swSch=new StreamWriter(sFicSch, false, Encoding.Default);
				// The section name is the file name only. It must match the name of the copy made
				// by ImportFileToBase.
				swSch.WriteLine("["+sNomFicSans+"]");
				// There is no header row, so the first line is data. Only 10 rows are scanned for
				// typing.
				swSch.WriteLine("ColNameHeader=False");
				swSch.WriteLine("Format=Delimited("+sep+")");
				swSch.WriteLine("MaxScanRows=10");
				swSch.WriteLine("CharacterSet=ANSI");
				int i = 0;
				do
				{
					sLigFmt=srFmt.ReadLine();
					if (sLigFmt != null)
					{
						// Each .fmt line is "name;…;width". Field 0 gives the column name and
						// field 2 the width, so a line with fewer than 3 fields fails. For
						// example, "NUMRSS;X;7" as the first line gives "col1=NUMRSS Char Width
						// 7".
						string [] sRechNomCol = sLigFmt.Split(';');
						i++;
						swSch.WriteLine("col" + i + "=" + sRechNomCol[0] + " Char Width " + sRechNomCol[2]);
					}
				}while(sLigFmt != null);

				//teste l'existence du fichier schema
				if (!File.Exists(sFicSch)) throw new Exception("Erreur dans la création du fichier schema");
			}
			catch
			{
				// Every failure inside the try, including a malformed .fmt line, surfaces with
				// this one message.
				throw new Exception("Erreur de copie de fichier");
			}
			finally
			{
				srFic.Close();
				if (fsFmt != null) fsFmt.Close();
				if (swSch != null) swSch.Close();
			}
		}

		/// <summary>
		/// Vérification de la feuille d'extraction : fonction de signOpen
		/// </summary>
		/// <param name="sNomFe">nom de la feuille d'extraction</param>
		public void VerifFe(string sNomFe)
		{
			QuateviaZipLib ZipFile = new QuateviaZipLib();

			try
			{
				this.ReinitDir(this.WksDir);

				try
				{
					ZipFile.Unzip2Folder(sNomFe, this.WksDir);
				}
				catch
				{
					throw new ArgumentException("La feuille d'extraction est inexploitable", sNomFe);
				}
				
				string sNomManifest = this.oSignCalc.RecupFileInDir(this.WksDir, "manifeste.mnf");
				string sXMLData = this.oSignCalc.RecupFileInDir(this.WksDir, "fe.xml");

				if (this.oSignCalc.VerifSignature(sXMLData, sNomManifest)==false)
				{
					throw new ArgumentException("le fichier d'extraction est invalide", "sNomFe");
				}
				
				// The temporary folder is removed only when verification succeeds.
				this.DeleteFolder(this.WksDir);
			}
			catch(Exception ex)
			{
				// The original exception is kept as the inner exception.
				throw new Exception("Erreur lors de la vérification de la feuille d'extraction", ex);
				
			}
			
		}

		/// <summary>
		/// Fonction qui recupère les paramètres de la feuille d'extraction
		/// </summary>
		/// <param name="sNomFe">Feuille d'extraction</param>
		public void ImportFe(string sNomFe)
		{
			QuateviaZipLib ZipFile = new QuateviaZipLib();
			string[] sParamsFe = {"FINESS", "annee", "periode", "ssr", "longsej", "psy", "statut", "typetab", "signref", "signdata"};
			
			try
			{
				this.ReinitDir(this.WksDir);

				try
				{
					ZipFile.Unzip2Folder(sNomFe, this.WksDir);
				}
				catch
				{
					throw new ArgumentException("La feuille d'extraction est inexploitable", sNomFe);
				}
				
				string sNomFeXml = this.oSignCalc.RecupFileInDir(this.WksDir, "fe.xml");

				this._ArrayParam = this.ImportParam(sNomFeXml, sParamsFe);
				this.DeleteFolder(this.WksDir);
			}
			catch(Exception ex)
			{
				throw new Exception("Erreur lors de l'importation de la feuille d'extraction", ex);
				
			}
		}

		/// <summary>
		/// Fonction qui copie le chemin de la feuille d'extraction dans la base de données
		/// </summary>
		/// <param name="sPathApp">répertoire de l'application</param>
		/// <param name="sData">chemin de la feuille d'extraction</param>
		public void CopieFe(string sPathApp, string sData)
		{
			this.CopieDataToBDD(sPathApp, "cheminfe", sData);
		}

		/// <summary>
		/// Fonction qui recuperer la feuille d'extraction afin de pouvoir l'afficher
		/// </summary>
		/// <param name="sNomFe">Feuille d'extraction</param>
		/// <returns>Chaine de caractères contenant la feuille d'extraction</returns>
		public string CopieStrFe(string sNomFe)
		{
			QuateviaZipLib ZipFile;
			string sNomFeXml;
			StreamReader sr;
			string strFe;
			
			ZipFile = new QuateviaZipLib();
			this.ReinitDir(this.WksDir);

			try
			{
				ZipFile.Unzip2Folder(sNomFe, this.WksDir);
			}
			catch
			{
				throw new ArgumentException("La feuille d'extraction est inexploitable", sNomFe);
			}
				
			sNomFeXml = this.oSignCalc.RecupFileInDir(this.WksDir, "fe.xml");
			
			sr = new StreamReader(sNomFeXml, Encoding.Default);
			strFe = sr.ReadToEnd();
			sr.Close();
				
			this.DeleteFolder(this.WksDir);

			if (strFe == null)
			{
				throw new ArgumentException("La feuille d'extraction fournie est invalide.", sNomFe);
			}

			return strFe;
		}

		/// <summary>
		/// Fonction qui recupère le chemin de la feuille d'extraction contenue dans la base de données.
		/// </summary>
		/// <returns>Retourne ce chemin sous forme de chaine de caractère</returns>
		public string FePath(string sConnStr)
		{
			try
			{
				AccesBD bddAcc = new AccesBD(sConnStr);

				// The first cheminfe value of Config.
				return bddAcc.doREQ_SEL("SELECT first(cheminfe) FROM config").ToString();
			}
			catch
			{
				// Any failure gives an empty string instead of an exception.
				return string.Empty;
			}
		}

		public void ImportFeToBd(string sConnStr, string sRepTrav)
		{
			AccesBD bddAcc = new AccesBD(sConnStr);
			// The result is ignored so the import also works when the table does not yet exist.
			bddAcc.doREQ_ACT("DROP TABLE FEUIL_EXTR");

			if (!bddAcc.doREQ_ACT("CREATE TABLE FEUIL_EXTR " +
				"(signref TEXT(32),signdata TEXT(32),CPT SmallInt,FINESS TEXT(9),annee SmallInt,periode SmallInt, noactiv SmallInt,typactiv SmallInt,effactiv DOUBLE,libactiv TEXT(255),infoactiv MEMO)"))
			{
				throw new Exception("Impossible d'importer la feuille d'extraction");
			}

			DataSet dsActiv = new DataSet();
			DataSet tmpDt = new DataSet();

			OleDbConnection oleCon = new OleDbConnection(sConnStr);
			// Filling from the freshly created, empty table gives dsActiv the column layout the
			// insert needs.
			OleDbDataAdapter oleAdap = new OleDbDataAdapter("SELECT * FROM FEUIL_EXTR ORDER BY CPT", sConnStr);
			OleDbCommand oleCom = new OleDbCommand("INSERT INTO FEUIL_EXTR (signref,signdata,CPT,FINESS,annee,periode,noactiv,typactiv,effactiv,libactiv,infoactiv) VALUES (@signref,@signdata,@CPT,@FINESS,@annee,@periode,@noactiv,@typactiv,@effactiv,@libactiv,@infoactiv)", oleCon);
			
			try
			{
				// fe.xml must already have been extracted under sys\wks of sRepTrav.
				tmpDt.ReadXmlSchema(sRepTrav + @"\sys\sch\feuil_extr.xsd");
				tmpDt.ReadXml(sRepTrav + @"\sys\wks\fe.xml");

				oleAdap.Fill(dsActiv, "FEUIL_EXTR");
				// OLE DB parameters are bound by position, not by name. This order must match the
				// column list in the INSERT, and the sizes match the CREATE TABLE definitions.
				oleCom.Parameters.Add("@signref",OleDbType.VarChar, 32,"signref");
				oleCom.Parameters.Add("@signdata",OleDbType.VarChar, 32, "signdata");
				oleCom.Parameters.Add("@CPT", OleDbType.SmallInt, 0, "CPT");
				oleCom.Parameters.Add("@FINESS", OleDbType.VarChar, 9, "FINESS");
				oleCom.Parameters.Add("@annee", OleDbType.SmallInt, 0, "annee");
				oleCom.Parameters.Add("@periode", OleDbType.SmallInt, 0, "periode");
				oleCom.Parameters.Add("@noactiv", OleDbType.SmallInt, 0, "noactiv");
				oleCom.Parameters.Add("@typactiv", OleDbType.SmallInt, 0, "typactiv");
				oleCom.Parameters.Add("@effactiv", OleDbType.Double, 0, "effactiv");
				oleCom.Parameters.Add("@libactiv", OleDbType.VarChar, 255, "libactiv");
				oleCom.Parameters.Add("@infoactiv", OleDbType.LongVarChar, 65535, "infoactiv");

				oleAdap.InsertCommand = oleCom;

				// The merged rows arrive as added rows, so Update sends each of them through
				// InsertCommand.
				dsActiv.Merge(tmpDt);

				oleAdap.Update(dsActiv, "FEUIL_EXTR");
				dsActiv.AcceptChanges();
			}
			catch
			{
				// The original exception is not kept.
				throw new Exception("Impossible d'importer la feuille d'extraction");
			}
		}

		public string[,] ImportParam(string sNomXml, string[] sNomParam)
		{
			int iUp = 0;
			string sPath = Path.GetDirectoryName(sNomXml);
			string sNomFic = Path.GetFileName(sNomXml);
			CFichierXml FileToWork = new CFichierXml(sNomFic, sPath);
			// The array is sized for every requested name. Found names are stored in order from
			// the top, and unfound names leave trailing rows null.
			string[,] tParam = new string[sNomParam.Length, 2];

			try
			{
				DataSet dsFe = (DataSet)FileToWork.Lire();
				
				if (dsFe == null)
				{
					throw new NullReferenceException("La feuille d'extraction ne peut être lue.");
				}

				foreach(string s in sNomParam)
				{
					for(int j=0; j<dsFe.Tables[0].Columns.Count; j++)
					{
						if (s == dsFe.Tables[0].Columns[j].ColumnName)
						{
							tParam[iUp,0] = s;
							// Only the first row of the first table is read. If a name appears
							// twice among the columns, the first column wins.
							tParam[iUp,1] = dsFe.Tables[0].Rows[0][j].ToString();
							iUp++;
							break;
						}
					}
				}

				return tParam;
			}
			catch(Exception ex)
			{
				throw new Exception("Erreur lors de l'importation de la feuille d'extraction", ex);
			}
		}

		public void CopieParamConfig(string sPathApp, string[,] ArrayParam)
		{
			string sBDD = sPathApp + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;
			AccesBD oBDD = new AccesBD(connectString);

			for(int i=0; i<ArrayParam.GetLength(0); i++)
			{
				if(!oBDD.doREQ_ACT("UPDATE Config SET " + ArrayParam[i, 0] + " = '" + this.EchapperValeurSql(ArrayParam[i, 1]) + "'"))
				{
					throw new Exception("La copie des paramètres dans la base de données a échoué.");
				}
			}
		}

		/// <summary>
		/// Fonction qui transforme le code integer du statut de l'établissement en une chaine de caractère lisible.
		/// </summary>
		/// <param name="Code">code integer de l'objet</param>
		/// <returns>Retourn une chaine de caractère affichable</returns>
		public string StatutCodeToVal(string Code)
		{
			// Only exactly "1" or "2" are recognised. Null and any other text give "Inconnu".
			switch(Code)
			{
				case "1":
					return "ex-DGF";
				case "2":
					return "ex-OQN";
				default:
					return "Inconnu";
			}
		}

		/// <summary>
		/// Fonction qui transforme le code integer du type de l'établissement en une chaine de caractère lisible.
		/// </summary>
		/// <param name="Code">code integer de l'objet</param>
		/// <returns>Retourn une chaine de caractère affichable</returns>
		public string TypEtabCodeToVal(string Code)
		{
			switch(Code)
			{
				case "1":
					return "CHU";
				case "2":
					return "CH";
				case "3":
					return "PSPH";
				case "4":
					return "CLCC";
				case "5":
					return "HL";
				default:
					return "Inconnu";
			}
		}

		/// <summary>
		/// Fonction qui transforme le code integer du type des service de l'établissement en une chaine de caractère lisible.
		/// </summary>
		/// <param name="ssr">si l'établissement offre des SSR</param>
		/// <param name="psy">si l'établissement offre des services de psychiatrie</param>
		/// <param name="longsej">si l'établissement offre des services de long séjour</param>
		/// <returns>Retourn une chaine de caractère affichable</returns>
		public string ServiceDeCodeToVal(string ssr, string psy, string longsej)
		{
			string val="";

			// The output order is always SSR, long séjour, psychiatrie, whatever the argument
			// order. For example, ssr "True", psy "true" and longsej "False" give
			// "SSR,psychiatrie". A null argument throws.
			if (ssr.ToUpper() == "TRUE")
			{
				if (val != "")
				{
					val += ",";
				}
				
				val += "SSR";
			}
			
			if (longsej.ToUpper() == "TRUE")
			{
				if (val != "")
				{
					val += ",";
				}
				
				val += "long séjour";
			}
			
			if (psy.ToUpper() == "TRUE")
			{
				if (val != "")
				{
					val += ",";
				}
				
				val += "psychiatrie";
			}
			return val;
		}

		/// <summary>
		/// recherche un paramètre dans la variable de sauvegarde de l'application
		/// </summary>
		/// <param name="sNom">paramètre</param>
		/// <returns>valeur du paramètre</returns>
		public string RechArrayParamByNom(string[,] sArray, string sNom)
		{
			for(int i=0; i<sArray.GetLength(0); i++)
			{
				if (sArray[i,0] == sNom)
				{
					return sArray[i,1];
				}
			}
			throw new ArgumentNullException("Le nom de paramètre que vous recherchez n'a pu être trouvé.");
		}

		/// <summary>
		/// recherche un paramètre dans la base de données de configuration
		/// </summary>
		/// <param name="sNom">paramètre</param>
		/// <returns>valeur du paramètre</returns>
		public string RechBDDParamByNom(string sPathApp, string sNom)
		{
			string sBDD = sPathApp + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;
			AccesBD oBDD = new AccesBD(connectString);
			DataTable dtParam;
			
			// sNom is a column name inserted as is into the query.
			dtParam = oBDD.doREQ_SEL_DT("SELECT " + sNom + " FROM Config", "Config");

			if (dtParam == null)
			{
				throw new Exception("Impossible de récupérer le paramètre '" + sNom + "' demandé");
			}
			else
			{
				// Config must hold exactly one row. Zero or several rows both fail.
				if (dtParam.Rows.Count == 1)
				{
					return dtParam.Rows[0][0].ToString();
				}
				else
				{
					throw new Exception("Il existe pas ou plusieurs occurences de '" + sNom + "'");
				}
			}
		}

		/// <summary>
		/// Fonction qui recupère les dates depuis la BDD
		/// </summary>
		/// <param name="sPathApp">Chemin de la BDD</param>
		/// <returns>tableau de chaine à l'indice 0 se trouve la date de début et aprés celle de fin</returns>
		public string[] TransfPeriodeToDate(string sPathApp)
		{
			string sBDD = sPathApp + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;
			AccesBD oBDD = new AccesBD(connectString);
			
			string[] sDate = new string[2];
			string sReq = "SELECT DISTINCT periode, annee FROM FEUIL_EXTR";

			string sPeriode;
			string sAnneeDeb;

			DataTable dtPerAnn = oBDD.doREQ_SEL_DT(sReq, "FEUIL_EXTR");

			if (dtPerAnn == null)
			{
				throw new Exception("impossible de trouver la feuille d'extraction");
			}
			else
			{
				// FEUIL_EXTR must hold exactly one distinct (periode, annee) pair.
				if (dtPerAnn.Rows.Count != 1)
				{
					throw new Exception("les périodes de traitement sont incohérentes");
				}
				else
				{
					sPeriode=dtPerAnn.Rows[0][0].ToString();
					sAnneeDeb=dtPerAnn.Rows[0][1].ToString();

					//alimente la date de début de traitement
					sDate[0] = this.CalculDateDeb(sAnneeDeb, false);
					if (sDate[0] == null)
					{
						throw new Exception("Date de début introuvable");
					}
					//alimente la date de fin de traitement
					sDate[1] = this.CalculDateFin(sAnneeDeb, sPeriode, false);
					if (sDate[1] == null)
					{
						throw new Exception("Date de fin introuvable");
					}
				}
			}

			return sDate;
		}

		/// <summary>
		/// Fonction qui crée la chaine représentant la date de début de l'année passée en paramètre
		/// </summary>
		/// <param name="an">année concernée</param>
		/// <param name="sep">spécifie si oui ou non il y a un séparateur dans la chaine de retour</param>
		/// <returns>chaine de type date</returns>
		public string CalculDateDeb(string an, bool sep)
		{
			
			if (an == "" || an == null) throw new ArgumentException("L'année choisie est invalide", an);
			
			Regex regAnnee = new Regex("20[0-9]{2}");
			if(!regAnnee.IsMatch(an.Trim()))
			{
				throw new ArgumentException("Le format de l'année est invalide", an);
			}

			// For example, with separators the result is "01/01/" + an, and without them "0101" +
			// an.
			if (sep == true)
			{
				return "01/01/" + an;
			}
			else
			{
				return "0101" + an;
			}
		}

		/// <summary>
		/// Fonction qui crée la chaine représentant la date de fin du trimestre passé en paramètre et de l'année passé en paramètre
		/// </summary>
		/// <param name="an">année concernée</param>
		/// <param name="trim">trimestre concerné</param>
		/// <param name="sep">spécifie si oui ou non il y a un séparateur dans la chaine de retour</param>
		/// <returns>chaine de type date</returns>
		public string CalculDateFin(string an, string trim, bool sep)
		{
			string sVal = "";
			
			if (an == "" || an == null) throw new ArgumentException("L'année choisie est invalide", an);
			if (trim == "" || trim == null) throw new ArgumentException("Le trimestre choisi est invalide", trim);
			
			Regex regAnnee = new Regex("20[0-9]{2}");
			if(!regAnnee.IsMatch(an.Trim()))
			{
				throw new ArgumentException("Le format de l'année est invalide", an);
			}

			Regex regTrim = new Regex("[1-4]{1}");
			if(!regTrim.IsMatch(trim.Trim()))
			{
				throw new ArgumentException("Le format du trimestre est invalide", trim);
			}

			// Quarter end days: 1 gives 31/03, 2 gives 30/06, 3 gives 30/09, 4 gives 31/12.
			switch (trim)
			{
				case "":
					break;
				case "1":
					sVal = "31/03/" + an;
					break;
				case "2":
					sVal = "30/06/" + an;
					break;
				case "3":
					sVal = "30/09/" + an;
					break;
				case "4":
					sVal = "31/12/" + an;
					break;
				default:
					throw new Exception("Erreur dans la définition du trimestre : " + trim);
			}

			if (sep == true)
			{
				return sVal;
			}
			else
			{
				// Without separators, "30/06/" + an becomes "3006" + an.
				return sVal.Replace("/", "");
			}
		}

		/// <summary>
		/// Fonction qui recherche les archives correspondant au paramètre de la feuille d'extraction dans le répertoire saved.
		/// </summary>
		/// <param name="sPathApp">Répertoire de l'application</param>
		/// <param name="sFiness">FINESS de l'établissement</param>
		/// <param name="sTrim">Trimestre de la feuille d'extraction</param>
		/// <param name="sAnnee">Année de la feuille d'extraction</param>
		/// <param name="sStatut">Statut de l'établissement</param>
		/// <param name="Signature">Signature des référence de la feuille d'extraction</param>
		/// <param name="sDossierSwg">Répertoire ou chercher les éventuelles archives.</param>
		public void RechercheRSSToBDD(string sPathApp, string sFiness, string sTrim, string sAnnee, string sStatut, string Signature, string sDossierSwg)
		{
			string sNomFic, sNomFicIn;
			string[] tFic;
			string sNomVar;

			// For example, FINESS "F", année "A" and trimestre "T" give the pattern
			// "F.A.T.*.in.zip".
			sNomFic = sFiness + '.' + sAnnee + '.' + sTrim + @".*.";
			sNomFicIn = sNomFic + "in.zip";

			tFic = Directory.GetFiles(sDossierSwg, sNomFicIn);

			sNomVar = "chemintrt";
			
			if(tFic.Length == 0)
			{
				throw new Exception("Aucune archive n'est présente au niveau de l'application");
			}

			sNomFic = this.RechSignListRSS(sPathApp, tFic, Signature);

			// The stored base path is what RecupFicZip later reads from chemintrt and completes
			// with "in.zip" or "out.zip".
			this.CopieDataToBDD(sPathApp, sNomVar, sNomFic);
		}

		/// <summary>
		/// Fonction qui recherche les archives correspondant au paramètre de la feuille d'extraction dans le répertoire saved.
		/// </summary>
		/// <param name="sPathApp">Répertoire de l'application</param>
		/// <param name="sFiness">FINESS de l'établissement</param>
		/// <param name="sTrim">Trimestre de la feuille d'extraction</param>
		/// <param name="sAnnee">Année de la feuille d'extraction</param>
		/// <param name="sStatut">Statut de l'établissement</param>
		/// <param name="Signature">Signature des référence de la feuille d'extraction</param>
		/// <param name="sDossierSwg">Répertoire ou chercher les éventuelles archives.</param>
		/// <returns>Nom de l'archive choisie</returns>
		public string RechercheRSSToStr(string sPathApp, string sFiness, string sTrim, string sAnnee, string sStatut, string Signature, string sDossierSwg)
		{
			string sNomFic, sNomFicIn;
			string[] tFic;

			sNomFic = sFiness + '.' + sAnnee + '.' + sTrim + @".*.";
			sNomFicIn = sNomFic + "in.zip";

			tFic = Directory.GetFiles(sDossierSwg, sNomFicIn);

			if (sDossierSwg == "" || sDossierSwg == null)
			{
				throw new ArgumentNullException(sDossierSwg, "Dossier inexistant ou invalide");
			}

			if(tFic.Length == 0)
			{
				throw new Exception("Aucune archive n'est présente au niveau de l'application");
			}

			sNomFic = this.RechSignListRSS(sPathApp, tFic, Signature);

			return sNomFic;
		}

		/// <summary>
		/// fonction qui parcourt une liste de fichiers et qui retourne le nom de celui qui a la même signature que celle passée en paramètre.
		/// </summary>
		/// <param name="sPathApp">repertoire application</param>
		/// <param name="sListFic">liste de fichres à comparer</param>
		/// <param name="sSign">signature à rechercher</param>
		/// <returns>nom du fichier à retourner</returns>
		public string RechSignListRSS(string sPathApp, string[] sListFic, string sSign)
		{
			// A fixed folder under the application path, reset for every candidate archive.
			string sWksDir = sPathApp + @"\WksRSS\";
			string sNomFicOut;
			string[] tNomFic;
			string[] tNomFicMod = null;
			string[] tListExcept={"err.txt","log.txt","dif.txt"};	//fichiers à ne pas vérifier

			QuateviaZipLib ZipFile = new QuateviaZipLib();

			foreach(string s in sListFic)
			{
				this.ReinitDir(sWksDir);
				try
				{
					ZipFile.Unzip2Folder(s, sWksDir);
				}
				catch
				{
					// The work folder is removed before the error is raised.
					this.DeleteFolder(sWksDir);
					throw new ArgumentException("Impossible de décompresser le fichier zip.", s);
				}
				
				//création de la version out de l'archive
				sNomFicOut = s.Substring(0, s.LastIndexOf("in.zip")) + "out.zip";
				
				try
				{
					ZipFile.Unzip2Folder(sNomFicOut, sWksDir);
				}
				catch
				{
					this.DeleteFolder(sWksDir);
					throw new ArgumentException("Impossible de décompresser le fichier zip.", sNomFicOut);
				}
				tNomFic = Directory.GetFiles(sWksDir);
				// An ordinal sort gives a fixed file order that does not depend on how the file
				// system lists the files.
				Array.Sort(tNomFic, StringComparer.Ordinal);
				// The same list without the err.txt, log.txt and dif.txt files, tried second.
				tNomFicMod = this.SupprListLog(tNomFic, tListExcept);

				// The full list is tried first. The reduced list is used only when the full one
				// does not match.
				if (this.oSignCalc.VerifSignList(tNomFic, sSign) == true)
				{
					// supprimer notre répertoire temp
					this.DeleteFolder(sWksDir);

					//retirer l'extension du fichier dans le répertoire saved
					return s.Substring(0, s.LastIndexOf("in.zip"));
				}

				if (this.oSignCalc.VerifSignList(tNomFicMod, sSign) == true)
				{
					// supprimer notre répertoire temp
					this.DeleteFolder(sWksDir);

					//retirer l'extension du fichier dans le répertoire saved
					return s.Substring(0, s.LastIndexOf("in.zip"));
				}
			}

			throw new Exception("Aucun archive ne correspond à la feuille d'extraction fournie" + '\n' + '\n' + " - Vous possédez des installations multiples du logiciel d'anonymisation sur votre machine (cf manuel : Changement du dossier d'installation)" + '\n' + " - Vos archives se trouvent à un autre emplacement, veuillez copier ceux-ci au niveau du dossier sauvegarde du répertoire d'installation du logiciel d'anonymisation");
		}

		/// <summary>
		/// suppression des fichiers .LOG
		/// </summary>
		/// <param name="sListFicIn">liste de fichiers</param>
		/// <param name="sListExcept">liste de fichiers à laquelle on ne s'intéresse pas</param>
		/// <returns>liste des fichiers retenus</returns>
		public string[] SupprListLog(string[] sListFicIn, string[] sListExcept)
		{
			IEnumerator sEnum = sListFicIn.GetEnumerator();
			string sListFicOut = "";
			bool bPremFic = true;

			while(sEnum.MoveNext())
			{
				int i = 0;

				foreach(string s in sListExcept)
				{
					if (sEnum.Current.ToString().EndsWith(s))
					{
						break;
					}
					else
					{
						i++;
						// A file is kept only after it has been compared with every ending and
						// matched none. With an empty exception list, no file is kept.
						if (i == sListExcept.Length)
						{
							if (bPremFic)
							{
								sListFicOut += sEnum.Current.ToString();
								bPremFic = false;
							}
							else
							{
                                sListFicOut += ";" + sEnum.Current.ToString();
							}
						}
					}
				}
			}
			// The kept names are joined with ';' and split again. A name containing ';' is split
			// into pieces. When every file is excluded, the result is one empty string, not an
			// empty array.
			return sListFicOut.Split(';');
		}

		/// <summary>
		/// fonction permettant de récupérer le fichier contenu dans l'archive in ou out passée en paramètre
		/// </summary>
		/// <param name="sPathApp">Répertoire de l'application</param>
		/// <param name="InOrOut">type de archive</param>
		/// <param name="sTypFic">format du fichier à récupérer dans la chaine de l'archive</param>
		/// <param name="sDir">nom du repertoire ou l'on se trouve</param>
		/// <returns>nom du fichier trouvé dans l'archive</returns>
		public string RecupFicZip(string sPathApp, string InOrOut, string sTypFic, string sDir)
		{
			QuateviaZipLib ZipFile = new QuateviaZipLib();
			string sNomVar = "chemintrt";

			this.ReinitDir(sDir);

			// This is the base path stored by RechercheRSSToBDD, ending just before "in.zip" or
			// "out.zip".
			string sNomFic = this.RechBDDParamByNom(sPathApp, sNomVar);
			string sFicZip;

			// The comparison ignores case. Any value other than in or out unzips nothing, so the
			// freshly reset folder is empty and the uniqueness test below throws.
			if (InOrOut.ToLower() == "in")
			{
				sFicZip = sNomFic + "in.zip";
				try
				{
					ZipFile.Unzip2Folder(sFicZip, sDir);
				}
				catch
				{
					this.DeleteFolder(sDir);
					throw new ArgumentException("Impossible de décompresser le fichier zip.", sFicZip);
				}
			}
			else if (InOrOut.ToLower() == "out")
			{
				sFicZip = sNomFic + "out.zip";
				try
				{
					ZipFile.Unzip2Folder(sFicZip,sDir);
				}
				catch
				{
					this.DeleteFolder(sDir);
					throw new ArgumentException("Impossible de décompresser le fichier zip.", sFicZip);
				}
			}
			
			string[] tFicRss = Directory.GetFiles(sDir, sTypFic);

			// Exactly one file must match sTypFic. Zero or several matches both fail.
			if (tFicRss.Length != 1)
			{
				this.DeleteFolder(sDir);
				throw new Exception("Aucun Fichier ou fichier non unique trouvé pour le traitement sélectionné.");
			}

			return tFicRss[0];
		}

		/// <summary>
		/// fonction qui réalise le transcodage du fichier d'entrée
		/// </summary>
		/// <param name="sPathApplication">Répertoire de l'application</param>
		/// <param name="sFiness">le finess de l'établissement</param>
		/// <param name="sFichier">fichier d'entrée du transcodage</param>
		/// <param name="sNomFicRSA">chemin sauvegarde fichier d'entrée</param>
		public void tt_DATIM(string connectString, string sPathApplication, string sFichier, string sNomFicRSA, string sFiness,
			bool bSSR, bool bLS, bool bPSY, int iChampPMSI, int iStatut, int iYear, int iPeriode, int iTypEtab)
		{
			string sDirRef;
			string sWksMot;

			DatimExtract oDatimExt = new DatimExtract();
			
			sDirRef = sPathApplication + ConfigurationSettings.AppSettings["DirRef"];
			sWksMot = sPathApplication + ConfigurationSettings.AppSettings["WksMot"];

			int iRetour = oDatimExt.tt_FeuillExtract(connectString, sPathApplication, sDirRef, sFichier, sNomFicRSA,
				sFiness, bSSR, bLS, bPSY, iChampPMSI, iStatut, iYear, iPeriode, iTypEtab);

			// The work folder is reset before the return code is examined, so it is cleared on
			// success and on failure alike.
			this.ReinitDir(sWksMot);

			// 0 is success. Every other code, known or not, becomes an exception.
			switch (iRetour)
			{
				case 0:
					//OK
					return;
				case 1:
					throw new Exception("Problème accès à la base de données");
				case 2:
					throw new Exception("Problème de fichier d'entrée/sortie");
				case 3:
					throw new Exception("Problème d'importation de la feuille d'extraction");
				case 4:
					throw new Exception("Problème d'importation du fichier de RSA");
				case 5:
					throw new Exception("Type d'activité inconnu");
				case 6:
					throw new Exception("Problème d'exécution de l'activité de type 2");
				case 7:
					throw new Exception("Problème de chargement du fichier de références" + '\n' + '\n' + " - Le logiciel LEDDA a été mal installé, il manque des références" + '\n' + " - Les références ont été modifiées");
				case 8:
					throw new Exception("Version des références de LEDDA différente de celle utilisée par e-PMSI");
				default:
					throw new Exception("Erreur d'éxécution");
			}
		}

		/// <summary>
		/// fonction qui récupère les effectifs de chaque activité pour le fichier résultat
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		/// <returns>DataTable contenant les informations à afficher</returns>
		public DataTable RecupInfosDatim(string sPathApp)
		{
			string sBDD=sPathApp + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;

			AccesBD oBDD = new AccesBD(connectString);

			string sTable="T_DEF";

			try
			{
				string Req="SELECT FEUIL_EXTR.noactiv,FEUIL_EXTR.libactiv,ACTIV_INFOS.EFF_EPMSI_NODOUB,ACTIV_INFOS.EFF_LEDDA_INIT,ACTIV_INFOS.EFF_LEDDA_NODOUB FROM FEUIL_EXTR,ACTIV_INFOS WHERE ACTIV_INFOS.CPT=FEUIL_EXTR.CPT ORDER BY ACTIV_INFOS.CPT";

				DataTable dTable = oBDD.doREQ_SEL_DT(Req, sTable);

				//teste la validité du résultat de la requête
				if (dTable == null) 
				{
					throw new Exception("Table inexistante");
				}

				return dTable;
			}
			catch(Exception ex)
			{
				throw new Exception("Erreur d'éxécution : " + ex.Message);
			}
		}

		/// <summary>
		/// écrit les effectifs des activités dans le fichier résultat au format TEXTE
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		/// <param name="dTable">table des effectifs</param>
		/// <param name="sFileName">nom du fichier résultat</param>
		/// <returns>nombre de lignes écrites</returns>
		public long Aff_Fic_Result(string sPathApp, DataTable dTable, string sFileName)
		{
			string delimiter = "|";

			long iNumLigCsv = -1;
			StreamWriter fs;
			string str = "";

			if (dTable == null) 
				throw new ArgumentNullException("dTable", "Aucune table n'a été trouvée");

			// ouverture d'un fichier en écriture
			fs = new StreamWriter(sFileName, false, Encoding.Default);
			if (fs == null) 
			{
				fs.Close();
				throw new NullReferenceException("Fichier de sortie invalide");
			}

			this.CartoucheRes(sPathApp, fs);

			fs.WriteLine("");

			iNumLigCsv = 0;

			for (int i = 0; i < dTable.Rows.Count; i++)
			{
				DataRow dRow = dTable.Rows[i];

				for (int j=0; j < dTable.Columns.Count; j++)
				{
					// Columns are joined with '|' without quoting, so a value containing '|'
					// shifts the columns after it.
					if (j != 0)
					{
						str += delimiter;
					}
					str += dRow[j].ToString();
				}

				fs.WriteLine(str);
				iNumLigCsv ++;
				str = "";
			}

			// si le fichier résultat est vide
			if (iNumLigCsv == 0) 
			{
				fs.Close();
				File.Delete(sFileName);
				throw new Exception("Fichier vide");
			}

			fs.Close();

			// si le remplissage a échoué
			if (iNumLigCsv == -1) 
				throw new Exception("Le remplissage du fichier ne s'est pas correctement déroulé.");

			// si le fichier résultat est vide
			if (iNumLigCsv == 0) 
			{
				File.Delete(sFileName);
				throw new Exception("Votre Fichier " + sFileName + " est vide.");
			}

			// si la table contient plus d'enregristrements que le fichier résultat.
			if (iNumLigCsv < dTable.Rows.Count)
			{
				File.Delete(sFileName);
				throw new Exception("Le nombre d'enregistrements de votre fichier " + sFileName + " doit être supérieur ou égal à votre fichier d'entrée.");
			}

			return iNumLigCsv;
		}

		/// <summary>
		/// importation du fichier transcodé dans la table T_TRA
		/// </summary>
		/// <param name="sPathApplication">repertoire de l'application</param>
		/// <param name="sNomFicTrans">fichier transcodé</param>
		public void TranscodIndexRSS(string sPathApplication, string sNomFicTrans)
		{
			string[] sTNomTable = {"T_TRA"};
			string[] sTNomFic = {sNomFicTrans};

			if (!File.Exists(sNomFicTrans))
			{
				throw new ArgumentException("Fichier introuvable", sNomFicTrans);
			}

			this.ImportFicBDD(sPathApplication, sTNomTable, sTNomFic, null);
		}

		/// <summary>
		/// prépare la table temporaire des effectifs par activité à partir des résultats d'extraction
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		public void RecupTmpExport(string sPathApp)
		{
			string sBDD = sPathApp + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;
			AccesBD oBDD = new AccesBD(connectString);
			string sReq;

			// Rows without NOBS are removed first so they do not count in the effectifs below.
			sReq = "DELETE * FROM RES_EXTRACT WHERE NOBS IS NULL";
			if (!oBDD.doREQ_ACT(sReq))
			{
				throw new Exception("Requête " + sReq + " impossible à traiter");
			}

			// The drop results are ignored because the tables may not exist. SELECT INTO needs
			// both TMP1 and T_CAN to be absent.
			oBDD.doREQ_ACT("DROP TABLE TMP1");
			oBDD.doREQ_ACT("DROP TABLE T_CAN");

			sReq = "SELECT RES_EXTRACT.CPT, Count(RES_EXTRACT.NOBS) AS EFF INTO TMP1 FROM RES_EXTRACT GROUP BY RES_EXTRACT.CPT;";
			if (!oBDD.doREQ_ACT(sReq))
			{
				throw new Exception("Requête " + sReq + " impossible à traiter");
			}
		}

		/// <summary>
		/// met à jour les effectifs des activités de type 1 et 4 et crée la table des RSS candidats
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		/// <param name="DateDeb">date de début de la période</param>
		/// <param name="DateFin">date de fin de la période</param>
		public void MAJActivite(string sPathApp, string DateDeb, string DateFin)
		{
			string sBDD = sPathApp + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;
			AccesBD oBDD = new AccesBD(connectString);
			string sReq;

			// These count distinct activities of each type that have results, not result rows.
			int iEffRss = System.Convert.ToInt32(oBDD.doREQ_SEL("SELECT Count(*) FROM [SELECT DISTINCT( RES_EXTRACT.CPT) FROM RES_EXTRACT INNER JOIN FEUIL_EXTR ON RES_EXTRACT.CPT = FEUIL_EXTR.CPT WHERE (((FEUIL_EXTR.typactiv)=4))]. AS DERIVEDTBL"));
			int iEffRsa = System.Convert.ToInt32(oBDD.doREQ_SEL("SELECT Count(*) FROM [SELECT DISTINCT( RES_EXTRACT.CPT) FROM RES_EXTRACT INNER JOIN FEUIL_EXTR ON RES_EXTRACT.CPT = FEUIL_EXTR.CPT WHERE (((FEUIL_EXTR.typactiv)=1))]. AS DERIVEDTBL"));

			// Every type-4 activity gets the same EFF. For example, if three type-4 activities
			// have results, each of their TMP1 rows is set to 3.
			oBDD.doREQ_ACT("UPDATE TMP1 SET EFF=" + iEffRss.ToString() + " WHERE CPT IN (SELECT CPT FROM FEUIL_EXTR WHERE typactiv=4)");
			oBDD.doREQ_ACT("UPDATE TMP1 SET EFF=" + iEffRsa.ToString() + " WHERE CPT IN (SELECT CPT FROM FEUIL_EXTR WHERE typactiv=1)");

			// T_TRA.CLERSA is converted with CLng to join against the numeric NOBS. DATEDEB and
			// DATEFIN are the same constants on every row.
			sReq = "SELECT FEUIL_EXTR.FINESS, T_TRA.NUMLIGRSS, FEUIL_EXTR.noactiv, FEUIL_EXTR.libactiv, TMP1.EFF, '" + this.EchapperValeurSql(DateDeb) + "' as DATEDEB, '" + this.EchapperValeurSql(DateFin) + "' AS DATEFIN, T_TRA.NUMRSS INTO T_CAN FROM ((RES_EXTRACT INNER JOIN FEUIL_EXTR ON RES_EXTRACT.CPT = FEUIL_EXTR.CPT) INNER JOIN T_TRA ON RES_EXTRACT.NOBS =CLng( T_TRA.CLERSA)) INNER JOIN TMP1 ON RES_EXTRACT.CPT = TMP1.CPT";

			if (!oBDD.doREQ_ACT(sReq))
			{
				throw new ArgumentException("Requête " + sReq + " impossible à traiter", sReq);
			}
		}

		/// <summary>
		/// fonction qui construit et récupère la table des RSS candidats
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		/// <returns>la table des RSS candidats</returns>
		public DataTable Recup_RSS_Candidat(string sPathApp)
		{
			string sBDD=sPathApp + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;

			AccesBD oBDD = new AccesBD(connectString);

			string Req;
			string sTable="T_CAN";

			try
			{
				// The dates are computed first, so an inconsistent FEUIL_EXTR stops the process
				// before any table is dropped.
				string[] sDates = this.TransfPeriodeToDate(sPathApp);

				this.RecupTmpExport(sPathApp);
				this.MAJActivite(sPathApp, sDates[0], sDates[1]);

				Req="SELECT * FROM " + sTable;
				DataTable dTable = oBDD.doREQ_SEL_DT(Req, sTable);

				//teste la validité du résultat de la requête
				if (dTable == null) 
				{
					throw new Exception("Table inexistante");
				}

				return dTable;
			}
			catch(Exception ex)
			{
				// Only the message of the inner exception is kept.
				throw new Exception("Erreur d'éxécution : " + ex.Message);
			}
		}

		/// <summary>
		/// export des RSS candidats dans un fichier sécurisé
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		/// <param name="dtable">table des RSS candidats</param>
		/// <param name="sZipName">nom de l'archive produite</param>
		/// <param name="sSignature">signature des données</param>
		/// <param name="sStatut">statut de l'établissement</param>
		/// <param name="sTrim">trimestre traité</param>
		/// <param name="sAnnee">année traitée</param>
		public void Export_RSS_Candidat(string sPathApp, DataTable dtable, string sZipName, string sSignature, string sStatut, string sTrim, string sAnnee)
		{
			StreamWriter fw;
			string sCleSecur = "00000000-0000-0000-0000-000000000000";
			// The work folder is reset, and removed again only after the secure file has been
			// created.
			string sWksDir = sPathApp + ConfigurationSettings.AppSettings["WksDir"];
			string sNomFicCand = sPathApp + ConfigurationSettings.AppSettings["RSSCand"];
			string sReq;
			string delimiter = "|";
			CFichierText ftCand = new CFichierText();
			DllSecur idllSecur = new DllSecur();
			string sNumSeqQteech = "0";

			this.ReinitDir(sWksDir);

			if (sNomFicCand == "" || sNomFicCand == null)
			{
				throw new NullReferenceException("Fichier inexistant ou invalide");
			}

			if (dtable == null)
			{
				throw new ArgumentException("Aucune table n'a été trouvée", "dtable");
			}

			// ouverture d'un fichier en écriture
			fw = new StreamWriter(sNomFicCand, false, Encoding.Default);
			if (fw == null) 
				throw new NullReferenceException("Fichier de sortie invalide");

			// The rows are read again from the database table named like dtable. dtable itself
			// only provides the name.
			sReq = "SELECT * FROM " + dtable.TableName;

			try
			{
				// Header layout: trimestre (1 character), année (4), statut (1), the sequence "0"
				// (1), then the 32-character signature. These are the widths {1,4,1,1,32} that
				// RecupParamRssDef reads back. The values must have exactly these lengths for the
				// header to be readable.
				fw.WriteLine(sTrim + sAnnee + sStatut + sNumSeqQteech + sSignature);
				ftCand.RemplirFichierSep(sPathApp, fw, dtable.TableName, sReq, delimiter);
			}
			finally
			{
				fw.Close();
			}

			// -1 means the fill failed and 0 means no rows. An empty output file is deleted.
			if (ftCand.nblig == -1)
			{
				throw new Exception("Erreur lors du remplissage du fichier de sortie");
			}

			if (ftCand.nblig == 0)
			{
				File.Delete(sNomFicCand);
				throw new Exception("Fichier " + sNomFicCand + " est vide.");
			}

			idllSecur.lance_dllCreer_ficsec(sCleSecur, sZipName, sNomFicCand);

			this.DeleteFolder(sWksDir);
		}

		/// <summary>
		/// création de l'archive sécurisée contenant la configuration du traitement et la feuille d'extraction
		/// </summary>
		public void CreerFicConfig(string sPathApp, string sFiness, string sTrim, string sAnnee, string sStatut, string sTypEtab, string sSSR, string sLgSej, string sPsy, string sSignature, string sSignatureRef, string sFicTrt, string strFe)
		{
			StreamWriter fw;
			string sNomFicCfg = sPathApp + ConfigurationSettings.AppSettings["Cfg"];
			string sNomFicFe = sPathApp + ConfigurationSettings.AppSettings["Fe"];
			string sDossierSwg = sPathApp + ConfigurationSettings.AppSettings["Swg"];
			// Name pattern FINESS.annee.trim.zip in the save folder, which is the pattern
			// RechFicCfg searches.
			string sNomZip = sDossierSwg + sFiness + "." + sAnnee + "." + sTrim + ".zip";
			string sCleSecur = "00000000-0000-0000-0000-000000000000";
			string sLigCfg;
			string sWksDir = sPathApp + ConfigurationSettings.AppSettings["WksDir"];
			DllSecur idllSecur = new DllSecur();

			this.ReinitDir(sWksDir);

			// ouverture du fichier de configuration en écriture
			fw = new StreamWriter(sNomFicCfg, false, Encoding.Default);
			if (fw == null) 
				throw new NullReferenceException("Fichier de sortie invalide");

			if (!Directory.Exists(sDossierSwg))
			{
				this.CreateFolder(sDossierSwg);
			}

			// The field order is read back by RechFicCfg through sLstChampName. No value may
			// contain '|'.
			sLigCfg = sFiness + "|" + sTrim + "|" + sAnnee + "|" + sStatut + "|" + sTypEtab + "|" + sSSR + "|" + sLgSej + "|" + sPsy + "|" + sSignature + "|" + sSignatureRef + "|" + sFicTrt;
			fw.WriteLine(sLigCfg);
			fw.Close();

			// copie de la feuille d'extraction
			fw = new StreamWriter(sNomFicFe, false, Encoding.Default);
			fw.Write(strFe);
			fw.Close();

			// Both files are passed as a single string, separated by a newline.
			idllSecur.lance_dllCreer_ficsec(sCleSecur, sNomZip, sNomFicCfg + "\n" + sNomFicFe);

			this.DeleteFolder(sWksDir);
		}

		/// <summary>
		/// vérification de la signature d'un fichier fic_sec et extraction de son contenu
		/// </summary>
		/// <param name="sNomFic">le nom du fichier à traiter</param>
		public void VérifSignPd(string sPathApplication, string sNomFic, string sWks)
		{
			if (sNomFic == "" || sNomFic == null)
			{
				throw new ArgumentNullException(sNomFic, "Fichier inexistant ou invalide");
			}
			if (!File.Exists(sNomFic))
			{
				throw new ArgumentException("Fichier introuvable", sNomFic);
			}

			// The folder is reset so it only holds what this archive contains.
			this.ReinitDir(sWks);

			DllSecur idllSecur=new DllSecur();
			
			//récupèration du contenu du fic_sec
			idllSecur.lance_dllExtract_ficsec(idllSecur.SignProd, sNomFic, sWks);
		}


		/// <summary>
		/// fonction non générique de récupération de paramètres depuis un fichier
		/// ne peut utiliser que des tailles de paramètres différents.
		/// </summary>
		public string[,] RecupParam(string sPathApplication, string sFile, string[] sLstParams, int[] sTailleParams)
		{
			string[,] array=new string[sLstParams.Length, 2];
			int taille = 0;
			int tailleOffset = 0;

			foreach(int l in sTailleParams)
			{
				taille += l;
			}

			// A total width of zero means no usable layout was given.
			if (taille == 0)
			{
				throw new Exception("Erreur lors du calcul de la taille référence des paramètres du fichiers de numéros RSS définitifs");
			}
			
			//lecture de la première ligne du fichier
			FileStream sFo = new FileStream(sFile, FileMode.Open);
			StreamReader soFile = new StreamReader(sFo, Encoding.Default);
			// Only the first line is used. An empty file gives a null sLig, and reading Length
			// then throws.
			string sLig = soFile.ReadLine();
			soFile.Close();

			// The first line must be exactly as long as the sum of the widths. With {1,4,1,1,32}
			// that is 39 characters.
			if (sLig.Length != taille)
			{
				throw new Exception("Ce fichier n'est pas un fichier de numéros RSS définitifs");
			}
			else
			{
				for(int i=0; i<sLstParams.Length; i++)
				{
					array[i,0] = sLstParams[i];
					// The parameters are consecutive slices. With {1,4,1,1,32}, annee is
					// characters 1 to 4 and signdata is characters 7 to 38.
					array[i,1] = sLig.Substring(tailleOffset, sTailleParams[i]);
					tailleOffset += sTailleParams[i];
				}

				return array;
			}
		}

		public void RecupParamRssDef(string sPathApplication, string sWks)
		{
			string[] sLstParams = {"trimestre", "annee", "statut", "SP", "signdata"};
			// These widths mirror the header written by Export_RSS_Candidat and RechercheRSS.
			int[] tTailleParams = {1, 4, 1, 1, 32};
			string sFicDef = sPathApplication + ConfigurationSettings.AppSettings["FicDef"];

			if (!File.Exists(sFicDef))
			{
				throw new NullReferenceException("Fichier '" + sFicDef + "' inexistant");
			}

			this._ArrayParam = this.RecupParam(sPathApplication, sFicDef, sLstParams, tTailleParams);

		}

		/// <summary>
		/// fonction permettant de rechercher le fichier de contrôle correspondant à la feuille d'extraction.
		/// </summary>
		/// <param name="sAnnee">année du trimestre à contrôler</param>
		/// <param name="sTrim">trimestre à contrôler</param>
		/// <param name="sSignature">signature des fichiers références traités</param>
		/// <param name="sDossierSwg">répertoire des fichiers de sauvegarde fic_sec</param>
		public void RechFicCfg(string sAnnee, string sTrim, string sSignature, string sDossierSwg)
		{
			string[] sListFic;
			string sListFicTofind;
			// This order must match the fields CreerFicConfig joins with '|': FINESS, trimestre,
			// année, statut, type, SSR, long séjour, psy, signature, signature des références,
			// chemin du traitement.
			string[] sLstChampName = {"FINESS", "periode", "annee", "statut", "typetab", "ssr", "longsej", "psy", "signdata", "signref", "chemintrt"};
			string[] sTabParams;
			int i;

			// This matches the archive names CreerFicConfig produces, FINESS.annee.trim.zip. For
			// example, annee "A" and trim "T" give the pattern "*.A.T.zip".
			sListFicTofind = "*." + sAnnee + "." + sTrim + ".";
			sListFic = Directory.GetFiles(sDossierSwg, sListFicTofind + "zip");

			string sWksDir = PathApplication + ConfigurationSettings.AppSettings["WksDir"];
			string sNomFicCfg = PathApplication + ConfigurationSettings.AppSettings["Cfg"];

			if (sListFic.Length == 0)
			{
				throw new Exception("Aucun traitement ne correspond aux paramètres de la feuille d'extraction.");
			}

			foreach(string sFic in sListFic)
			{
				// Every archive is extracted into the same WksDir, which is reset first, so the
				// cfg file read below always comes from the current archive.
				this.VérifSignPd(PathApplication, sFic, sWksDir);

				if (!File.Exists(sNomFicCfg))
				{
					throw new NullReferenceException("Fichier '" + sNomFicCfg + "' inexistant");
				}

				FileStream fsCfg = new FileStream(sNomFicCfg, FileMode.Open);
				StreamReader srCfg = new StreamReader(fsCfg, Encoding.Default);
				string sLig = srCfg.ReadLine();
				sTabParams = sLig.Split('|');
				srCfg.Close();
				
				// teste si la configuration est cohérente
				if (sTabParams.Length != sLstChampName.Length)
				{
					throw new Exception("Paramètres du fichier de configuration invalides.");
				}
				
				// Index 8 is signdata in the field order above.
				if (sSignature == sTabParams[8])
				{
					this._ArrayParam=new string[sLstChampName.Length, 2];

					for(i=0; i<sLstChampName.Length; i++)
					{
						this._ArrayParam[i,0] = sLstChampName[i];
						this._ArrayParam[i,1] = sTabParams[i];
					}				
					// The first archive whose signature matches wins. Later candidates are not
					// examined.
					return;
				}
			}

			throw new Exception("Aucun traitement ne correspond aux paramètres de la feuille d'extraction.");
		}

		/// <summary>
		/// fonction d'importation de fichier des RSS définitifs
		/// </summary>
		/// <param name="sPathApplication">repertoire de l'application</param>
		/// <param name="sNomFic">nom de fichier</param>
		public void ImportRSSDef(string sPathApplication, string sNomFic)
		{
			// The work folder comes from the constructor path, not from sPathApplication.
			string sWks = this.PathApplication + ConfigurationSettings.AppSettings["WksDir"];
			string[] sTNomTable = new string[1];
			sTNomTable[0] = "T_DEF";
			string sPathFic = sWks + "rss_def.txt";
			string[] sNomFicRenom = new string[1];
			// This name must match the one SupprCfgFic writes, sPathFic + ".mod.txt".
			sNomFicRenom[0] = sPathFic + ".mod.txt";

			// Order matters: the archive is extracted, the header line is stripped into
			// rss_def.txt.mod.txt, and only that copy is imported with '|' as separator.
			if (!File.Exists(sNomFic))
			{
				throw new ArgumentException("Fichier introuvable", sNomFic);
			}

			//vérification de la signature du fichier : déchiffrement de signature
			this.VérifSignPd(sPathApplication, sNomFic, sWks);
			
			//copie du fichier sans sa ligne d'en-tête
			this.SupprCfgFic(sPathApplication, sPathFic);
			
			//importation en base de donnée DATIM
			this.ImportFicBDD(sPathApplication, sTNomTable, sNomFicRenom, "|");
		}

		public void CopieSwgToFic(string sPathApp, string sNomFicSwg)
		{
			string sPathFic = sPathApp + ConfigurationSettings.AppSettings["FicCfg"];
			string str="";
			
			StreamWriter fw = new StreamWriter(sPathFic, false, Encoding.Default);
			if (fw == null) 
			{
				fw.Close();
				throw new NullReferenceException("Fichier de sortie invalide");
			}

			str = sNomFicSwg;
			fw.WriteLine(str);

			fw.Close();
		}

		public void SupprCfgFic(string sPathApp, string sNomfic)
		{
			string sLig;

			// recopie le fichier sans sa première ligne
			StreamReader sr=new StreamReader(sNomfic, Encoding.Default);
			StreamWriter sw=new StreamWriter(sNomfic + ".mod.txt", false, Encoding.Default);

			try
			{
				// The first line is read and discarded. An empty or header-only file yields an
				// empty output file.
				sLig = sr.ReadLine();

				while((sLig = sr.ReadLine()) != null)
				{
					sw.WriteLine(sLig);
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Erreur lors du traitement du fichier de configuration : " + ex.Message);
			}
			finally
			{
				sr.Close();
				sw.Close();
			}
		}

		/// <summary>
		/// fonction de vérification des RSS
		/// </summary>
		/// <param name="sPathApp">répertoire de l'application</param>
		/// <param name="iColNumRSSInDef">position de la colonne numéro de RSS sur la table de référence</param>
		/// <param name="iColNumLigRSSInDef">position de la colonne numéro de ligne du RSS sur la table de référence</param>
		public void RechercheRSS(string sPathApp, int iColNumRSSInDef, int iColNumLigRSSInDef)
		{
			string sWksDir = sPathApp + ConfigurationSettings.AppSettings["WksDir"];
			string sNomFicCtl = sPathApp + ConfigurationSettings.AppSettings["RSSCtl"];
			
			string stat;
			string trim;
			string annee;
			string nomVarSign;
			string sNomVar;
			string sNumSeqQteech;
			
			nomVarSign="signdata";
			sNomVar="statut";
			sNumSeqQteech = "0";
			string sNomPeriode="periode";
			string sNomAn="annee";

			//recherche et génère le fichier de contrôle
			
			this.ReinitDir(sWksDir);
			
			if (sNomFicCtl == "" || sNomFicCtl == null)
			{
				throw new NullReferenceException("Fichier inexistant ou invalide");
			}

			// ouverture d'un fichier en écriture
			StreamWriter fw = new StreamWriter(sNomFicCtl, false, Encoding.Default);
			if (fw == null) 
				throw new NullReferenceException("Fichier de sortie invalide");

			DataTable dtFicDef;
			long iNbLigCtl;
			try
			{
				// The values are read from the configuration database under the constructor path,
				// not under sPathApp.
				string valeurSign = this.RechBDDParamByNom(PathApplication, nomVarSign);
				trim = this.RechBDDParamByNom(PathApplication, sNomPeriode);
				annee = this.RechBDDParamByNom(PathApplication, sNomAn);
				stat = this.RechBDDParamByNom(PathApplication, sNomVar);
				// Same header layout as in Export_RSS_Candidat: trimestre, année, statut, "0",
				// signature.
				fw.WriteLine(trim + annee + stat + sNumSeqQteech + valeurSign);

				dtFicDef = this.Recup_Fic_Def(PathApplication);
				iNbLigCtl = this.RemplirFicCtl(sPathApp, PathApplication, fw);
			}
			catch
			{
				fw.Close();
				File.Delete(sNomFicCtl);
				// On any failure the partial control file is deleted and the original exception is
				// rethrown unchanged.
				throw;
			}
			
			fw.Close();
			
			// si le remplissage a échoué
			if (iNbLigCtl == -1) 
				throw new Exception("Le remplissage du fichier ne s'est pas correctement déroulé.");
			
			// si le fichier résultat est vide
			if (iNbLigCtl == 0) 
			{
				File.Delete(sNomFicCtl);
                throw new Exception("Votre Fichier " + sNomFicCtl + " est vide.");
			}
			
			// si le fichier défnitif contient plus d'enregristrements que le fichier résultat.
			if (iNbLigCtl < dtFicDef.Rows.Count)
			{
				File.Delete(sNomFicCtl);
				throw new Exception("Le nombre d'enregistrements de votre fichier " + sNomFicCtl + " doit être supérieur ou égal à votre fichier d'entrée.");
			}
		}

		/// <summary>
		/// fonction permettant de récupérer les RSS définitifs dans une table pour les comparer avec ceux traités
		/// </summary>
		/// <param name="sPathApplication">le répertoire de l'application</param>
		/// <returns>la table contenant les RSS définitifs</returns>
		public DataTable Recup_Fic_Def(string sPathApplication)
		{
			string sBDD=sPathApplication + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;

			AccesBD oBDD = new AccesBD(connectString);

			string Req;
			
			//récupère les RSS définitifs pour la période à traiter
			string sTable="T_DEF";

			try
			{
				Req="SELECT * FROM " + sTable;
				DataTable dTable = oBDD.doREQ_SEL_DT(Req, sTable);

				//teste la validité du résultat de la requête passée en paramètre
				if (dTable == null) 
				{
					throw new NullReferenceException("Table inexistante");
				}

				//trier la table
				dTable.DefaultView.Sort = "NUMLIGRSS ASC";

				return dTable;
			}
			catch(Exception ex)
			{
				throw new ExecutionEngineException("Erreur d'éxécution : " + ex.Message);
			}
		}

		/// <summary>
		/// fonction permettant de récupérer les résultats du transcodage pour les comparer avec celles stockées dans la table de référence
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		/// <param name="sPathApplication">repertoire de l'application utilisé pour le répertoire de travail</param>
		/// <param name="fs">fichier de contrôle en écriture</param>
		/// <returns>renvoi le nombre d'enregistrements valides</returns>
		public long RemplirFicCtl(string sPathApp, string sPathApplication, StreamWriter fs)
		{
			string sWksIn = sPathApplication + ConfigurationSettings.AppSettings["WksIn"];
			string sPathFic;
			string str=null;
			long iNumLigFicIn = 0;
			long iNbLigEcrites = 0;
			
			string sBDD = sPathApp + ConfigurationSettings.AppSettings["bd"]; 
			string strCnx = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;

			if (fs == null) 
			{
				throw new NullReferenceException("fichier de sortie invalide");
			}

			//récupération du fichier des RSS transcodés
			sPathFic = this.RecupFicZip(sPathApp, "in", "*.rss.txt", sWksIn);
			//lecture
			StreamReader fichierIn = new StreamReader(sPathFic, Encoding.Default);
			
			OleDbConnection cnx = new OleDbConnection(strCnx);
			OleDbCommand cmd = new OleDbCommand();
			OleDbDataReader oT_def = null;
			StreamWriter fwTmp = null;

			try
			{
				long iNumDef = -1;
				cnx.Open();
  
				cmd.Connection = cnx;
				// The ORDER BY is required. The transcoded file is only read forward, so
				// definitive rows must come in ascending line order or later lines can no longer
				// be reached.
				cmd.CommandText = "SELECT * FROM T_DEF ORDER BY NUMLIGRSS ASC";
				oT_def = cmd.ExecuteReader();
				
				//on crée un fichier temporaire trié
				//supprimer un éventuel fichier précédent
				File.Delete(sWksIn + "\\ctl.tmp");
				fwTmp = new StreamWriter(sWksIn + "\\ctl.tmp", false, Encoding.Default);

				while (oT_def.Read())
				{
					iNumDef = System.Convert.ToInt64(oT_def["NUMLIGRSS"]);

					// This advances the reader until it reaches line NUMLIGRSS (lines count from
					// 1). If a T_DEF line number is already behind the current position, nothing
					// is read and the equality test below skips that row.
					while (iNumLigFicIn<iNumDef && (str = fichierIn.ReadLine()) != null)
					{
						iNumLigFicIn++;
					}

					//position à gauche du n° RSS dans le fichier de sortie transcodé par rapport au n° RSS.
					string sVersion = string.Empty;
					int iPosNumRss;

					if ((str != null) && (iNumLigFicIn == iNumDef))
					{
						// At least 115 characters are required before any fixed-position substring
						// is taken from the line.
						if (str.Length < 115)
						{
							throw new FormatException("Fichier de RSS invalide");
						}
						else
						{
							// The format version is characters 9 to 11. CalculPosRss turns it into
							// the start of the 7-character RSS number.
							sVersion = str.Substring(9, 3);
							iPosNumRss = this.CalculPosRss(sVersion);

							//teste si le rss dans le fichier de référence et fichier transcodé sont identiques
							if (oT_def["NUMRSS"].ToString() == str.Substring(iPosNumRss, 7))
							{
								// The padding widths fix the column offsets: 7 digits of
								// NUMSEQECH, then '|', then 9 of FINESS, then '|', so the line
								// number always starts at offset 18 and runs 10 characters.
								// trific_RSS_Ctl sorts on exactly these offsets, so changing a pad
								// width or the field order breaks the sort.
								fwTmp.WriteLine("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}", 
									oT_def["NUMSEQECH"].ToString().PadLeft(7, '0'), oT_def["FINESS"].ToString().PadLeft(9, '0'), 
									iNumLigFicIn.ToString().PadLeft(10, '0'), oT_def["NACT"].ToString(), oT_def["INTACT"].ToString(),
									oT_def["EFFACT"].ToString(), oT_def["EFFECH"].ToString(),
									oT_def["DATEDEB"].ToString(), oT_def["DATEFIN"].ToString().PadLeft(8, '0'), str);
								iNbLigEcrites++;

								// From here sVersion holds the RSS number of the matched row, not
								// a version.
								sVersion = oT_def["NUMRSS"].ToString();

								// Following lines with the same RSS number belong to the same
								// definitive row and are written with its values. The first
								// differing line stays in str, and iNumLigFicIn stays on it, so
								// the next T_DEF row can match that line without reading it again.
								while ((str = fichierIn.ReadLine()) != null)
								{
									iNumLigFicIn++;
									if (sVersion != str.Substring(iPosNumRss, 7))
									{
										//trigger line => quit
										break;
									}
									else
									{
										//rewrite line
										fwTmp.WriteLine("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}", 
											oT_def["NUMSEQECH"].ToString().PadLeft(7, '0'), oT_def["FINESS"].ToString().PadLeft(9, '0'), 
											iNumLigFicIn.ToString().PadLeft(10, '0'), oT_def["NACT"].ToString(), oT_def["INTACT"].ToString(),
											oT_def["EFFACT"].ToString(), oT_def["EFFECH"].ToString(),
											oT_def["DATEDEB"].ToString(), oT_def["DATEFIN"].ToString().PadLeft(8, '0'), str);
										iNbLigEcrites++;
									}
								}
							}
						}
					}
				}

				// The reader and writers are closed here and again in finally. Closing twice is
				// harmless, and the files must be closed before the sort reads ctl.tmp.
				fichierIn.Close();
				
				oT_def.Close();

				fwTmp.Close();

				//on tri le fichier par n° RSS
				this.trific_RSS_Ctl(sWksIn + "\\ctl.tmp", sWksIn + "\\ctl.tmp.srt");

				StreamReader srMod = new StreamReader(sWksIn + "\\ctl.tmp.srt", Encoding.Default);

				//on lit le fichier trié et on l'ecrit dans le fichier de sortie.
				fs.Write(srMod.ReadToEnd());

				srMod.Close();
				
				File.Delete(sWksIn + "\\ctl.tmp");
				File.Delete(sWksIn + "\\ctl.tmp.srt");

				return iNbLigEcrites;
			}
			catch (Exception ex)
			{
				// Only the message of the original exception is kept.
				throw new Exception("Erreur lors du remplissage du fichier de contrôle : " + ex.Message);
			}
			finally
			{
				fichierIn.Close();
				if (oT_def != null) oT_def.Close();
				if (fwTmp != null) fwTmp.Close();
				cmd.Dispose();
				cnx.Dispose();
			}
		}

		/// <summary>
		/// fonction qui trie le fichier de contrôle sur les RSS
		/// </summary>
		/// <param name="NomFic">nom du fichier désordonné</param>
		/// <param name="NomFicSrt">nom du fichier ordonné</param>
		private void trific_RSS_Ctl(string NomFic, string NomFicSrt) 
        {
			ulong Lu = 0; 
			ulong Ecrit = 0;
			string Fic_Tmp = NomFic + ".ssp";

			File.Delete(Fic_Tmp);
			File.Delete(NomFicSrt);
			
			// on crée le fichier .ssp de paramètres du tri.
			StreamWriter tri = new StreamWriter(Fic_Tmp, false, Encoding.Default);	

            tri.WriteLine("INPUTFILE(" + NomFic + ")");
            tri.WriteLine("OUTPUTFILE(" + NomFicSrt + ")");
            // Records are split on CR LF, the line end StreamWriter.WriteLine writes on Windows.
            tri.WriteLine("FILETYPE(DELIMITED," + '"' + "0x00" + '"' + " ," + '"' + "0x0D,0x0A" + '"' + ")");
            // First sort key: offset 0, length 7, which is the zero-padded NUMSEQECH written first
            // by RemplirFicCtl.
            tri.WriteLine("KEY(String,ASC,0,0,7)");
			// Second sort key: offset 18, length 10, which is the zero-padded line number. Zero
			// padding makes text order equal numeric order, e.g. "0000000009" sorts before
			// "0000000010".
			tri.WriteLine("KEY(String,ASC,0,18,10)");
            tri.Close();

			CTrier oTri = new CTrier();			
            oTri.LanceTri(Fic_Tmp, out Lu, out Ecrit);
			
			// suppression du fic.ssp
            File.Delete(Fic_Tmp);
		}

		/// <summary>
		/// fonction de comparaison des RSS avec la table en base de données mémoire du transcodage
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		/// <param name="sNumRss">numéro de RSS à comparer</param>
		/// <returns>table des numéros de ligne trouvés</returns>
		private DataTable RechercheRSSInTra(string sPathApp, string sNumRss)
		{
			string sBDD = sPathApp + ConfigurationSettings.AppSettings["bd"]; 
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;
			AccesBD oBDD = new AccesBD(connectString);

			
			string sReq= "SELECT DISTINCT T_TRA.NUMLIGRSS FROM T_DEF, T_TRA WHERE T_DEF.NUMRSS = T_TRA.NUMRSS AND T_TRA.NUMRSS = '" + this.EchapperValeurSql(sNumRss) + "'";

			DataTable oDtExtract = oBDD.doREQ_SEL_DT(sReq, "T_CTL");
			return oDtExtract;
		}

		/// <summary>
		/// calcul de la position du de RSS dans le fichier de sortie par rapport à sa version
		/// </summary>
		/// <param name="sVersion">la version du RSS</param>
		/// <returns>la valeur de la position</returns>
		public int CalculPosRss(string sVersion)
		{

			switch(sVersion)
			{
				// Versions 107 and 108 put the RSS number at offset 24, versions 109 to 112 at
				// offset 27. Any other version throws.
				case "107":
				case "108":
					//107 ou 108
					return 24;

				case "109":
				case "110":
				case "111":
				case "112":
					//109 à 112
					return 27;
				default:
					throw new ArgumentException("Version de Format non prise en charge ou incorrecte", sVersion);
			}
		}

		/// <summary>
		/// fonction qui prépare les RSS définitifs pour l'affichage.
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		/// <returns>DataTable contenant les informations à afficher</returns>
		public DataTable Recup_Fic_Ctl_Aff(string sPathApp)
		{
			string sBDD=sPathApp + ConfigurationSettings.AppSettings["bd"];
			string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDD;

			AccesBD oBDD = new AccesBD(connectString);

			string Req;
			
			//récupère les RSS définitifs pour la période à traiter
			string sTable="T_DEF";

			try
			{
				Req="SELECT DISTINCT FEUIL_EXTR.typactiv, T_DEF.NACT, T_DEF.NUMRSS FROM FEUIL_EXTR RIGHT JOIN T_DEF ON Cstr(FEUIL_EXTR.noactiv) = T_DEF.NACT ORDER BY FEUIL_EXTR.typactiv, T_DEF.NACT, T_DEF.NUMRSS";
				
				
				DataTable dTable = oBDD.doREQ_SEL_DT(Req, sTable);

				//teste la validité du résultat de la requête passée en paramètre
				if (dTable == null) 
				{
					throw new Exception("Table inexistante");
				}

				return dTable;
			}
			catch(Exception ex)
			{
				throw new Exception("Erreur d'éxécution : " + ex.Message);
			}
		}

		/// <summary>
		/// Création du fichier XML pour apparaître dans l'application
		/// </summary>
		/// <param name="tListdTable">liste des tables à écrire</param>
		/// <param name="sFileName">nom du fichier XML</param>
		/// <param name="sNomXsl">feuille de style associée, facultative</param>
		public void CreaFicDatatableToXml(DataTable[] tListdTable, string sFileName, string sNomXsl)
		{
			FileInfo oFileInfo = new FileInfo(@sFileName);
			// The writer encoding matches the encoding declared in the XML header.
			StreamWriter sw = new StreamWriter(oFileInfo.FullName, false, Encoding.GetEncoding("ISO-8859-1"));
			
			sw.WriteLine("<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "ISO-8859-1" + '"' + "?>");

			if (sNomXsl != null)
			{
				sw.WriteLine("<?xml:stylesheet href=" + '"' + sNomXsl + '"' + " type=" + '"' + "text/xsl" + '"' + "?>");
			}

			sw.WriteLine("<List>");

			foreach (DataTable dt in tListdTable)
			{
				// Each table must belong to a DataSet. The whole DataSet is written, so a DataSet
				// holding several of the listed tables is written once per table.
				sw.Write(dt.DataSet.GetXml());
				sw.WriteLine("");
			}
			sw.WriteLine("</List>");
			sw.Close();
		}

		/// <summary>
		/// écrit les résultats de la fonction de comparaison dans le fichier de contrôle au format TEXTE
		/// </summary>
		/// <param name="sPathApp">repertoire de l'application</param>
		/// <param name="dTable">table des RSS à écrire</param>
		/// <param name="sFileName">nom du fichier de contrôle</param>
		/// <returns>nombre de lignes écrites</returns>
		public long Aff_Fic_Ctl(string sPathApp, DataTable dTable, string sFileName)
		{
			
			string delimiter = "|";

			long iNumLigCsv = -1;
			StreamWriter fs;
			string str = "";

			if (dTable == null) 
				throw new ArgumentNullException("dTable", "Aucune table n'a été trouvée");

			// ouverture d'un fichier en écriture
			fs = new StreamWriter(sFileName, false, Encoding.Default);
			if (fs == null) 
			{
				fs.Close();
				throw new NullReferenceException("Fichier de sortie invalide");
			}

			this.CartoucheCtl(sPathApp, fs);

			fs.WriteLine("");

			iNumLigCsv = 0;
			
			for (int i = 0; i < dTable.Rows.Count; i++)
			{
				DataRow dRow = dTable.Rows[i];

				for (int j=0; j < dTable.Columns.Count; j++)
				{
					if (j != 0)
					{
						str += delimiter;
					}
					// The third column is the RSS number, padded to 7 characters and quoted, as
					// the control file header states. For example, "12345" becomes "\"12345  \"".
					if (j == 2)
					{
						str += "\"";
						str += dRow[j].ToString().PadRight(7);
						str += "\"";
					}
					else
					{
						str += dRow[j].ToString();
					}
				}

				fs.WriteLine(str);
				iNumLigCsv ++;
				str = "";
			}

			// si le fichier résultat est vide
			if (iNumLigCsv == 0) 
			{
				fs.Close();
				File.Delete(sFileName);
				throw new Exception("Fichier vide");
			}			
			
			fs.Close();
			
			// si le remplissage a échoué
			if (iNumLigCsv == -1) 
				throw new Exception("Le remplissage du fichier ne s'est pas correctement déroulé.");
			
			// si le fichier résultat est vide
			if (iNumLigCsv == 0) 
			{
				File.Delete(sFileName);
				throw new Exception("Votre Fichier " + sFileName + " est vide.");
			}
			
			// si le fichier défnitif contient plus d'enregristrements que le fichier résultat.
			if (iNumLigCsv < dTable.Rows.Count)
			{
				File.Delete(sFileName);
				throw new Exception("Le nombre d'enregistrements de votre fichier " + sFileName + " doit être supérieur ou égal à votre fichier d'entrée.");
			}

			return iNumLigCsv;
		}

		#region Affichage des cartouches dans les fichiers comptes rendus
		/// <summary>
		/// renvoi les informations de finess, de trimestre et d'année sous forme d'une chaine de caractère.
		/// </summary>
		/// <param name="sPathApplication">répertoire de l'application</param>
		/// <returns>informations de finess, de trimestre et d'année</returns>
		public string CartoucheGenerale(string sPathApplication)
		{
			string sNomVarFiness="FINESS";
			string sNomVarPeriode="periode";
			string sNomVarAnnee="annee";
			string sFiness="?";
			string sAnnee="?";
			string sPeriode="?";
			string sEnTeteFic="";
			
			sFiness=this.RechBDDParamByNom(PathApplication, sNomVarFiness);
			sPeriode=this.RechBDDParamByNom(PathApplication, sNomVarPeriode);
			sAnnee=this.RechBDDParamByNom(PathApplication, sNomVarAnnee);
			
			sEnTeteFic= sEnTeteFic  + System.Environment.NewLine;
			sEnTeteFic= sEnTeteFic + "---------------------------------------------------------------------------------------" + System.Environment.NewLine;
			sEnTeteFic= sEnTeteFic + "                                                          " + System.Environment.NewLine;
			sEnTeteFic= sEnTeteFic + Application.ProductName + " " + Application.ProductVersion.Substring(0, 5) + System.Environment.NewLine;
			sEnTeteFic= sEnTeteFic + "FINESS : " + sFiness + System.Environment.NewLine;
			sEnTeteFic= sEnTeteFic + "PERIODE TRAITEE : Trimestre " + sPeriode + " de l'année " + sAnnee + System.Environment.NewLine;
			sEnTeteFic= sEnTeteFic + "DATE OPERATION : " + DateTime.Now.ToString() + System.Environment.NewLine;
			sEnTeteFic= sEnTeteFic + "                                                          " + System.Environment.NewLine;
			
			return sEnTeteFic;
		}

		/// <summary>
		/// Affichage du cartouche dans le fichier de contrôle.
		/// </summary>
		/// <param name="sPathApplication">répertoire de l'application</param>
		/// <param name="fs">fichier de contrôle en écriture</param>
		public void CartoucheCtl(string sPathApplication, StreamWriter fs)
		{
			fs.WriteLine("---------------------------------------------------------------------------------------" + System.Environment.NewLine);
			fs.WriteLine(this.InfosAffichageParam());
			fs.WriteLine("DESCRIPTION FORMAT : ");
			fs.WriteLine("	Type d'activité|N° d'activité|N° RSS");
			fs.WriteLine("REMARQUE : le n° RSS est sur 7 caractères espaces compris.");
			fs.WriteLine("                                                          ");
			fs.WriteLine("Valeurs possibles pour le type d'activité :");
			fs.WriteLine("	* 1 : correspond à un RSA avec un n° d'activité 99");
			fs.WriteLine("	* 2 : correspond à un Test DATIM avec un n° d'activité défini par le contrôleur");
			fs.WriteLine("	* 3 : correspond à une requête libre avec un n° d'activité défini par le contrôleur");
			fs.WriteLine("	* 4 : correspond à un RSS avec un n° d'activité 98");
			fs.WriteLine("                                                          ");
			fs.WriteLine("---------------------------------------------------------------------------------------");
			fs.WriteLine("                                                          ");
		}

		/// <summary>
		/// Affichage du cartouche dans le fichier résultat.
		/// </summary>
		/// <param name="sPathApplication">répertoire de l'application</param>
		/// <param name="fs">fichier résultat en écriture</param>
		public void CartoucheRes(string sPathApplication, StreamWriter fs)
		{
			fs.WriteLine("---------------------------------------------------------------------------------------" + System.Environment.NewLine);
			fs.WriteLine(this.InfosAffichageParam());
			fs.WriteLine("DESCRIPTION FORMAT : ");
			fs.WriteLine("	N° d'activité|Libellé de l'activité|Effectif calculé par e_PMSI(sans suppression de doublons)|Effectif calculé par LEDDA sans suppression de doublons|Effectif calculé par LEDDA après suppression des doublons");
			fs.WriteLine("                                                          ");
			fs.WriteLine("---------------------------------------------------------------------------------------------------------------------------------------------------------------------------------");
			fs.WriteLine("                                                          ");
		}

		#endregion

		/// <summary>
		/// renvoi les paramètres utilisés par l'application
		/// </summary>
		/// <returns>objet contenant les valeurs des paramètres</returns>
		public LEDDAParams InfosParam()
		{
			LEDDAParams oParams = new LEDDAParams();

			// Reading ArrayParam throws if no parameters were loaded.
			for(int i=0; i<this.ArrayParam.GetLength(0); i++)
			{
				// Names without a case, such as signdata or chemintrt, are ignored.
				switch(this.ArrayParam[i,0])
				{
					case "annee":
						oParams.Annee = this.ArrayParam[i,1];
						break;

					case "periode":
						oParams.Trimestre = this.ArrayParam[i,1];
						break;

					case "FINESS":
						oParams.Finess = this.ArrayParam[i,1];
						break;
						
					case "statut":
						oParams.Statut = this.ArrayParam[i,1];
						break;

					case "typetab":
						oParams.TypEtab = this.ArrayParam[i,1];
						break;

					case "ssr":
						oParams.SSR = this.ArrayParam[i,1];
						break;

					case "longsej":
						oParams.LongSej = this.ArrayParam[i,1];
						break;

					case "psy":
						oParams.Psy = this.ArrayParam[i,1];
						break;

					case "signref":
						oParams.SignRef = this.ArrayParam[i,1];
						break;

				}
			}

			if (oParams.Trimestre == "" || oParams.Annee == "") 
			{
				oParams.Periode = "Inconnue";
			}
			else
			{
				oParams.Periode = oParams.Trimestre + "e trimestre " + oParams.Annee;
			}
			
			if (oParams.Finess == "")
			{
				oParams.Finess = "Inconnu";
			}
			
			oParams.Service = this.ServiceDeCodeToVal(oParams.SSR, oParams.Psy, oParams.LongSej);

			if (oParams.SignRef == "")
			{
				oParams.SignRef = "Inconnue";
			}

			return oParams;
		}

		/// <summary>
		/// vient compléter le cartouche de l'application avec les paramètres chargés
		/// </summary>
		/// <returns>texte des paramètres à afficher</returns>
		public string InfosAffichageParam()
		{
			string sRet = "";
			LEDDAParams oParams = this.InfosParam();

			sRet += "**********************************************************" + System.Environment.NewLine;
			sRet += "Date du traitement : " + DateTime.Now.ToString() + System.Environment.NewLine;
			sRet += "**********************************************************" + System.Environment.NewLine;
			sRet += "Période de traitement : " + oParams.Periode + System.Environment.NewLine;
			sRet += "Finess de l'établissement : " + oParams.Finess + System.Environment.NewLine;
			sRet += "Statut de l'établissement : " + this.StatutCodeToVal(oParams.Statut) + System.Environment.NewLine;
			sRet += "Type d'établissement : " + this.TypEtabCodeToVal(oParams.TypEtab) + System.Environment.NewLine;

			if(oParams.Service != "")
			{
				sRet += "Présence du (ou des) service(s) de " + oParams.Service + System.Environment.NewLine;
			}

			sRet += "Signature des références : " + oParams.SignRef + System.Environment.NewLine;

			return sRet;
		}

		/// <summary>
		/// renvoi les infos concernant les paramètres installés dans la configuration dans une table
		/// </summary>
		/// <returns>DataTable contenant les couples de nom et valeurs des paramètres installés</returns>
		public DataTable ParamToTable()
		{
			LEDDAParams oParams = this.InfosParam();

			DataTable ParamTable = new DataTable("Param");
			DataColumn dc;
			DataRow drParam;
	
			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Libelle";
			ParamTable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Valeur";
			ParamTable.Columns.Add(dc);

			DataSet ParamDataSet = new DataSet("ParamDataSet");
			ParamDataSet.Tables.Add(ParamTable);

			drParam = ParamTable.NewRow();
			drParam["Libelle"] = "Date du traitement";
			drParam["Valeur"] = DateTime.Now.ToString();
			ParamTable.Rows.Add(drParam);

			drParam = ParamTable.NewRow();
			drParam["Libelle"] = "Période de traitement";
			drParam["Valeur"] = oParams.Periode;
			ParamTable.Rows.Add(drParam);

			drParam = ParamTable.NewRow();
			drParam["Libelle"] = "Finess de l'établissement";
			drParam["Valeur"] = oParams.Finess;
			ParamTable.Rows.Add(drParam);

			drParam = ParamTable.NewRow();
			drParam["Libelle"] = "Statut de l'établissement";
			drParam["Valeur"] = this.StatutCodeToVal(oParams.Statut);
			ParamTable.Rows.Add(drParam);

			drParam = ParamTable.NewRow();
			drParam["Libelle"] = "Type d'établissement";
			drParam["Valeur"] = this.TypEtabCodeToVal(oParams.TypEtab);
			ParamTable.Rows.Add(drParam);

			if(oParams.Service != "")
			{
				drParam = ParamTable.NewRow();
				drParam["Libelle"] = "Présence du (ou des) service(s) de ";
				drParam["Valeur"] = oParams.Service;
				ParamTable.Rows.Add(drParam);
			}

			drParam = ParamTable.NewRow();
			drParam["Libelle"] = "Signature des références";
			drParam["Valeur"] = oParams.SignRef;
			ParamTable.Rows.Add(drParam);

			return ParamTable;
		}

		#endregion
	}
}
