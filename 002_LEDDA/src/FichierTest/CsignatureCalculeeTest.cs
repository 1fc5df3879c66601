namespace LEDDA2.Test
{
	using System;
	using System.IO;
    using System.Reflection;
    using System.Security.Permissions;
	using LEDDA2.Signature;
	using csUnit;

    /// <summary>
    /// Tests CsignatureCalculee and reaches its private helpers through reflection. Renaming any of
    /// them, or making one public or static, leaves the matching MethodInfo null and its tests fail
    /// on Invoke.
    /// </summary>
    public class CsignatureCalculeeTest
    {
        /// <summary>
        /// Objet des fonction à tester
        /// </summary>
        CsignatureCalculee oSignCalc;
        private MethodInfo MICalculHashFile = null;
        private MethodInfo MIIntToBin = null;
        private MethodInfo MIBinToInt = null;
        private MethodInfo MIBinToBase32 = null;

        private static string DossierTest = "E:\\Visual Studio Projects\\LEDDA2\\bin\\testU\\";

        [SetUp]
        public void SetUpMethod()
        {
            oSignCalc = new CsignatureCalculee();

            // Utilisation de de l'éasai des méthodes privées en debug
            ReflectionPermission refPermission = new ReflectionPermission(ReflectionPermissionFlag.TypeInformation);
            // Demand throws SecurityException when the calling code lacks reflection permission,
            // which stops setup before any lookup.
            refPermission.Demand();
            Assembly oAssembly = Assembly.GetAssembly(typeof(CsignatureCalculee));
            // With throwOnError false, a missing type gives null, and the GetMethod calls below
            // then throw NullReferenceException. The name match is case-sensitive.
            Type executor = oAssembly.GetType("LEDDA2.Signature.CsignatureCalculee", false, false);
            // Instance | NonPublic finds only non-public instance methods.
            MICalculHashFile = executor.GetMethod("CalculHashFile", BindingFlags.Instance | BindingFlags.NonPublic);
            MIIntToBin = executor.GetMethod("IntToBin", BindingFlags.Instance | BindingFlags.NonPublic);
            MIBinToInt = executor.GetMethod("BinToInt", BindingFlags.Instance | BindingFlags.NonPublic);
            MIBinToBase32 = executor.GetMethod("BinToBase32", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        [TearDown]
        public void CleanupMethod()
        {
            oSignCalc = null;
        }

        [Test]
        public void testCreerSignature()
        {
         
        }
        
        [Test]
        public void testVerifSignature()
        {
            string sFicManifeste, sFEPath;

            string sDossierOrigin = DossierTest + "fic_origin" + @"\";
            
            // comparaison de signature itentique
            sFicManifeste = sDossierOrigin + "manifeste.mnf";
            sFEPath = sDossierOrigin + "fe.xml";
            // Reference pair: fe.xml and the manifest built from it must verify.
            Assert.True(oSignCalc.VerifSignature(sFEPath, sFicManifeste));

            //Echec sur le fichier fe, signature incorrecte
            // comparaison de signatures différentes
            // manifeste.mnf a été modifié pour l'utilisation du test

            /*signatures differentes*/
            {
                sFEPath = sDossierOrigin + "fe.xml";

                /*fichier manifeste de taille differente*/
                sFicManifeste = sDossierOrigin + "manifestevide.mnf";
                // A manifest of a different size and one of equal size but different content must
                // both be rejected, so a size check alone cannot pass.
                Assert.False(oSignCalc.VerifSignature(sFEPath, sFicManifeste));

                /*fichier manifeste de même taille mais differente*/
                sFicManifeste = sDossierOrigin + "manifestediff.mnf";
                Assert.False(oSignCalc.VerifSignature(sFEPath, sFicManifeste));
            }

            /*fichier FE Incorrecte*/
            {
                sFicManifeste = sDossierOrigin + "manifeste.mnf";

                /*fichier de taille differente du fichier de calcul*/
                sFEPath = sDossierOrigin + "fevide.xml"; // fichier disque vide

                // The same two cases on the FE side: an empty file, then one of equal size but
                // different bytes.
                Assert.False(oSignCalc.VerifSignature(sFEPath, sFicManifeste));

                /*fichier de même taille mais differente du fichier de calcul*/
                sFEPath = sDossierOrigin + "fediff.xml"; // fichier disque different

                Assert.False(oSignCalc.VerifSignature(sFEPath, sFicManifeste));
            }
        }

        /// <summary>
        /// Test du programme de calcul de signature, cas où le chemin est vide
        /// </summary>
        [Test]
        [ExpectedException(typeof(ArgumentNullException))]
        public void testVerifSignatureNullExc()
        {
            string sFicManifeste, sFEPath;

            // These paths point into testZip, not fic_origin. The null checks are expected to
            // throw before either file is opened.
            string sDossierOrigin = DossierTest + "testZip" + @"\";

            // les cas d'appel du programme à null
            {
                sFEPath = sDossierOrigin + "fe.xml"; // fichier disque different

                /*nom de fichier manifeste null*/
                sFicManifeste = null;
                bool bLevee = false;
                // The first null case is caught locally so the second can run. The second must
                // escape the method for ExpectedException to pass.
                try
                {
                    oSignCalc.VerifSignature(sFEPath, sFicManifeste);
                }
                catch (ArgumentNullException)
                {
                    bLevee = true;
                }
                Assert.True(bLevee);

                /*nom de fichier FE null*/
                sFicManifeste = sDossierOrigin + "manifeste.mnf";
                sFEPath = null;//fichier disque different
                oSignCalc.VerifSignature(sFEPath, sFicManifeste);
            }
        }

        /// <summary>
        /// Méthode de test de la fonction de récupératio d'un fichier dans un répertoire
        /// </summary>
        [Test]
        public void testRecupFileInDir()
        {
            string sFicName, sDirPath;

            // le nom du fichier
            string sDossierOrigin = DossierTest + "fic_origin" + @"\";
            string sFEPath = "000000001.2006.1.rss.txt";

            //le chemin et le nom du fichier est correct 
            sFicName = sFEPath;
            sDirPath = sDossierOrigin;
            // The expected result is a plain concatenation, so sDossierOrigin must already end
            // with a separator.
            Assert.Equals(sDirPath + sFicName, oSignCalc.RecupFileInDir(sDirPath, sFicName));
        }

        /// <summary>
        /// Méthode de test de la fonction de récupération  d'un fichier dans un répertoire
        /// avec reponse Argument Null Exception
        /// </summary>
        [Test]
        [ExpectedException(typeof(ArgumentNullException))]
        public void testRecupFileInDirArgExc()
        {

            /*Chemin du dossier incorrect*/
            {
                //paramétres d'appel
                string sDossierOrigin = DossierTest + "fic_origin" + @"\";
                string sFile, sDir;
                string sFEPath = DossierTest + "fic_origin\\000000001.2006.1.rss.txt";  // fichier disque different

                /*cas du dossier null*/
                sFile = sFEPath;                        // nom du fichier complet
                sDir = null;                            // nom du dossier null
                // A null folder is expected to throw ArgumentNullException. Assert.Fail is reached
                // only if nothing is thrown.
                oSignCalc.RecupFileInDir(sDir, sFile);
                Assert.Fail("Expected MyException to be thrown.");
            }
        }

        /// <summary>
        /// Méthode de test de la fonction de récupération  d'un fichier dans un répertoire
        /// avec reponse IO.Directory.NotFoundException
        /// </summary>
        [Test]
        [ExpectedException(typeof(DirectoryNotFoundException))]
        public void testRecupFileInDirDirExc()
        {
            /*cas où le dossier n'existe pas*/
            {
                //paramétres d'appel
                string sDossierOrigin = DossierTest + "fic_origin" + @"\";
                string sFile, sDir;
                string sFEPath = sDossierOrigin + "000000001.2006.1.rss.txt";   // fichier disque different

                // Fichier existe avec dossier incorrect
                sFile = sFEPath;            // nom du fichier complet
                // DossierTest already ends with a backslash, so this path holds two in a row.
                sDir = DossierTest + "\\dossierinexistant"; // nom du dossier qui n'existe pas

                // A missing folder is expected to throw DirectoryNotFoundException. The
                // Assert.Null matters only if no exception occurs.
                Assert.Null(oSignCalc.RecupFileInDir(sDir, sFile));
            }
        }

        /// <summary>
        /// Méthode de test de la fonction de récupération  d'un fichier dans un répertoire
        /// avec reponse NullReferenceException
        /// </summary>
        [Test]
        [ExpectedException(typeof(NullReferenceException))]
        public void testRecupFileInDirNullExc()
        {
            /*Fichier null  ou inexistant*/
            {
                //paramétres d'appel
                string sDossierOrigin = DossierTest + "fic_origin" + @"\";
                string sFile, sDir;
                string sFEPath = DossierTest + "fic_origin\\000000001.2006.1.rss.txt";  // fichier disque different

                // The file sits in fic_origin, not directly in DossierTest, so this lookup is
                // expected to return null.
                sFile = sFEPath;            // nom du fichier complet
                sDir = DossierTest;         // nom du dossier existant
                //le nom du fichier est null
                Assert.Null(oSignCalc.RecupFileInDir(sDir, sFile));

                sFile = null;               // nom du fichier complet
                sDir = sDossierOrigin;      // nom du dossier existant
                // A null file name is expected to raise NullReferenceException, which ends the
                // test. The missing-file case below runs only if this call returns.
                oSignCalc.RecupFileInDir(sDir, sFile);

                sFile = DossierTest + "\\fichierinexistant.fic";  //nom fichier complet incorrecte
                sDir = sDossierOrigin;      // nom du dossier existant
                oSignCalc.RecupFileInDir(sDir, sFile);
            }
        }

        [Test]
        public void testCalculHashFile()
        {
            object[] oParam = new object[1];
            string sChemin;

            string sDossierOrigin = DossierTest + "fic_origin" + @"\";

            /*test fichier xml*/
            {
                sChemin = sDossierOrigin + "fe.xml";
                oParam[0] = sChemin;
                string sHash = "3D105V3C5624473V585Q761C6F4F5A69";
                // The expected hashes are tied to the exact bytes of each reference file, so
                // replacing a file means recomputing its value.
                Assert.Equals(sHash, (string)MICalculHashFile.Invoke(oSignCalc, oParam));
            }
            /*test fichier texte*/
            {
                sChemin = sDossierOrigin + "000000001.2006.1.rss.txt";
                oParam[0] = sChemin;
                string sHash = "343G7A235V66220O4V5O4S692Q2B0V4R";
                Assert.Equals(sHash, (string)MICalculHashFile.Invoke(oSignCalc, oParam));
            }
            /*test fichier base access*/
            {
                sChemin = sDossierOrigin + "datim.mdb";
                oParam[0] = sChemin;
                string sHash = "1O2N4M332Q6G1J0S7F4U113N6Q60555E";
                Assert.Equals(sHash, (string)MICalculHashFile.Invoke(oSignCalc, oParam));
            }
        }

        [Test]
        [ExpectedException(typeof(ArgumentNullException))]
        public void testCalculHashFileArgExc()
        {
            string sChemin;
            object[] oParam = new object[1];

            /*null exception*/
            try
            {
                sChemin = null;
                oParam[0] = sChemin;
                // Invoke wraps anything the target throws in TargetInvocationException, and the
                // catch rethrows the inner exception so ExpectedException sees its real type. The
                // empty-string step runs only if null does not throw.
                MICalculHashFile.Invoke(oSignCalc, oParam);

                /*String vide*/
                sChemin = "";
                oParam[0] = sChemin;
                MICalculHashFile.Invoke(oSignCalc, oParam);
            }
            catch (TargetInvocationException tiex)
            {
                throw tiex.InnerException;
            }
        }

        [Test]
        [ExpectedException(typeof(FileNotFoundException))]
        public void testCalculHashFileFileExc()
        {
            string sChemin;
            object[] oParam = new object[1];

            /*mauvais nom de chemin*/
            try
            {
                sChemin = @"C:\cheminincorrect.fic";
                oParam[0] = sChemin;
                MICalculHashFile.Invoke(oSignCalc, oParam);
            }
            // une TargetInvocationException avec la méthode Invoke
            // pour avoir l'exception de la méthode à tester
            // il faut récupérer les inner exception de la target
            catch (TargetInvocationException tiex)
            {
                throw tiex.InnerException;
            }
        }

        [Test]
        public void testIntToBin()
        {
            int iVal, iBaseInit;
            object[] oParam = new object[2];

            /*valeur et longueur ok*/
            {
                iVal = 5;
                iBaseInit = 10;
                oParam[0] = iVal;
                oParam[1] = iBaseInit;
                string sChaineBin = "0000000101";
                // The second argument is the output width. 5 is 101 in binary, left-padded with
                // seven zeros to ten characters.
                Assert.Equals(sChaineBin, (string)MIIntToBin.Invoke(oSignCalc, oParam));

                iVal = 0;
                string sChaineVide = "0000000000";
                oParam[0] = iVal;
                oParam[1] = iBaseInit;
                // Zero still yields the full width of zeros, never an empty string.
                Assert.Equals(sChaineVide, (string)MIIntToBin.Invoke(oSignCalc, oParam));

                iVal = 1023; // 2¹⁰ - 1
                string sChaineMax= "1111111111";
                oParam[0] = iVal;
                oParam[1] = iBaseInit;
                // 1023 is the largest value that fits in ten bits.
                Assert.Equals(sChaineMax, (string)MIIntToBin.Invoke(oSignCalc, oParam));
            }
        }

        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void testIntToBinOORExc()
        {
            try
            {
                int iVal, iBaseInit;
                object[] oParam = new object[2];

                /*cas de valeur negative*/
                {
                    iVal = -5;
                    iBaseInit = 10;
                    oParam[0] = iVal;
                    oParam[1] = iBaseInit;
                    // A negative value is out of range. Each later case runs only if the previous
                    // call returns.
                    MIIntToBin.Invoke(oSignCalc, oParam);

                    /*cas de longeur trop courte*/
                    iVal = 5;
                    iBaseInit = 1;
                    oParam[0] = iVal;
                    oParam[1] = iBaseInit;
                    // Width 1 is too short for 5, which needs three bits.
                    MIIntToBin.Invoke(oSignCalc, oParam);

                    /*cas ou la valeur depasse le nombre de bit*/
                    iVal = 999999999;
                    iBaseInit = 10;
                    oParam[0] = iVal;
                    oParam[1] = iBaseInit;
                    // 999999999 needs 30 bits, more than the ten allowed.
                    MIIntToBin.Invoke(oSignCalc, oParam);
                }
            }
            catch (TargetInvocationException tiex)
            {
                throw tiex.InnerException;
            }
        }

        [Test]
        public void testBinToInt()
        {
            string sChaineBin;
            int iChaineInt;
            object[] oParam = new object[1];

            /*retour de valeur ok*/
            {
                // La chaîne comptient la répresentation d'un nombre de 32bits
                // le chiffre contenu est inferieur ou egal à 2₁₀32
                sChaineBin = "0000000101";
                iChaineInt = 5;
                oParam[0] = sChaineBin;
                // BinToInt is the inverse of IntToBin: leading zeros are ignored, so "0000000101"
                // gives 5.
                Assert.Equals(iChaineInt, (int)MIBinToInt.Invoke(oSignCalc, oParam));

                sChaineBin = "0000000000";
                iChaineInt = 0;
                oParam[0] = sChaineBin;
                Assert.Equals(iChaineInt, (int)MIBinToInt.Invoke(oSignCalc, oParam));

                sChaineBin = "1111111111";
                iChaineInt = 1023; // 2¹⁰ - 1
                oParam[0] = sChaineBin;
                Assert.Equals(iChaineInt, (int)MIBinToInt.Invoke(oSignCalc, oParam));
            }

        }

        [Test]
        [ExpectedException(typeof(ArgumentException))]
        public void testBinToIntArgExc()
        {
            try
            {
                string sChaineBin;
                object[] oParam = new object[1];

                /*caractere incompatible*/
                {
                    sChaineBin = "1234546";
                    oParam[0] = sChaineBin;
                    // Any character other than 0 or 1 is expected to raise ArgumentException. A
                    // leading minus sign counts as such a character.
                    MIBinToInt.Invoke(oSignCalc, oParam);

                    sChaineBin = "-000011111";
                    oParam[0] = sChaineBin;
                    MIBinToInt.Invoke(oSignCalc, oParam);
                }
            }
            catch (TargetInvocationException tiex)
            {
                throw tiex.InnerException;
            }
        }

        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void testBinToIntOORExc()
        {
            try
            {
                string sChaineBin;
                int iChaineInt;
                object[] oParam = new object[1];

                /*srting trop longue*/
                sChaineBin = "111111111111111111111111111111111";
                Assert.Less(32, sChaineBin.Length);
                iChaineInt = -1;
                oParam[0] = sChaineBin;
                // The string is longer than the 32 bits an int holds, so
                // ArgumentOutOfRangeException is expected. The comparison with -1 is reached only
                // if no exception occurs.
                Assert.Equals(iChaineInt, (int)MIBinToInt.Invoke(oSignCalc, oParam));
            }
            catch (TargetInvocationException tiex)
            {
                throw tiex.InnerException;
            }
        }

        [Test]
        public void testBinToBase32()
        {
            string sChaineBin;
            string sChaineStr;
            object[] oParam = new object[1];

            /*retour de valeur ok*/
            {
                // La chaîne comptient la répresentation d'un nombre de 32bits
                // le chiffre contenu est inferieur ou egal à 2₁₀32
                sChaineBin = "0000000101";
                sChaineStr = "05";
                oParam[0] = sChaineBin;
                // Base 32 packs five bits per digit: 00000|00101 gives 0 and 5, hence "05".
                Assert.Equals(sChaineStr, (string)MIBinToBase32.Invoke(oSignCalc, oParam));

                sChaineBin = "0000000000";
                sChaineStr = "00";
                oParam[0] = sChaineBin;
                // Zero keeps one digit per five-bit group, giving "00", not "0".
                Assert.Equals(sChaineStr, (string)MIBinToBase32.Invoke(oSignCalc, oParam));

                sChaineBin = "1111111111";
                sChaineStr = "VV";
                oParam[0] = sChaineBin;
                // 11111|11111 is 31 and 31. "VV" shows the digits run 0–9 then A–V, with V for 31.
                Assert.Equals(sChaineStr, (string)MIBinToBase32.Invoke(oSignCalc, oParam));
            }

        }

        [Test]
        [ExpectedException(typeof(ArgumentException))]
        public void testBinToBase32ArgExc()
        {
            try
            {
                string sChaineBin;
                object[] oParam = new object[1];

                /*caractere incompatible*/
                {
                    sChaineBin = "1234546";
                    oParam[0] = sChaineBin;
                    // Same character rule as BinToInt: only 0 and 1 are accepted.
                    MIBinToBase32.Invoke(oSignCalc, oParam);

                    sChaineBin = "-000011111";
                    oParam[0] = sChaineBin;
                    MIBinToBase32.Invoke(oSignCalc, oParam);
                }
            }
            catch (TargetInvocationException tiex)
            {
                throw tiex.InnerException;
            }
        }

        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void testBinToBase32OORExc()
        {
            try
            {
                string sChaineBin;
                int iChaineInt;
                object[] oParam = new object[1];

                /*srting trop longue*/
                sChaineBin = "111111111111111111111111111111111111111111111111";
                Assert.Less(32, sChaineBin.Length);
                iChaineInt = -1;
                oParam[0] = sChaineBin;
                Assert.Equals(iChaineInt, (int)MIBinToInt.Invoke(oSignCalc, oParam));

                /*caracteres anormals*/
                sChaineBin = "1111111";
                iChaineInt = -1;
                oParam[0] = sChaineBin;
                Assert.Equals(iChaineInt, (int)MIBinToInt.Invoke(oSignCalc, oParam));
            }
            catch (TargetInvocationException tiex)
            {
                throw tiex.InnerException;
            }
        }

        [Test]
        public void test()
        {

        }
    }
}
