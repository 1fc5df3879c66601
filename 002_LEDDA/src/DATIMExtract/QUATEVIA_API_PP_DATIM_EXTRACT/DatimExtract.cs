using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using CS_Script;
using QUATEVIA.API.PP.MCO.DATIM;
using ExtractDatim;
using QUATEVIA.API.PP.UTILS.BD;
using System.IO;
using System.Text;
using System.Configuration;
using QUATEVIA.API.PP.UTILS.Wrapper;

#region QUATEVIA - Service de la Production - API
namespace QUATEVIA.API.PP.DATIM.EXTRACT
{
    #region Class DatimExtract
    /// <summary>
    /// class DatimExtract 
    /// </summary>
    internal class DatimExtract
    {
        #region Methodes Privees
        /// <summary>
        /// GetRulesString
        /// </summary>
        /// <param name="asTabRegles"></param>
        /// <param name="sConnStr"></param>
        private string GetRulesString(string asTabRegles, string sConnStr)
        {
            // DECLARATION
            // RETURN
            StringBuilder sbRetour = new StringBuilder("");
            //
            sbRetour.Append("using System;\n");
            sbRetour.Append("using System.IO;\n");
            sbRetour.Append("using System.Configuration;\n");
            sbRetour.Append("using QUATEVIA.API.PP.MCO.DATIM;\n");
            sbRetour.Append("using QUATEVIA.API.PP.UTILS.BD;\n");

            //
            sbRetour.Append("class DATIMRules\n");
            sbRetour.Append("{\n");
            // This parameter list must match, in order, the arguments CS_Script.ExecuteSource
            // receives in tt_FeuillExtract: connection string, iTypEtab, then the SSR, LS and PSY
            // flags.
            sbRetour.Append("public void Main(string sConnStr,int iTypEtab,bool bPreSSR,bool bPreLS,bool bPrePSY)\n");
            sbRetour.Append("{\n");
            // Initialisation des objets
            sbRetour.Append("//INITIALISATIONS\n");
            // sConnStr is pasted inside a verbatim string literal, so a double quote in it would
            // end the literal and the generated source would not compile.
            sbRetour.Append("DATIMEngine oDE=new DATIMEngine(@\"" + sConnStr + "\",iTypEtab);\n");
            sbRetour.Append("AccesBD oACBD=new AccesBD(@\"" + sConnStr + "\");\n");

            // COMPLETION LES DP NULLS PLUS TARD
            sbRetour.Append("oACBD.doREQ_ACT(@\"UPDATE T_RSA SET DP='      '  WHERE DP IS NULL\");\n");

            // INDEX - PERFORMANCES
            sbRetour.Append("oACBD.doREQ_ACT(@\"CREATE INDEX idxGHM ON T_RSA(GHMGENRSA)\");\n");
            // init_tt issues these same index statements; neither place checks the result, so the
            // script goes on whichever runs second.
            sbRetour.Append("oACBD.doREQ_ACT(@\"CREATE INDEX idxDP ON T_RSA(DP) WITH IGNORE NULL\");\n");
            sbRetour.Append("oACBD.doREQ_ACT(@\"CREATE INDEX idxDR ON T_RSA(DR) WITH IGNORE NULL\");\n");
            sbRetour.Append("oACBD.doREQ_ACT(@\"CREATE INDEX idxDAS ON T_DAS(DAS)\");\n");

            // PRELEVEMENT 
            // -------------------------------
            // ABSENCE DES PRELEVEMENTS
            sbRetour.Append("//Absence de SSR, LS, PSY\n");
            sbRetour.Append("string sAbsSSR, sAbsLS, sAbsPSY;\n");
            // Rule text appended below can read sAbsSSR, sAbsLS and sAbsPSY as the text "true" or
            // "false"; each is "false" only when the matching bPre flag is set.
            sbRetour.Append("sAbsSSR=sAbsLS=sAbsPSY=\"true\";\n");
            sbRetour.Append("if (bPreSSR)\n");
            sbRetour.Append("  sAbsSSR=\"false\";\n");
            sbRetour.Append("if (bPreLS)\n");
            sbRetour.Append("  sAbsLS=\"false\";\n");
            sbRetour.Append("if (bPrePSY)\n");
            sbRetour.Append("  sAbsPSY=\"false\";\n");

            // EFFECTIF
            // -------------------------------
            sbRetour.Append("//Nombre de RSA\n");
            // A count of zero becomes "1." so a ratio built on this denominator never divides by
            // zero; the trailing dot makes the value a decimal literal, e.g. 250 rows gives
            // "250.".
            sbRetour.Append("int iNbRSA=Convert.ToInt32(oACBD.doREQ_SEL(\"SELECT COUNT(T_RSA.NOBS) FROM T_RSA\"));\n");
            sbRetour.Append("string sNbRSA=\"\";\n");
            sbRetour.Append("if (iNbRSA==0)\n");
            sbRetour.Append("  sNbRSA=\"1.\";\n");
            sbRetour.Append("else\n");
            sbRetour.Append("  sNbRSA=iNbRSA.ToString()+\".\";\n");



            //Ajout 28/02/2007 EFF(H243890;F243890)
            sbRetour.Append("//Effectif hors 24/28/90\n");
            // Same rule as sNbRSA, counting only rows whose GHMGENRSA does not start with '24',
            // '28' or '90'.
            sbRetour.Append("int iDenomH242890=Convert.ToInt32(oACBD.doREQ_SEL(\"SELECT COUNT(T_RSA.NOBS) FROM T_RSA WHERE (LEFT(T_RSA.GHMGENRSA,2) NOT IN ('24','28','90'))\"));\n");
            sbRetour.Append("string sDenomH242890=\"\";\n");
            sbRetour.Append("if (iDenomH242890==0)\n");
            sbRetour.Append("  sDenomH242890=\"1.\";\n");
            sbRetour.Append("else\n");
            sbRetour.Append("  sDenomH242890=iDenomH242890.ToString()+\".\";\n");

            // TEST LIST
            sbRetour.Append("//LES TESTS \n");
            sbRetour.Append("//-------------------------------------------\n");
            // asTabRegles becomes the body of Main verbatim. It must be valid C# statements and
            // may use oDE, oACBD and the sAbs, sNb and sDenom variables declared above.
            sbRetour.Append(asTabRegles);
            // LA SEPARATION '}' est NECESSAIRE CAR PICE CODE DANS UN TABLEAU
            sbRetour.Append("\n");
            // FIN METHODE
            sbRetour.Append(" }\n");
            // FIN CLASSE DATIMRules
            sbRetour.Append("}\n");

            // RETOUR
            return sbRetour.ToString();

        }

