/***************************************/
/*    Moteurs calculs statistiques     */
/***************************************/
using System;
using QUATEVIA.API.PP.UTILS.BD;
using System.Windows.Forms;


namespace QUATEVIA.API.PP.MCO.DATIM
{
    ///<summary>
    ///Moteur de calcul des tests de l'inter
    ///</summary>
    public class DATIMEngine
    {
        #region "Constructeurs"
        ///<summary>
        /// Permet de positionner les chaînes de connexion 
        ///</summary>
        public DATIMEngine(string sCnxStr_DATIM, int iTypEtab)
        {
            // The type is kept as text because it is inserted directly into the TYPEB filters.
            sConxString = sCnxStr_DATIM;
            sTypEtab = iTypEtab.ToString();
        }
        #endregion

        #region "Méthodes"
        ///<summary>
        /// Enregistre un test dans la base datim
        /// </summary>
        public void ExecTest(int iNotest)
        {
            AccesBD oAccesBD = new AccesBD(sConxString);
            // Only the test number is recorded here; VALEUR, MOY and STD stay unset.
            string sInsert = "INSERT INTO T_RESULDATIM(TEST) VALUES(" + iNotest.ToString()+")";
            oAccesBD.doREQ_ACT(sInsert);
        }
        ///<summary>
        /// Enregistre un test dans la base datim
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///<paramref name="sRes">Chaîne résultat</paramref>
        ///<paramref name="sSel">Chaîne sélection par défaut élus pour RSS (1:A,0:B)</paramref>
        ///<paramref name="bNoterRSA">Noter dans RSA_El</paramref>
        /// </summary>
        public void ExecTest(int iNotest, string sRes, string sSel, bool bNoterRSA)
        {
            AccesBD oAccesBD = new AccesBD(sConxString);
            // Tests whose CATETAB is "2" use reference rows for this establishment type. All
            // others, including tests absent from REF_LIB_TEST (null converts to ""), use TYPEB=0.
            string sCatEtab = Convert.ToString(oAccesBD.doREQ_SEL("SELECT CATETAB FROM REF_LIB_TEST WHERE TEST=" + iNotest.ToString()));
            // sLocTypEtab is a field read later by SetScore, GetP5, GetP95 and the score
            // functions. Those must run after this step for the same test.
            if (sCatEtab != "2")
                sLocTypEtab = "0";
            else
                sLocTypEtab = sTypEtab;
            // sRes supplies the rest of a SELECT. Example: sRes "COUNT(*) FROM T_RSA" gives
            // "INSERT INTO T_RESULDATIM(TEST,VALEUR) SELECT 12,COUNT(*) FROM T_RSA".
            string sInsert = "INSERT INTO T_RESULDATIM(TEST,VALEUR) SELECT " + iNotest.ToString() + "," + sRes ;
            oAccesBD.doREQ_ACT(sInsert);
            if (bNoterRSA)
            {
                // sSel is appended the same way, and each row it yields adds one NOBS for this
                // test.
                sInsert = "INSERT INTO RES_RSA_ELUS(NOTEST, NOBS) SELECT " + iNotest.ToString() + "," + sSel;
                oAccesBD.doREQ_ACT(sInsert);
            }
            // Copies the reference mean and standard deviation for the chosen type. If no
            // REF_TEST_DATIM row matches, MOY and STD stay unset.
            oAccesBD.doREQ_ACT(@"UPDATE T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST 
							SET T_RESULDATIM.MOY = REF_TEST_DATIM.MOY, T_RESULDATIM.STD =REF_TEST_DATIM.STD WHERE ((REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + "))");
        }

        /// <summary>
        /// Enregistre un test dans la base datim
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///<paramref name="sRes">Chaine résultat</paramref>
        ///<paramref name="sSel">Chaine sélection par défaut élus pour RSS (1:A,0:B)</paramref>
        /// </summary>
        public void ExecTest(int iNotest, string sRes, string sSel)
        {

            AccesBD oAccesBD = new AccesBD(sConxString);
            string sCatEtab = Convert.ToString(oAccesBD.doREQ_SEL("SELECT CATETAB FROM REF_LIB_TEST WHERE TEST=" + iNotest.ToString()));
            if (sCatEtab != "2")
                sLocTypEtab = "0";
            else
                sLocTypEtab = sTypEtab;
            string sInsert = "INSERT INTO T_RESULDATIM(TEST,VALEUR) SELECT " + iNotest.ToString() + "," + sRes ;
            oAccesBD.doREQ_ACT(sInsert);

            oAccesBD.doREQ_ACT(@"UPDATE T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST 
							SET T_RESULDATIM.MOY = REF_TEST_DATIM.MOY, T_RESULDATIM.STD =REF_TEST_DATIM.STD WHERE ((REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + "))");
        }

        /// <summary>
        /// Enregistre un test dans la base datim
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///<paramref name="sRes">Chaine résultat</paramref>
        /// </summary>
        public void ExecTest(int iNotest, string sRes)
        {
            // Passes an empty sSel to the three-argument overload.
            ExecTest(iNotest, sRes, "");
        }

        /// <summary>
        /// Enregistre un test dans la base datim
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///<paramref name="sRes">Chaine résultat</paramref>
        ///<paramref name="sAlerte">Nom fonction calcul Alerte</paramref>
        ///<paramref name="sScore">Nom fonction calcul score</paramref>
       /// </summary>
        public void ExecTest(int iNotest, string sRes, string sAlerte, string sScore)
        {
            // The alert and the score come after the result row exists, since both update
            // T_RESULDATIM by TEST.
            ExecTest(iNotest, sRes);
            SetAlerte(iNotest, sAlerte);
            SetScore(iNotest, sScore);
        }

        /// <summary>
        /// Enregistre un test dans la base datim
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///<paramref name="sRes">Chaine résultat</paramref>
        ///<paramref name="sSel">Chaine sélection par défaut élus pour RSS (1:A,0:B)</paramref>
        ///<paramref name="sAlerte">Nom fonction calcul Alerte</paramref>
        ///<paramref name="sScore">Nom fonction calcul score</paramref>
        /// </summary>
        public void ExecTest(int iNotest, string sRes, string sSel, string sAlerte, string sScore)
        {
            ExecTest(iNotest, sRes);
            SetAlerte(iNotest, sAlerte);
            SetScore(iNotest, sScore);
        }

        ///<summary>
        /// Enregistre un test dans la base datim
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///<paramref name="sRes">Chaine résultat</paramref>
        ///<paramref name="sSel">Chaine sélection par défaut élus pour RSS (1:A,0:B)</paramref>
        ///<paramref name="sAlerte">Nom fonction calcul Alerte</paramref>
        ///<paramref name="sScore">Nom fonction calcul score</paramref>
        ///<paramref name="bNoterRSA">Noter dans RSA_El</paramref>
        ///</summary>
        public void ExecTest(int iNotest, string sRes, string sSel, string sAlerte, string sScore,bool bNoterRSA)
        {
            // Unlike the five-argument form, this one also fills RES_RSA_ELUS when bNoterRSA is
            // true.
            ExecTest(iNotest,sRes,sSel,bNoterRSA);
            SetAlerte(iNotest, sAlerte);
            SetScore(iNotest, sScore);
        }
        ///<summary>
        /// Enregistre une alerte dans la base datim
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///<paramref name="sAlerte">Chaine résultat alerte</paramref>
        ///</summary>
        public void SetAlerte(int iNotest, string sAlerte)
        {
            AccesBD oAccesBD = new AccesBD(sConxString);
            // sAlerte is an SQL condition ANDed with the test filter. Example: "VALEUR>MOY" sets
            // ALERTE=1 only when the result exceeds the reference mean. A blank value leaves
            // ALERTE untouched.
            if (sAlerte.Trim() != "")
                oAccesBD.doREQ_ACT("UPDATE T_RESULDATIM SET ALERTE=1 WHERE ((TEST=" + iNotest.ToString() + ") AND " + sAlerte + ")");
        }
        ///<summary>
        /// Enregistre le score dans la base datim
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///<paramref name="sScore">Nom fonction calcul des scores</paramref>
        ///</summary>
        public void SetScore(int iNotest, string sScore)
        {
            // sScore is first tried as the name of a public method of this class that takes the
            // test number, such as "GetScoreStd". The text it returns is written to SCORE.
            if (sScore.Trim()!="")
            {
                AccesBD oAccesBD = new AccesBD(sConxString);
                try
                {
                    Object objRes =
                    this.GetType().InvokeMember(
                        sScore, System.Reflection.BindingFlags.InvokeMethod, null, this,
                        new object[] { iNotest }
                    );
                    string sres = Convert.ToString(objRes);
                    oAccesBD.doREQ_ACT("UPDATE T_RESULDATIM SET T_RESULDATIM.SCORE=" + sres + " WHERE (T_RESULDATIM.TEST=" + iNotest.ToString() + ")");
                }
                catch { 
                    oAccesBD.doREQ_ACT("UPDATE T_RESULDATIM  INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST SET T_RESULDATIM.SCORE=" + sScore + " WHERE ((REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + "))"); 
                }
            }
        }
        /// <summary>
        /// Récupérer P5 du test
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///</summary>
        public string GetP5(int iNotest)
        {
            AccesBD oAccesBD = new AccesBD(sConxString);
            Double dP5 = Convert.ToDouble(oAccesBD.doREQ_SEL(@"SELECT P5 FROM REF_TEST_DATIM WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (TEST=" + iNotest.ToString() + ")"));
            // The comma-to-dot replacement lets the value be placed in SQL under a comma-decimal
            // culture; 2,5 becomes 2.5. No matching row gives "0", and a null P5 throws.
            return dP5.ToString().Replace(",",".");
        }
        /// <summary>
        /// Récupérer P95 du test
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///</summary>
        public string GetP95(int iNotest)
        {
            AccesBD oAccesBD = new AccesBD(sConxString);
            Double dP95 = Convert.ToDouble(oAccesBD.doREQ_SEL(@"SELECT P95 FROM REF_TEST_DATIM WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (TEST=" + iNotest.ToString() + ")"));
            // Same rules as GetP5, for the P95 column.
            return dP95.ToString().Replace(",",".");
        } 
        #endregion
 
        #region "Fonctions de calcul des scores standards"
 
            /// <summary>
        /// Récupérer le score standard
        ///<paramref name="iNotest">Numéro du test</paramref>
        ///</summary>
        public string GetScoreStd(int iNotest)
        {
            AccesBD oAccesBD = new AccesBD(sConxString);
            // Score = PONDER × min(max(z, 0), 1), with z = (VALEUR − MOY) / STD and STD 0 replaced
            // by 1e-10. Example: PONDER 2, VALEUR 14, MOY 10, STD 8 gives z 0.5 and a score of 1.
            // Results below the mean score 0.
            Double dScore = Convert.ToDouble(oAccesBD.doREQ_SEL(@"SELECT REF_TEST_DATIM.PONDER*IIF(IIF(((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD))>0,((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD)),0)<1,IIF(((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD))>0,((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD)),0),1)
              FROM T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + ")"));
            return dScore.ToString().Replace(",",".");
    }

        ///<summary>
        /// Score standard pour un test avec des bornes sur les résultats (GHM)
        ///<paramref name="iNotest">Numéro du test</paramref>
        /// </summary>
        public string GetScoreGHM(int iNotest)
        {
            AccesBD oAccesBD = new AccesBD(sConxString);
            // Subtracts 2 from PONDER when VALEUR is 1, 1 when it is 2, and nothing for other
            // positive values; VALEUR ≤ 0 gives 0. Example: PONDER 3, VALEUR 1 gives 1.
            Double dScore = Convert.ToDouble(oAccesBD.doREQ_SEL(@"SELECT REF_TEST_DATIM.PONDER-IIF(T_RESULDATIM.VALEUR>0,IIF(T_RESULDATIM.VALEUR=1,2,IIF(T_RESULDATIM.VALEUR=2,1,0)),REF_TEST_DATIM.PONDER)
                               FROM T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + ")"));
            return dScore.ToString().Replace(",",".");
        }
    
        #endregion       
 
        #region "Fonctions de calcul des scores spécifiques"
        /// <summary>
        /// Score de type compris entre 0 et 1 pour les sélectionsd qalité des soins (3ème RCV, délai entrée S->O, pds tt O)
        ///<paramref name="iNotest">Numéro du test</paramref>
        /// </summary>
        public string GetScoreABS(int iNotest)
        {
            AccesBD oAccesBD = new AccesBD(sConxString);
            // Same as GetScoreStd but uses |z|, so deviations on either side count. Example:
            // PONDER 1, VALEUR 6, MOY 10, STD 8 gives 0.5.
            Double dScore = Convert.ToDouble(oAccesBD.doREQ_SEL(@"SELECT REF_TEST_DATIM.PONDER*IIF(ABS((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD))<1,ABS((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD)),1) FROM T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + ")"));
            return dScore.ToString().Replace(",",".");
        }

        /// <summary>
        /// Score de type compris entre 0 et 1 pour les sélections issues de la filiére des soins de sports (3 RCV, délai entre 3ème RCV et entrée ) 
        ///<paramref name="iNotest">Numéro du test</paramref>
        /// </summary>
        public string GetScoreABS2Min(int iNotest)
        {
            AccesBD oAccesBD = new AccesBD(sConxString);
            // Only results below the mean count: (MOY − VALEUR) / STD when VALEUR < MOY, otherwise
            // 0.
            Double dEcart = Convert.ToDouble(oAccesBD.doREQ_SEL(@"SELECT IIF((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)<0,ABS(T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD),0) FROM T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + ")"));
            Double dPonder = Convert.ToDouble(oAccesBD.doREQ_SEL(@"SELECT REF_TEST_DATIM.PONDER FROM REF_TEST_DATIM WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (REF_TEST_DATIM.TEST=" + iNotest.ToString() + ")"));
            // The deviation is capped at 1 here rather than in SQL. Example: PONDER 2, VALEUR 4,
            // MOY 10, STD 3 gives a deviation of 2, capped to 1, so "2".
            return Convert.ToString(dPonder * Math.Min(dEcart, 1)).Replace(",",".");
        }

        #endregion 
        #region "Attributs"
        private string sConxString;
        private string sTypEtab;
        /// <summary>
        /// Stays null until an ExecTest overload that reads CATETAB has run.
        /// </summary>
        private string sLocTypEtab;
        #endregion
          
    }
}
