namespace LEDDA2.Test
{
    using csUnit;
   
    /// <summary>
    /// Summary description for CFichierTexteTest
    /// </summary>
    [TestFixture]
    [Ignore("pas testé")]
    public class CFichierTextTest
    {
        /// <summary>
        /// Nom du dossier pour ce set de test
        /// </summary>
        private static string DossierTest = "E:\\Visual Studio Projects\\LEDDA2\\bin\\testU\\";

        /// <summary>
        /// instance de <see cref=CFichierText/>
        /// </summary>
        private Fichiers.CFichierText oFicTxt;

        /// <summary>
        /// Mise en place : instance de <see cref=CFichierText/>
        /// </summary>
        public void SetUp()
        {
            this.oFicTxt = new Fichiers.CFichierText();
        }

        /// <summary>
        /// Libère toutes les ressources réservées
        /// </summary>
        public void TearDown()
        {
            this.oFicTxt = null;
        }

        /// <summary>
        /// Teste si un fichier existe ou non
        /// </summary>
        public void testExist()
        {
            string sFic;
            sFic = DossierTest + "000000001.2006.1.rss.txt";
            // Passes only while this sample file sits directly in DossierTest, outside fic_origin.
            Assert.True(this.oFicTxt.Exist(sFic));

            sFic = null;
            // A null path is expected to give false rather than throw.
            Assert.False(this.oFicTxt.Exist(sFic));

            // A drive root is a folder, and Exist is expected to answer false for folders.
            sFic = "E:\\";
            Assert.False(this.oFicTxt.Exist(sFic));
        }

        /// <summary>
        /// Teste si un dossier existe ou non
        /// </summary>
        public void testExistFolder()
        {
            string sFic;
            sFic = DossierTest;
            Assert.True(this.oFicTxt.ExistFolder(sFic));

            sFic = null;
            Assert.False(this.oFicTxt.ExistFolder(sFic));
            
            sFic = "E:\\blabla";
            Assert.False(this.oFicTxt.ExistFolder(sFic));

            sFic = DossierTest + "000000001.2006.1.rss.txt";
            // The reverse rule: an existing file path must not count as a folder.
            Assert.False(this.oFicTxt.ExistFolder(sFic));
        }

        public void testOuvrir()
        {
            this.oFicTxt.Ouvrir();
        }
    }
}