        /// <summary>
        /// Importer les resultats RSA 210, 211, 213 en base
        /// </summary>
        /// <param name="sNomFicRSA"></param>
        /// <param name="iYear"></param>
        /// <param name="sConnStr"></param>
        /// <param name="sRepTrav"></param>
        /// <returns></returns>
        public bool import_RSA(string sNomFicRSA, int iYear, string sConnStr, string sRepTrav)
        {
            // VAR
            DataLoader _dlDataLoader = new DataLoader(sConnStr, sRepTrav);
            string sCodeRsa;

            // PICK
            switch (iYear)
            {
                //Pour 2004/2005 on utilise les formats 210/211
                case 2004:
                    // Only 2004 and 2005 select an older format; 2006 and every other year,
                    // including unknown ones, fall back to 213.
                    sCodeRsa = "210";
                    break;
                case 2005:
                    sCodeRsa = "211";
                    break;
                //Pour 2006 on utilise le format 213
                case 2006:
                    sCodeRsa = "213";
                    break;
                //Par défaut 213
                default:
                    sCodeRsa = "213";
                    break;
            }

            // RETOUR
            return _dlDataLoader.ImporterFicExt(sNomFicRSA, sCodeRsa, 1);
        }


        /// <summary>
        /// Initialisation des tables Traitement
        /// </summary>
        /// <param name="sRepTrav"></param>
        /// <param name="sConnStr"></param>
        /// <param name="sFeuillExtract"></param>
        /// <param name="sNomFicRSA"></param>
        /// <returns>0 si OK, code d'erreur sinon</returns>
        /// <remarks>
        /// FEUIL_EXTR
        /// T_RSA
        /// T_TRA
        /// </remarks>
        private int init_tt(string sRepTrav, string sConnStr, string sFeuillExtract, string sNomFicRSA, int iYear)
        {
            // INITIALISATION BASE
            AccesBD _abADO = new AccesBD(sConnStr);
            // The DROP result is ignored, so a missing table on first run is not an error; only a
            // failed CREATE returns 1.
            _abADO.doREQ_ACT("DROP TABLE FEUIL_EXTR");
            if (!_abADO.doREQ_ACT("CREATE TABLE FEUIL_EXTR (signref TEXT(32),signdata TEXT(32),CPT SmallInt,FINESS TEXT(9),annee SmallInt,periode SmallInt, noactiv SmallInt,typactiv SmallInt,effactiv DOUBLE,libactiv TEXT(255),infoactiv MEMO)"))
            {
                // RETOUR
                return 1;
            }

            // EXPORT CHAINE VERS XML FILE 
            try
            {
                // The sheet is rewritten on every run with the system ANSI code page; ReadXml
                // decodes it from the XML declaration, so non-ASCII text survives only if the two
                // agree.
                File.Delete(sRepTrav + @"\wks\feuil_extr.xml");
                using (StreamWriter swSortie = new StreamWriter(sRepTrav + @"\wks\feuil_extr.xml", false, Encoding.Default))
                {
                    swSortie.WriteLine(sFeuillExtract);
                }
            }
            catch
            {
                // RETOUR
                return 2;
            }

            // INITIALISATION VARIABLES - IMPORT / FUSION
            DataSet dsDATIM = new DataSet();
            DataSet dsDATIMExtract = new DataSet();
            // cnInsert is never opened here; Fill and Update open and close their connections
            // themselves.
            OleDbConnection cnInsert = new OleDbConnection(sConnStr);
            OleDbDataAdapter adDATIM = new OleDbDataAdapter("SELECT * FROM FEUIL_EXTR ORDER BY CPT", sConnStr);
            // OleDb binds parameters by position, not by name, so the Parameters.Add calls must
            // follow the VALUES list order.
            OleDbCommand cmInsert = new OleDbCommand("INSERT INTO FEUIL_EXTR (signref,signdata,CPT,FINESS,annee,periode,noactiv,typactiv,effactiv,libactiv,infoactiv) VALUES (@signref,@signdata,@CPT,@FINESS,@annee,@periode,@noactiv,@typactiv,@effactiv,@libactiv,@infoactiv)", cnInsert);
            // The XSD is read before the data so column types come from the schema rather than
            // being inferred as strings. The table was just recreated, so Fill returns no rows and
            // every merged row is inserted by Update. Return codes: 2 is a write failure, 3 is any
            // exception in this block, and 4 is a failed RSA import.
            try
            {
                // LOAD SCHEMA
                dsDATIMExtract.ReadXmlSchema(sRepTrav + @"\sys\sch\feuil_extr.xsd");
                // LOAD CONTENT
                dsDATIMExtract.ReadXml(sRepTrav + @"\wks\feuil_extr.xml");

                // CHARGER LE DATASET DATIM AVEC LE CONTENU DE LA TABLE LOCALE
                adDATIM.Fill(dsDATIM, "FEUIL_EXTR");

                // CREATION DES CHAMPS METHODE
                cmInsert.Parameters.Add("@signref", OleDbType.VarChar, 32, "signref");
                cmInsert.Parameters.Add("@signdata", OleDbType.VarChar, 32, "signdata");
                cmInsert.Parameters.Add("@CPT", OleDbType.SmallInt, 0, "CPT");
                cmInsert.Parameters.Add("@FINESS", OleDbType.VarChar, 9, "FINESS");
                cmInsert.Parameters.Add("@annee", OleDbType.SmallInt, 0, "annee");
                cmInsert.Parameters.Add("@periode", OleDbType.SmallInt, 0, "periode");
                cmInsert.Parameters.Add("@noactiv", OleDbType.SmallInt, 0, "noactiv");
                cmInsert.Parameters.Add("@typactiv", OleDbType.SmallInt, 0, "typactiv");
                cmInsert.Parameters.Add("@effactiv", OleDbType.Double, 0, "effactiv");
                cmInsert.Parameters.Add("@libactiv", OleDbType.VarChar, 255, "libactiv");
                cmInsert.Parameters.Add("@infoactiv", OleDbType.LongVarChar, 65535, "infoactiv");
                // SET INSERTCOMMAND
                adDATIM.InsertCommand = cmInsert;

                // IMPORTER LE CONTENT XML VERS LE DATASET DATIM
                dsDATIM.Merge(dsDATIMExtract);

                // MAJ DE LA TABLE LOCALE AVEC LE CONTENU DU DATASET DATIM
                adDATIM.Update(dsDATIM, "FEUIL_EXTR");
                // The RSA file is imported only when at least one sheet row has typactiv 1 to 4,
                // the codes tt_FeuillExtract handles; otherwise 0 is returned and T_RSA is left as
                // it was.
                dsDATIM.AcceptChanges();

                // RECHERCHE DES CODES VALIDES
                int iNbCodeVal = Convert.ToInt32(_abADO.doREQ_SEL("SELECT COUNT(*) FROM FEUIL_EXTR WHERE (((FEUIL_EXTR.TYPACTIV) IN (1,2,3,4)))"));
                // SI CODES VALIDES -> INIT T_RSA T_ACT T_DIA
                if (iNbCodeVal > 0)
                {
                    // INIT RSA
                    if (!this.import_RSA(sNomFicRSA, iYear, sConnStr, sRepTrav))
                    {
                        // RETOUR
                        return 4;
                    }

                    // INIT ACT
                    // INDEX
                    _abADO.doREQ_ACT("CREATE INDEX idxNOBSRSA ON T_RSA(NOBS)");
                    // The NOBS indexes are built only after import_RSA has filled the tables.
                    // Their results are not checked, so an index that already exists does not stop
                    // the import.
                    _abADO.doREQ_ACT("CREATE INDEX idxNOBSDIA ON T_DIA(NOBS)");
                    _abADO.doREQ_ACT("CREATE INDEX idxNOBSACT ON T_ACT(NOBS)");
					
					// COMPLETION LES DP NULLS PLUS TARD
		            _abADO.doREQ_ACT("UPDATE T_RSA SET DP='      '  WHERE DP IS NULL");

					// INDEX - PERFORMANCES
		            _abADO.doREQ_ACT("CREATE INDEX idxGHM ON T_RSA(GHMGENRSA)");
		            // The generated rules script repeats these statements; neither place checks
		            // the outcome.
		            _abADO.doREQ_ACT("CREATE INDEX idxDP ON T_RSA(DP) WITH IGNORE NULL");
		            _abADO.doREQ_ACT("CREATE INDEX idxDR ON T_RSA(DR) WITH IGNORE NULL");
		            _abADO.doREQ_ACT("CREATE INDEX idxDAS ON T_DAS(DAS)");
		            _abADO.doREQ_ACT("CREATE INDEX idxCODACT ON T_ACT(CODACT)");
                }

                // RETOUR
                return 0;

            }
            catch
            {
                // RETOUR
                return 3;
            }
            finally
            {
                // CLOSE
                dsDATIMExtract.Dispose();
                // This cleanup runs on every exit path, including returns 0 and 4 from inside the
                // try.
                dsDATIM.Dispose();
                cmInsert.Dispose();
                adDATIM.Dispose();
                cnInsert.Dispose();
            }
        }


