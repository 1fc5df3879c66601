/*
 * Unit tests for CFichierXml under csUnit. SetUpMethod builds a fresh instance before each test
 * and CleanupMethod drops it afterwards; only testFicIsXml uses that shared instance. The Lire
 * tests build their own instances from a file name and a folder. They read sample files under the
 * fixed DossierTest folder, so they depend on those files being on disk. Each exception test
 * passes as soon as Lire throws the type named in its ExpectedException attribute.
 */
namespace LEDDA2.Test
{
    using System;
    using LEDDA2.Fichiers;
    using System.IO;
    using System.Xml;
    using csUnit;

    public class CFichierXmlTest
    {
        /// <summary>
        /// Nom du dossier pour ce set de test
        /// </summary>
        private static string DossierTest = "E:\\Visual Studio Projects\\LEDDA2\\bin\\testU\\";

        /// <summary>
        /// Nom du fichier de test
        /// </summary>
        private static string FichierTest = "fic_origin\\fe.xml";

        /// <summary>
        /// utilisé par les méthodes à tester
        /// </summary>
        private CFichierXml oFicXml;

        [SetUp]
        public void SetUpMethod()
        {            
            this.oFicXml = new CFichierXml();
        }

        [TearDown]
        public void CleanupMethod()
        {
            this.oFicXml = null;
        }

        [Test]
        public void testOuvrir()
        {

        }

        [Test]
        public void testFermer()
        {

        }

        [Test]
        public void testLire()
        {
            string sFic = FichierTest;
            string sRep = DossierTest;

            // The constructor takes the file name first and the folder second, and Nom and Rep are
            // expected to hold them unchanged, so the name stays relative to the folder.
            CFichierXml oFocXml = new CFichierXml(sFic, sRep);

            Assert.Equals("fic_origin\\fe.xml", oFocXml.Nom);
            Assert.Equals(DossierTest, oFocXml.Rep);

            // Only checks that Lire returns some object for a readable XML file; the object's type
            // is not examined.
            object oObj = oFocXml.Lire();
            Assert.NotNull(oObj);
        }

        [Test]
        [ExpectedException(typeof(DirectoryNotFoundException))]
        public void testLireIODirExc()
        {
            string sFic = FichierTest;
            string sRep = DossierTest;

            // This instance, built with valid values, is replaced before Lire is ever called.
            CFichierXml oFocXml = new CFichierXml(sFic, sRep);

            //repertoire null
            sRep = null;
            // With a null folder, Lire is expected to throw DirectoryNotFoundException; if it
            // does, the test ends here and the bad-path case below never runs.
            oFocXml = new CFichierXml(sFic, sRep);
            object oObj = oFocXml.Lire();
            Assert.Null(oObj);

            // repertoire nom\\ + separateur incorrect
            sRep = "chemin incorrect\\";
            oFocXml = new CFichierXml(sFic, sRep);
            oObj = oFocXml.Lire();
            Assert.Null(oObj);
        }

        [Test]
        [ExpectedException(typeof(FileNotFoundException))]
        public void testLireIOFileExc()
        {
            string sFic = FichierTest;
            string sRep = DossierTest;

            CFichierXml oFocXml = new CFichierXml(sFic, sRep);

            //fichier null
            sFic = null;
            // A null file name is expected to make Lire throw FileNotFoundException, which ends
            // the test before the missing-file case.
            oFocXml = new CFichierXml(sFic, sRep);
            object oObj = oFocXml.Lire();
            Assert.Null(oObj);

            //fichier qui n'existe pas
            sFic = "fichier inexistant";
            oFocXml = new CFichierXml(sFic, sRep);
            oObj = oFocXml.Lire();
            Assert.Null(oObj);                        
        }

        [Test]
        [ExpectedException(typeof(XmlException))]
        public void testLireXmlExc()
        {
            string sFic = FichierTest;
            string sRep = DossierTest;

            CFichierXml oFocXml = new CFichierXml(sFic, sRep);

            // lecture d'un fichier qui n'est pas un xml
            sFic = "fic_Origin\\000000001.2006.1.rss.txt";  // fichier texte
            // Reading a plain text file from the valid folder is expected to make Lire raise
            // XmlException.
            oFocXml = new CFichierXml(sFic, sRep);
            object oObj = oFocXml.Lire();
            Assert.Null(oObj);

            // remettre le bon fichier xml
            sFic = FichierTest;
        }

        [Test]
        public void testFicIsXml()
        {
            string sFic;
            
            sFic = DossierTest + "fic_Origin\\fe.xml";
            /*fichier xml*/
            {
                // The reader opens the same sample XML as FichierTest, through an absolute path,
                // and FicIsXml should report true for it.
                XmlTextReader hXmlReader = new XmlTextReader(sFic);
                Assert.True(this.oFicXml.FicIsXml(hXmlReader));

                // flux à blanc
                hXmlReader = null;
                // A null reader must give false rather than throw.
                Assert.False(this.oFicXml.FicIsXml(hXmlReader));
            }

            /*fichier autre*/
            {
                sFic = DossierTest + "fic_Origin\\000000001.2006.1.rss.txt";
                // A StreamReader over a text file is also passed to FicIsXml and must give false;
                // it is then closed so the file is released.
                StreamReader hStrReader = new StreamReader(sFic);
                Assert.False(this.oFicXml.FicIsXml(hStrReader));
                hStrReader.Close();
            }

        }

        [Test]
        public void test()
        {

        }
    }
}
