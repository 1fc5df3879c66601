namespace LEDDA2.Test
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.IO;
    using QUATEVIA.API.PP.UTILS.BD;
    using LEDDA2.Metier;
    using LEDDA2.Utils;
    using csUnit;

    /// <summary>
    /// Tests CTraitements against files and Access databases under DossierTest. Several tests
    /// overwrite files there before calling the code under test.
    /// </summary>
    public class CtraitementsTest
    {
        private static string DossierTest = "E:\\Visual Studio Projects\\LEDDA2\\bin\\testU\\";
        /// <summary>
        /// Reference sur l'object des fonction à tester
        /// </summary>
        private CTraitements oFicTrt;
        private static string sCnx;
        private static string sNomBD;

        [SetUp]
        public void SetUpMethod()
        {
            // The constructor receives DossierTest without its trailing backslash. WksDir is
            // expected back as that root plus "sys\wks\", with the separator restored.
            this.oFicTrt = new CTraitements(DossierTest.Substring(0, DossierTest.Length - 1));

            // The database file name comes from the "bd" key of the application configuration. A
            // missing key concatenates as empty and leaves only the folder path.
            sNomBD = DossierTest + "testBD" + @"\" + ConfigurationSettings.AppSettings["bd"];
            // Jet OLE DB 4.0 opens .mdb files and exists only as a 32-bit component, so the test
            // process must run as 32-bit.
            sCnx = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sNomBD;
        }
                
        /// <summary>
        /// methode de fin de test reinitialisant les parametres de la regfinition
        /// </summary>
        [TearDown]
        public void CleanupMethod()
        {
            this.oFicTrt = null;
        }

        /// <summary>
        /// methode permettant de simuler les conditions pour les tests
        /// </summary>
        /// <param name="sDossierTest"></param>
        public void MockInitDossierTest(string sDossierTest,bool EffaceSsDossier)
        {
            // Directory.Delete with recursive false throws IOException on a non-empty folder, so
            // callers pass true when the folder may hold files.
            if (Directory.Exists(sDossierTest))
            {
                //efface le dossier des fichiers de test
                Directory.Delete(sDossierTest, EffaceSsDossier);
            }

            // recrée le dossier des fichiers de test
            Directory.CreateDirectory(sDossierTest);

        }

        /// <summary>
        /// Methode permettant de simuler les donnees de test
        /// </summary>
        public void MockInitConfigBD(string sNomBDRef)
        {
            // copie la premiere bd de reference dans le dossier de test
            File.Copy(sNomBDRef, sNomBD, true);
        }

        [Test]
        public void testVerifFe()
        {
            string sDossier, sDossierTest, sNomZip;

            sDossier = DossierTest + "fic_origin" + @"\";   // dossier d'origine des fichiers de test du programme
            sNomZip = sDossier + "datim_t42006.zip";
            sDossierTest = DossierTest + "test" + @"\";   // dossier de test du programme

            sDossier = sNomZip;     // nom de fichier zip contenant le FE
            // Clears and recreates DossierTest\test\. The files checked afterwards are read from
            // WksDir.
            MockInitDossierTest(sDossierTest, true);

            /*Tout est OK*/
            {
                Assert.Equals(DossierTest + @"sys\wks\", this.oFicTrt.WksDir);

                // VerifFe takes the zip path and is expected to leave exactly fe.xml and
                // manifeste.mnf in WksDir.
                this.oFicTrt.VerifFe(sDossier);

                // le nom des fichiers est OK
                Assert.Equals(2, Directory.GetFiles(this.oFicTrt.WksDir).Length);
                // The index checks assume GetFiles lists fe.xml before manifeste.mnf. That order
                // comes from the file system, not from a sort.
                Assert.Equals(this.oFicTrt.WksDir + "fe.xml", Directory.GetFiles(this.oFicTrt.WksDir)[0]);
                Assert.Equals(this.oFicTrt.WksDir + "manifeste.mnf", Directory.GetFiles(this.oFicTrt.WksDir)[1]);
            }
        }

        [Test]
        public void testImportFe()
        {
            string sDossier, sDossierTest, sNomZip;

            sDossier = DossierTest + "fic_origin" + @"\";   // dossier d'origine des fichiers de test du programme
            sNomZip = sDossier + "datim_t42006.zip";
            sDossierTest = DossierTest + "test" + @"\";   // dossier de test du programme

            sDossier = sNomZip;     // nom de fichier zip contenant le FE
            MockInitDossierTest(sDossierTest, true);

            /*Tout est OK*/
            {
                Assert.Equals(DossierTest + @"sys\wks\", this.oFicTrt.WksDir);

                // ImportFe is likewise expected to leave two files in WksDir, fe.xml first.
                this.oFicTrt.ImportFe(sDossier);

                // le nom des fichiers est OK
                Assert.Equals(2, Directory.GetFiles(this.oFicTrt.WksDir).Length);
                Assert.Equals(this.oFicTrt.WksDir + "fe.xml", Directory.GetFiles(this.oFicTrt.WksDir)[0]);
            }
        }
        
        [Test]
        public void testImportParam()
        {
            string[] asParam = new string[]{"FINESS",
                                            "annee",
                                            "periode",
                                            "ssr",
                                            "longsej",
                                            "psy",
                                            "statut",
                                            "typetab",
                                            "signref",
                                            "signdata"};
            string sDossierOrigin, sNomFicFE;

            sDossierOrigin = DossierTest + "fic_origin" + @"\";   // dossier d'origine des fichiers de test du programme
            sNomFicFE = sDossierOrigin + "fe.xml";

            {
                /*Tout est Ok*/
                string[,] asTestParam = new string[,]{{"FINESS","000000001"},
                                        {"annee","2006"},
                                        {"periode","4"},
                                        {"ssr","False"},
                                        {"longsej","False"},
                                        {"psy","False"},
                                        {"statut","1"},
                                        {"typetab","1"},
                                        {"signref","6J0I1V6M1L1O5H505H010H0G1M39281L"},
                                        {"signdata","4P4E182C2F1L4144102I5A527P153U5B"}};
                string[] asTestParam1 = asParam;
                string sNomFic = sNomFicFE;
                string[,] asResParam;

                // ImportParam returns a two-column array, name then value, in the order of the
                // requested names. Values are compared as strings, so "False" must keep its
                // capital.
                asResParam = this.oFicTrt.ImportParam(sNomFic, asTestParam1);

                // The bound 10 matches the number of requested names.
                for (int iCpt = 0; iCpt < 10; iCpt++)
                {
                    Assert.Equals(asTestParam[iCpt, 0], asResParam[iCpt, 0]);
                    Assert.Equals(asTestParam[iCpt, 1], asResParam[iCpt, 1]);
                }

                // ajout de parametres inexistants
                asParam = asTestParam1;
                sNomFic = sNomFicFE;

                asParam = new string[] { "FINESS", "annee", "periode", "ssr", "longsej", "psy", "statut", "typetab", "signref", "signdata" };
                asResParam = this.oFicTrt.ImportParam(sNomFic, asParam);

                for (int iCpt = 0; iCpt < 10; iCpt++)
                {
                    Assert.Equals(asTestParam[iCpt, 0], asResParam[iCpt, 0]);
                    Assert.Equals(asTestParam[iCpt, 1], asResParam[iCpt, 1]);
                }

                // ajout d'un parametres inexistant
                asParam = new string[] { "FINESS", "", "periode", "ssr", "", "psy", "statut", "typetab", "", "signdata" };
                // Empty names are skipped. The found parameters are packed at the front in list
                // order (entries 0, 2, 3, 5, 6, 7 and 9 of the full list), and the row after them
                // stays null.
                asResParam = this.oFicTrt.ImportParam(sNomFic, asParam);

                // seuls les paramètres trouvés sont rangés, dans l'ordre de la liste
                int[] aiTrouves = new int[] { 0, 2, 3, 5, 6, 7, 9 };
                for (int iCpt = 0; iCpt < aiTrouves.Length; iCpt++)
                {
                    Assert.Equals(asTestParam[aiTrouves[iCpt], 0], asResParam[iCpt, 0]);
                    Assert.Equals(asTestParam[aiTrouves[iCpt], 1], asResParam[iCpt, 1]);
                }
                // The result holds more rows than parameters found, so readers must stop at the
                // first null name.
                Assert.Null(asResParam[aiTrouves.Length, 0]);
            }
        }

        [Test]
        [ExpectedException(typeof(NullReferenceException))]
        public void testImportParamNullRefExc()
        {
            string[] asParam = new string[]{
                                            "FINESS",
                                            "annee",
                                            "periode"};
            string sDossierOrigin, sNomFicFE;

            sDossierOrigin = DossierTest + "fic_origin" + @"\";   // dossier d'origine des fichiers de test du programme
            sNomFicFE = sDossierOrigin + "fe.xml";

            // parametre null
            {
                string[] asTestParam1 = asParam;
                string sNomFic = sNomFicFE;
                
                sNomFic = null;

                // A null file name is expected to surface as NullReferenceException, not
                // ArgumentNullException.
                this.oFicTrt.ImportParam(sNomFic, asTestParam1);
            }
        }

        [Test]
        [ExpectedException(typeof(Exception))]
        public void testImportParamExc()
        {
            string[] asParam = new string[]{
                                            "FINESS",
                                            "annee",
                                            "periode"};
            string sDossierOrigin, sNomFicFE;

            sDossierOrigin = DossierTest + "fic_origin" + @"\";   // dossier d'origine des fichiers de test du programme
            sNomFicFE = sDossierOrigin + "fe.xml";

            {
                string[] asTestParam1 = asParam;
                string sNomFic = sNomFicFE;

                // fichier incorrect
                sNomFic = sDossierOrigin + "incorrect.txt";
                Exception exLevee = null;
                try
                {
                    // The first failure is caught so its exact type can be checked: it must be
                    // System.Exception itself, not a subclass.
                    this.oFicTrt.ImportParam(sNomFic, asTestParam1);
                }
                catch (Exception ex)
                {
                    exLevee = ex;
                }
                Assert.NotNull(exLevee);
                Assert.Equals(typeof(Exception), exLevee.GetType());

                // de dossier correct
                sNomFic = sDossierOrigin + "\\000000001.2006.1.rss.txt";
                // Reading the text file instead of the FE must also throw, since ExpectedException
                // needs this last call to fail.
                this.oFicTrt.ImportParam(sNomFic, asTestParam1);
            }
        }

        [Test]
        [ExpectedException(typeof(NullReferenceException))]
        public void testImportParamNullExc()
        {
            string[] asParam = null;
            string sDossierOrigin, sNomFicFE;

            sDossierOrigin = DossierTest + "fic_origin" + @"\";   // dossier d'origine des fichiers de test du programme
            sNomFicFE = sDossierOrigin + "fe.xml";

            {
                string[] asTestParam1 = asParam;
                string sNomFic = sNomFicFE;

                // parametres null
                asParam = null;
                // asTestParam1 was copied while asParam was null, so the call receives null. A
                // null name list is expected to give NullReferenceException.
                this.oFicTrt.ImportParam(sNomFic, asTestParam1);
            }
        }

        [Test]
        public void testCopieParamConfig()
        {
            string sDossier;
            string[,] asParam = new string[,]{
                {"FINESS","730000015"},
                {"annee","2006"},
                {"periode","4"},
                {"ssr","false"},
                {"longsej","false"},
                {"psy","false"},
                {"statut","1"},
                {"typetab","2"},
                {"signref","6J0I1V6M1L1O5H505H010H0G1M39281L"},
                {"signdata","4P4E182C2F1L4144102I5A527P153U5B"}};

            sDossier = DossierTest + @"testBD" + @"\";
            {
                /*copie de la table des paramètres*/
                string sNomBDRef = DossierTest + @"\fic_origin\datim.mdb";
                string sCnxRef = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + DossierTest + @"\fic_origin\datimParam.mdb";

                AccesBD oAccesRef = new AccesBD(sCnxRef);
                // The reference Config table comes from datimParam.mdb and holds the state
                // expected after the copy.
                DataTable dtConfigRef = oAccesRef.doREQ_SEL_DT("Select * from Config", "Config");

                // Overwrites the test database with datim.mdb so every run starts from the same
                // Config content.
                this.MockInitConfigBD(sNomBDRef);//copie la base de données avec les bons parametres

                // sDossier is the folder holding the test database. The file name itself comes
                // from the "bd" setting.
                this.oFicTrt.CopieParamConfig(sDossier, asParam);

                AccesBD oAccesCopie = new AccesBD(sCnx);
                // Only the first Config row is compared, field by field.
                DataTable dtConfigCopie = oAccesCopie.doREQ_SEL_DT("Select * from Config", "Config");

                // comparaison des deux tables
                Assert.Equals(dtConfigRef.Rows[0]["FINESS"], dtConfigCopie.Rows[0]["FINESS"]);
                Assert.Equals(dtConfigRef.Rows[0]["annee"], dtConfigCopie.Rows[0]["annee"]);
                Assert.Equals(dtConfigRef.Rows[0]["periode"], dtConfigCopie.Rows[0]["periode"]);
                Assert.Equals(dtConfigRef.Rows[0]["ssr"], dtConfigCopie.Rows[0]["ssr"]);
                Assert.Equals(dtConfigRef.Rows[0]["longsej"], dtConfigCopie.Rows[0]["longsej"]);
                Assert.Equals(dtConfigRef.Rows[0]["psy"], dtConfigCopie.Rows[0]["psy"]);
                Assert.Equals(dtConfigRef.Rows[0]["statut"], dtConfigCopie.Rows[0]["statut"]);
                Assert.Equals(dtConfigRef.Rows[0]["typetab"], dtConfigCopie.Rows[0]["typetab"]);
                Assert.Equals(dtConfigRef.Rows[0]["signref"], dtConfigCopie.Rows[0]["signref"]);
                Assert.Equals(dtConfigRef.Rows[0]["signdata"], dtConfigCopie.Rows[0]["signdata"]);
            }
        }

         [Test]
        public void testCopieFe()
        {
            string sDossier, sNomBdTest, sNomFicFe;

            sDossier = DossierTest + @"testBD"; // NOM DE BD A RECUPERER car "Chemin Base de Données" est dans la config
            sNomFicFe = DossierTest + @"fic_origin\datim_t42006.zip";

            // TEST PARAMETRE 1
            {
                /*copie de chemin de la bd dans le FE dans database de la config*/
                sNomBdTest = DossierTest + @"fic_origin\datim.mdb";
                string sNomDbParam = DossierTest + @"fic_origin\datimParam.mdb";

                // Lecture de la bd de paramètre
                string sCnxRef = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sNomDbParam;
                AccesBD oAccesRef = new AccesBD(sCnxRef);
                DataTable dtConfigRef = oAccesRef.doREQ_SEL_DT("Select * from Config", "Config");

                // copie de "datim.mdb" de fic_origine dans le point dur des tests “DossierTest/bd/datim.mdb”
                sDossier = DossierTest + @"testBD";
                sNomFicFe = DossierTest + @"fic_origin\datim_t42006.zip";
                Assert.Equals(DossierTest + @"testBD", sDossier);
                Assert.Equals(DossierTest + @"fic_origin\datim_t42006.zip", sNomFicFe);

                // Restores the test database from datim.mdb before CopieFe writes the FE path into
                // it.
                this.MockInitConfigBD(sNomBdTest);// NOM BD avec les bons parametres

                // CopieFe is expected to store in Config.cheminfe the same value the reference
                // database holds.
                this.oFicTrt.CopieFe(sDossier, sNomFicFe);

                // La bd de paramètre est mise à jour avec le chemin du FE
                AccesBD oAccesCopie = new AccesBD(sCnx);
                DataTable dtConfigCopie = oAccesCopie.doREQ_SEL_DT("Select * from Config", "Config");

                // comparaison des deux tables
                Assert.Equals(dtConfigRef.Rows[0]["cheminfe"], dtConfigCopie.Rows[0]["cheminfe"]);
            }
        }

        [Test]
        public void test()
        {

        }
    }
}