        /// <summary>
        /// Init Traitement
        /// </summary>
        /// <returns>False si pb</returns>
        private bool InitTraitement(string sConnStr, string RefDirectory, out string refSign, int iStatut, int iYear, int iPeriod)
        {
            // VAR
            string refFile = RefDirectory;
            // The out parameter is assigned before the try, so a failure in the import still
            // returns an empty signature.
            refSign = string.Empty;
            int iValidPeriod = iPeriod;
            if (iPeriod == 0)
            {
                // Period 0 is treated as 4, both in the file name and in the VERCLASSIF filter.
                // For example, iStatut 1, year 2006 and period 0 give
                // RefDirectory\refctlpub2006T4.zip; any iStatut other than 1 selects refctlpriv.
                iValidPeriod = 4;
            }


            // SELECTION DU REFERENTIEL - AYNONYME DANS LA CLASS
            if (iStatut == 1)
            {
                // PUBLIC
                refFile += @"\refctlpub";
            }
            else
            {
                // PRIVE
                refFile += @"\refctlpriv";
            }

            // CONSTR NOM FIC REF
            refFile = refFile + iYear.ToString() + "T" + iValidPeriod.ToString() + ".zip";

            // INITIALISATION - OBJ REFDATIM
            RefDATIM refDATIM = new RefDATIM();
            try
            {
                // REFDATIM
                refDATIM.ConnectionString = sConnStr;
                refDATIM.FileName = refFile;// fichier à importer
                refDATIM.ReferenceDir = RefDirectory;// nom du repertoire de travail/

                // Any exception here or in the deletes below makes the method return false, which
                // tt_FeuillExtract turns into code 7.
                refDATIM.ImporterKitRef();

                // INIT REF
                refSign = refDATIM.ReferenceSign;


                // DELETE
                AccesBD _abADO = new AccesBD(sConnStr);
                // T_RSA must be purged first: the next three statements then remove the ACT, DIA
                // and VAR rows whose NOBS no longer matches any RSA, which is what the left join
                // with a null FINESS detects.
                _abADO.doREQ_ACT("DELETE * FROM T_RSA WHERE VERCGENRSA NOT IN (SELECT VERCLASSIF FROM VERCLASSIF WHERE NOPERIODE=" + iValidPeriod.ToString() + ")");
                _abADO.doREQ_ACT("DELETE * FROM T_ACT WHERE NOBS IN (SELECT T_ACT.NOBS FROM T_ACT LEFT JOIN T_RSA ON T_ACT.NOBS = T_RSA.NOBS WHERE (((T_RSA.FINESS) Is Null)))");
                _abADO.doREQ_ACT("DELETE * FROM T_DIA WHERE NOBS IN (SELECT T_DIA.NOBS FROM T_DIA LEFT JOIN T_RSA ON T_DIA.NOBS = T_RSA.NOBS WHERE (((T_RSA.FINESS) Is Null)))");
                _abADO.doREQ_ACT("DELETE * FROM T_VAR WHERE NOBS IN (SELECT T_VAR.NOBS FROM T_VAR LEFT JOIN T_RSA ON T_VAR.NOBS = T_RSA.NOBS WHERE (((T_RSA.FINESS) Is Null)))");
                // RETOUR
                return true;
            }
            catch
            {
                // RETOUR
                return false;
            }
        }


        /// <summary> 
        /// Remplaçant l'init_tt des extraits
        /// </summary>
        /// <param name="sConnStr"></param>
        private void init_tt_doub(string sConnStr)
        {
            try
            {
                // MAKE REQUEST
                AccesBD _abADO = new AccesBD(sConnStr);
                _abADO.doREQ_ACT("DROP TABLE ACTIV_INFOS");
                // One ACTIV_INFOS row per sheet row. The sheet count goes into EFF_EPMSI_NODOUB,
                // and both LEDDA counts start at 0, so a CPT with no result keeps 0.
                _abADO.doREQ_ACT("CREATE TABLE ACTIV_INFOS (CPT SHORT, TYPACTIV SHORT,EFF_EPMSI_NODOUB DOUBLE, EFF_LEDDA_INIT DOUBLE, EFF_LEDDA_NODOUB DOUBLE)");
                _abADO.doREQ_ACT("INSERT INTO ACTIV_INFOS (CPT,TYPACTIV,EFF_EPMSI_NODOUB,EFF_LEDDA_INIT,EFF_LEDDA_NODOUB) SELECT CPT,TYPACTIV,EFFACTIV,0,0 FROM FEUIL_EXTR");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }

        /// <summary> 
        /// MAJ EFFECF PAR LEDDA
        /// </summary>
        /// <param name="sConnStr"></param>
        /// <param name="ChampMAJ"></param>
        private void MAJ_Eff_LEDDA(string sConnStr, string ChampMAJ)
        {
            // OPEN CONNECTION AND VARIABLE
            OleDbConnection cnInsert = new OleDbConnection(sConnStr);
            OleDbCommand cmInsert = new OleDbCommand();
            try
            {
                // OPEN CONNECTION
                cnInsert.Open();
                // INIT COMMAND
                cmInsert.Connection = cnInsert;
                // MAKE REQUEST RES NOBS
                cmInsert.CommandText = "SELECT CPT, COUNT(NOBS) AS EFF FROM RES_EXTRACT GROUP BY CPT";
                // EXECUTE COMMAND RES NOBS
                using (OleDbDataReader drChkDesc = cmInsert.ExecuteReader())
                {
                    try
                    {
                        AccesBD _abADO = new AccesBD(sConnStr);
                        // ChampMAJ is pasted in as a column name and must be an ACTIV_INFOS
                        // column. Only CPT values still present in RES_EXTRACT are updated; any
                        // other CPT keeps its earlier value. The updates go through AccesBD rather
                        // than cnInsert, whose reader is still open.
                        while (drChkDesc.Read())
                        {
                            // CALL UPDATE 
                            _abADO.doREQ_ACT("UPDATE ACTIV_INFOS SET " + ChampMAJ + "=" + drChkDesc["EFF"].ToString() + " WHERE CPT=" + drChkDesc["CPT"].ToString());
                        }
                    }
                    catch (Exception exc)
                    {
                        throw new Exception(exc.Message, exc.InnerException);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
            finally
            {
                // CLOSE
                cmInsert.Dispose();
                cnInsert.Dispose();
            }
        }

        /// <summary>
        /// Suppression des doublons entre extraits
        /// </summary>
        private void Supp_Doublons(string sConnStr)
        {
            // OPEN CONNECTION AND VARIABLE
            OleDbConnection cnDoub = new OleDbConnection(sConnStr);
            OleDbCommand cmCommand = new OleDbCommand();
            // A second connection is needed because an OleDb connection allows only one open data
            // reader, and rsDoub stays open while cmList runs its queries.
            OleDbConnection cnList = new OleDbConnection(sConnStr);
            OleDbCommand cmList = new OleDbCommand();

            // Each NOBS found in several CPT ends up in one. Among CPT counted below 100, the
            // largest count wins (lowest CPT on ties). Then, if any CPT at 100 or more holds it,
            // the smallest such count wins and all others lose it. For example, with CPT 3(40),
            // 5(60), 7(150) and 9(300), step one removes 3 and step two keeps only 7. The ranking
            // value is EFF_LEDDA_INIT, so MAJ_Eff_LEDDA must have filled it first.
            try
            {
                // INIT
                AccesBD _abADO = new AccesBD(sConnStr);
                _abADO.doREQ_ACT("DROP TABLE RES_EX_DOUB");
                _abADO.doREQ_ACT("CREATE TABLE RES_EX_DOUB (NOBS INTEGER,EFFACTIV DOUBLE,TYPACTIV SHORT,CPT SHORT)");
                // RES_EX_DOUB lists every CPT holding a NOBS that appears more than once in
                // RES_EXTRACT, except typactiv 4 lines, each with that CPT's initial LEDDA count.
                _abADO.doREQ_ACT("INSERT INTO RES_EX_DOUB(NOBS,EFFACTIV,TYPACTIV,CPT) SELECT RES_EXTRACT.NOBS, ACTIV_INFOS.EFF_LEDDA_INIT, ACTIV_INFOS.TYPACTIV, ACTIV_INFOS.CPT FROM RES_EXTRACT INNER JOIN ACTIV_INFOS ON RES_EXTRACT.CPT = ACTIV_INFOS.CPT WHERE TYPACTIV<>4 AND (((RES_EXTRACT.NOBS) IN (SELECT RES_EXTRACT.NOBS  FROM RES_EXTRACT GROUP BY RES_EXTRACT.NOBS HAVING (((COUNT(RES_EXTRACT.NOBS))>1)))))");
                // ENLEVER LES DOUBLONS CPT=1 VIDAGE OK.
                _abADO.doREQ_ACT("DELETE * FROM RES_EXTRACT WHERE CPT IN (SELECT CPT FROM RES_EX_DOUB WHERE TYPACTIV=1)");
                // For typactiv 1 the whole CPT is removed from RES_EXTRACT, not only its
                // duplicated NOBS. Its rows then leave RES_EX_DOUB, so the loop below never ranks
                // them. The last RES_EXTRACT delete in the loop is not limited to RES_EX_DOUB CPT,
                // so it also removes typactiv 4 rows for that NOBS.
                _abADO.doREQ_ACT("DELETE * FROM RES_EX_DOUB WHERE TYPACTIV=1");
                // OPEN CONNECTION
                cnDoub.Open();
                // INIT COMMAND
                cmCommand.Connection = cnDoub;
                // MAKE REQUEST DOUBLONS
                cmCommand.CommandText = "SELECT DISTINCT NOBS FROM RES_EX_DOUB ORDER BY NOBS";
                // EXECUTE COMMAND DOUBLONS
                OleDbDataReader rsDoub = cmCommand.ExecuteReader();
                // OPEN CONNECTION LIST
                cnList.Open();
                // INIT COMMAND LIST
                cmList.Connection = cnList;
                // MAKE REQUEST LIST
                cmList.CommandText = "SELECT DISTINCT NOBS FROM RES_EX_DOUB ORDER BY NOBS";
                // EXECUTE COMMAND LIST
                OleDbDataReader rsListNobs = cmList.ExecuteReader();
                // CLOSE IDX
                rsListNobs.Close();
                // TRAITEMENT
                while (rsDoub.Read())
                {
                    // SELECT EFF<100 FIRST ELSE NEXT REQUEST
                    cmList.CommandText = "SELECT CPT FROM RES_EX_DOUB WHERE NOBS=" + rsDoub["NOBS"].ToString() + " AND EFFACTIV<100 ORDER BY EFFACTIV DESC,CPT ASC";
                    // EXECUTE COMMAND LIST
                    rsListNobs = cmList.ExecuteReader();
                    // IF REQ NON EMPTY EFF<100 VALUE
                    if (rsListNobs.Read())
                    {
                        // QUERY DEL UNKNOW EXTRACT
                        _abADO.doREQ_ACT("DELETE * FROM RES_EXTRACT WHERE CPT<>" + rsListNobs["CPT"].ToString() + " AND NOBS=" + rsDoub["NOBS"].ToString() + " AND CPT IN (SELECT CPT FROM RES_EX_DOUB WHERE EFFACTIV<100)");
                        // QUERY DEL VALUES <100
                        _abADO.doREQ_ACT("DELETE * FROM RES_EX_DOUB WHERE CPT<>" + rsListNobs["CPT"].ToString() + " AND NOBS=" + rsDoub["NOBS"].ToString() + " AND CPT IN (SELECT CPT FROM RES_EX_DOUB WHERE EFFACTIV<100)");
                    }
                    // CLOSECMD COMMAND LIST
                    rsListNobs.Close();
                    // SELECT EFF>=100
                    cmList.CommandText = "SELECT CPT FROM RES_EX_DOUB WHERE NOBS=" + rsDoub["NOBS"].ToString() + " AND EFFACTIV>=100 ORDER BY EFFACTIV ASC,CPT ASC";
                    // EXECUTE COMMAND LIST
                    rsListNobs = cmList.ExecuteReader();
                    // IF INDICES EFF
                    if (rsListNobs.Read())
                    {
                        // DEL DOUB AUTRES CPT
                        _abADO.doREQ_ACT("DELETE * FROM RES_EX_DOUB WHERE CPT<>" + rsListNobs["CPT"].ToString() + " AND NOBS=" + rsDoub["NOBS"].ToString());
                        // DEL RES EXTRACT AUTRES CPT
                        _abADO.doREQ_ACT("DELETE * FROM RES_EXTRACT WHERE CPT<>" + rsListNobs["CPT"].ToString() + " AND NOBS=" + rsDoub["NOBS"].ToString());
                    }
                    // CLOSECMD COMMAND LIST
                    rsListNobs.Close();
                }
                // CLOSESCMD COMMAND DOUBLONS
                rsDoub.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
            finally
            {
                // CLOSE
                cmList.Dispose();
                cnDoub.Dispose();
                cmCommand.Dispose();
                cnList.Dispose();
            }
        }

        /// <summary> 
        /// MAJ EFFECF FINALE
        /// </summary>
        private void MAJ_Eff_LEDDA_Final(string sConnStr)
        {
        }

        /// <summary>
        /// Traitement des doublons
        /// </summary>
        private bool tt_doublons(string sConnStr)
        {
            // The order is required. ACTIV_INFOS must exist before any count is written, and the
            // INIT count feeds the ranking in Supp_Doublons. The NODOUB count is taken after the
            // deletions. Any exception becomes false, which the caller reports as 1.
            try
            {
                // INIT
                init_tt_doub(sConnStr);

                // UPDATE
                MAJ_Eff_LEDDA(sConnStr, "EFF_LEDDA_INIT");

                // KILL KNOWN DUBLICATES
                Supp_Doublons(sConnStr);


                // UPDATE
                this.MAJ_Eff_LEDDA(sConnStr, "EFF_LEDDA_NODOUB");

                // OUTPUT
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary> 
        /// Traitement de la feuille d'extraction
        /// </summary>
        /// <param name="sConnStr"></param>
        /// <param name="sRepTrav"></param>
        /// <param name="RepRef"></param>
        /// <param name="sFeuillExtract"></param>
        /// <param name="sNomFicRSA"></param>
        /// <param name="sFINESS"></param>
        /// <param name="bSSR"></param>
        /// <param name="bLS"></param>
        /// <param name="bPSY"></param>
        /// <param name="iChampPMSI"></param>
        /// <param name="iStatut"></param>
        /// <param name="iYear"></param>
        /// <param name="iPeriod"></param>
        /// <param name="iTypEtab"></param>
        /// <returns></returns>
        public int tt_FeuillExtract(string sConnStr, string sRepTrav, string RepRef, string sFeuillExtract, string sNomFicRSA, string sFINESS, bool bSSR, bool bLS, bool bPSY, int iChampPMSI, int iStatut, int iYear, int iPeriod, int iTypEtab)
        {
            // INIT
            AccesBD _abADO = new AccesBD(sConnStr);
            // Return codes: 1 to 4 come from init_tt (1 also when duplicate handling fails), 5 is
            // an unknown typactiv, 6 is a failed rules script, 7 is a failed referential import, 8
            // means no sheet row carries the referential signature, and 0 means success.
            string refSign = string.Empty;

            //1. INIT TABLES TT_
            // CODE D'ERREUR SI PB
            int iCodeRetour = this.init_tt(sRepTrav, sConnStr, sFeuillExtract, sNomFicRSA, iYear);
            // init_tt must run first, because InitTraitement purges the RSA, ACT and DIA rows that
            // init_tt imported.
            if (iCodeRetour != 0)
            {
                return iCodeRetour;
            }

            // INIT - IMPORT REFERENTIELS
            // FALSE SI PB
            if (!this.InitTraitement(sConnStr, RepRef, out refSign, iStatut, iYear, iPeriod))
            {
                return 7;
            }
            // VERIFICATION DE LA SIGNATURE DU REFERENTIEL
            int iNbSignRefVal = System.Convert.ToInt32(_abADO.doREQ_SEL("SELECT COUNT(*) FROM FEUIL_EXTR WHERE SIGNREF='" + (refSign ?? string.Empty).Replace("'", "''") + "'"));
            // Quotes in the signature are doubled so it is compared as a literal; at least one
            // FEUIL_EXTR row must carry it.
            if (iNbSignRefVal == 0)
            {
                return 8;
            }

            // 2. PLUS DE VERIF DE CHARGEMENT 
            //    TOUTE LA STRUCTURE EST PRETE

            // OPEN CONNECTION AND VARIABLE
            OleDbConnection cnFeuilExtract = new OleDbConnection(sConnStr);
            OleDbCommand cmCommand = new OleDbCommand();
            // T_TRA rows whose CLERSA matches no remaining T_RSA.INDRSA are removed first, so
            // typactiv 4 lines only yield NOBS of RSA kept by InitTraitement.
            try
            {
                //
                _abADO.doREQ_ACT("DELETE * FROM T_TRA WHERE CLERSA IN (SELECT T_TRA.CLERSA FROM T_TRA LEFT JOIN T_RSA ON T_TRA.CLERSA = T_RSA.INDRSA WHERE T_RSA.NOBS Is Null)");

                // INITIALISATION - APPEL SCRIPT DAT
                CS_Script.CS_Script cscScript = new CS_Script.CS_Script();
                //
                cnFeuilExtract.Open();
                // INIT COMMAND
                cmCommand.Connection = cnFeuilExtract;
                // MAKE REQUEST
                cmCommand.CommandText = "SELECT * FROM FEUIL_EXTR ORDER BY CPT";
                // EXECUTE COMMAND
                OleDbDataReader rsFeuillExtract = cmCommand.ExecuteReader();

                // ETAPE B DE L'IMPORT EXTRACTION
                // 3. SELECT T_ET 
                string sSQLCom = "";
                try
                {
                    // RES_EXTRACT is emptied once before the loop; each sheet line then appends
                    // its own (NOBS, CPT) pairs, and duplicates across lines are resolved
                    // afterwards by tt_doublons.
                    _abADO.doREQ_ACT("DELETE * FROM RES_EXTRACT");
                    // WHILE
                    // CALCULER LES CODES A PARTIR DES SCRIPTs
                    // INSERER LES NOBS DANS RES_EXTRACT
                    // LOOP
                    while (rsFeuillExtract.Read())
                    {
                        // PICK SIMPLE VALUE
                        int iCodeSrcTest = Convert.ToInt32(rsFeuillExtract["typactiv"]);
                        // PICK
                        switch (iCodeSrcTest)
                        {
                            // 1: SQL FROM SRC 
                            case 1:
                                // infoactiv is a SELECT used as a derived table; FIRST without
                                // GROUP BY keeps a single NOBS for this CPT.
                                sSQLCom = "INSERT INTO RES_EXTRACT (NOBS,CPT) SELECT FIRST(NOBS)," + rsFeuillExtract["CPT"] + " FROM (" +
                                            rsFeuillExtract["infoactiv"].ToString() + ")DERIVEDTBL";
                                break;

                            // 2: GET SCRIPT
                            case 2:
                                // GENERATE METHOD RULE DLL
                                // VAR
                                String sRules = GetRulesString(rsFeuillExtract["infoactiv"].ToString(), sConnStr);
                                // INIT BASE
                                _abADO.doREQ_ACT("DELETE * FROM RES_RSA_ELUS");
                                // CREATE DLL SOURCE WITH SCRIPT
                                if (!cscScript.ExecuteSource(sRules, sConnStr, iTypEtab, bSSR, bLS, bPSY))
                                {
                                    // RES_RSA_ELUS is cleared before each script so only this
                                    // rule's selection is copied. A failure stops the whole sheet;
                                    // rows already inserted for earlier lines stay in RES_EXTRACT.
                                    return 6;
                                }
                                //LES RSA ELUS DANS RES_EXTRACT
                                sSQLCom = "INSERT INTO RES_EXTRACT (NOBS,CPT) SELECT NOBS," + rsFeuillExtract["CPT"] + " FROM RES_RSA_ELUS";
                                break;

                            // 3: INFOS REQ
                            case 3:
                                // IF CPT CMD QUERY
                                sSQLCom = "INSERT INTO RES_EXTRACT (NOBS,CPT) SELECT NOBS," +
                                    rsFeuillExtract["CPT"] + " FROM (" +
                                    rsFeuillExtract["infoactiv"].ToString() + ")DERIVEDTBL";
                                // Like case 1, but every NOBS of the derived table is kept; the
                                // query must expose a NOBS column.
                                break;

                            // 4: GET RSS CPT
                            case 4:
                                // RSS
                                // IF NUM RSA
                                // CALC MAX RSA
                                // VAR
                                String sCode = rsFeuillExtract["CPT"].ToString();
                                // MAKE REQUEST
                                sSQLCom = "INSERT INTO RES_EXTRACT (CPT,NOBS) SELECT " + sCode + ", CLNG(CLERSA)FROM FEUIL_EXTR,T_TRA WHERE (CPT=" + sCode + ") " +
                                    "AND TRIM$(INFOACTIV) = NUMRSS";
                                // The CPT filter limits the FEUIL_EXTR and T_TRA cross join to
                                // this line, so the trimmed infoactiv is matched against NUMRSS
                                // and CLERSA is stored as the NOBS.
                                break;

                            default:
                                // Lines before this one have already been written to RES_EXTRACT
                                // when 5 is returned.
                                return 5;
                        }
                        // CALL UPDATE
                        _abADO.doREQ_ACT(sSQLCom);
                    }
                    // CLOSE
                    rsFeuillExtract.Close();
                    // CALL
                    if (!this.tt_doublons(sConnStr))
                    {
                        // Duplicate handling runs once, after all lines; its failure shares code 1
                        // with a failed CREATE in init_tt.
                        return 1;
                    }
                    // RETOUR
                    return 0;
                }
                finally
                {
                    // CLOSE COMMAND
                    rsFeuillExtract.Close();
                }
            }
            finally
            {
                // CLOSE
                cmCommand.Dispose();
                // The inner finally has already closed the reader on every path, including returns
                // 5 and 6.
                cnFeuilExtract.Dispose();
            }
        }
        #endregion Methodes Privees
    }
    #endregion Class DatimExtract
}
#endregion QUATEVIA - Service de la Production - API
