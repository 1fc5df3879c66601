namespace LEDDA2.Fichiers
{
    using System;
    using System.IO;
    using System.Data;
    using System.Text.RegularExpressions;
    using QUATEVIA.API.PP.UTILS.BD;
    using System.Configuration;

    /// <summary>
    /// 	Gère les fichiers textes
    /// </summary>
    public class CFichierText : CFichier
    {
        #region Variables Privées

        /// <summary>
        /// Reader de fichier
        /// </summary>
        private StreamReader _sr;
        /// <summary>
        /// nombre de ligne du fichier
        /// </summary>
        private int _nblig;
        #endregion

        #region Propriétés
        /// <summary>
        /// Permet de récupérer le reader
        /// </summary>
        public System.IO.StreamReader sr
        {
            get
            {
                return _sr;
            }
        }

        /// <summary>
        /// Permet de récupérer le nombre de ligne
        /// </summary>
        public int nblig
        {
            get
            {
                return _nblig;
            }
        }
        #endregion

        #region Méthodes
        /// <summary>
        /// Constructeur
        /// </summary>
        public CFichierText()
        {
            _sr = null;
        }

        /// <summary>
        /// Méthode permettant d'ouvrir un fichier texte
        /// </summary>
        public override void Ouvrir()
        {
            // When the file is missing, _sr stays null and no exception is raised. Lire then
            // returns null.
            if (Exist(this.RepNom))
            {
                FileStream fs = new FileStream(this.RepNom, FileMode.Open, FileAccess.Read);
                // The reader owns the FileStream, so closing sr also closes the file.
                // Encoding.Default is the system code page, not UTF-8.
                _sr = new StreamReader(fs, System.Text.Encoding.Default);
            }
        }

        /// <summary>
        /// Nothing is released here, so the caller must close sr after reading.
        /// </summary>
        public override void Fermer()
        {
        }

        /// <summary>
        /// Méthode permettant de lire un fichier texte
        /// </summary>
        /// <returns>StreamReader sr</returns>
        public override object Lire()
        {
            // This is false when Ouvrir found no file or was never called.
            if (this.FicIsTexte(sr) == false)
            {
                return null;
            }
            return sr;
        }

        /// <summary>
        /// Vérifie si un objet est bien de type Texte
        /// </summary>
        /// <param name="sFic">Objet possédant une valeur Texte</param>
        /// <returns>true or false</returns>
        public bool FicIsTexte(object sFic)
        {
            if (sFic is TextReader)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Permet de remplir un fichier de type texte avec des valeurs provenant d'une
        /// requête et d'un séparateur spécifié
        /// </summary>
        /// <param name="sPathApp">Répertoire de l'application où accéder à la BD</param>
        /// <param name="fs">Fichier de type StreamWriter où apporter les enregistrements</param>
        /// <param name="sNomTable">Nom de la table où récupérer les valeurs</param>
        /// <param name="sCommandString">Requête associée à la table où récupérer les valeurs</param>
        /// <param name="sep">Le séparateur à utiliser pour un enregistrements</param>
        public void RemplirFichierSep(string sPathApp, StreamWriter fs, string sNomTable, string sCommandString, string sep)
        {
            int i;

            // The setting is appended directly, so sPathApp must end with a directory separator.
            string RepNomBD = sPathApp + ConfigurationSettings.AppSettings["bd"];
            // The Jet 4.0 OLE DB provider is only available to 32-bit processes.
            string stringConnect = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + RepNomBD;
            AccesBD accessBD = new AccesBD(stringConnect);
            DataTable dt;
            bool matchresult;
            Regex rx;
            string stringline ="";
            // 1- Vérification des valeurs en entrée
            // 1-A vérification du fichier de sortie
            if (fs == null)
            {
                // This is the only input failure that leaves the writer untouched. Every later
                // failure closes fs before throwing, while success leaves it open for the caller.
                throw new NullReferenceException("Le fichier de sortie n'a pas de référence");
            }

            //1-B vérification de la table 
            if (sNomTable == null || sNomTable == "")
            {
                fs.Close();
                throw new ArgumentException("Table invalide", sNomTable);
            }

            //1-C vérification du champ
            if (sCommandString == null || sCommandString == "")
            {
                fs.Close();
                throw new ArgumentException("requête invalide", sCommandString);
            }

            //1-D vérification du séparateur
            if (sep == "" || sep == null)
            {
                fs.Close();
                throw new ArgumentException("séparateur inexistant", "sep");
            }

            // The separator must contain at least one character outside letters, digits and
            // underscore. ";" or "a;" pass, while "ab" is rejected.
            rx = new Regex("[^a-zA-Z0-9_]");
            matchresult = rx.IsMatch(sep);
            
            if (matchresult == false)
            {
                fs.Close();
                throw new ArgumentException("séparateur '" + sep + "' invalide", sep);
            }

            //2- Récupération des données ds la table et mises à stocker ds un tableau
            //2-A Requête de sélection dans la BD
            dt = accessBD.doREQ_SEL_DT(sCommandString, sNomTable);
            if (dt == null)
            {
                fs.Close();
                throw new NullReferenceException("Table invalide");
            }

            //Parcours de la table pour récupération des valeurs
            _nblig = dt.Rows.Count;
            for (i = 0; i < nblig; i++)
            {
                //Récupération des données
                DataRow dr = dt.Rows[i];
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // The separator goes only between columns. With values 1, "x" and 2 and ";",
                    // the line is "1;x;2". A DBNull value writes as an empty field.
                    if (j != 0)
                    {
                        // remplir séparateur
                        stringline += sep;
                    }
                    //remplir ligne
                    stringline += dr[j].ToString();
                }
                //écriture sur le fichier de sortie
                fs.WriteLine(stringline);
                stringline = "";
            }
            // Zero rows is checked after the loop, so nothing was written. The writer is closed
            // and the call fails rather than leaving an empty file open.
            if (nblig == 0)
            {
                fs.Close();
                throw new Exception("Fichier vide");
            }
        }

        /// <summary>
        /// Permet de créer un enregistrement Multi-colonnes donc présence de séparateur
        /// </summary>
        /// <param name="r">DataRow associé à un enregistrement de la base source</param>
        /// <param name="sListPosException">Liste contenant les positions à ne pas prendre en compte lors de la création de la ligne</param>
        /// <param name="sep">séparateur à utiliser entre les valeurs</param>
        /// <returns>l'enregistrement en cours</returns>
        public string CreationEnrSep(DataRow r, int[] sListPosException, string sep)
        {
            //Parcours des valeurs de la rangée en mémoire
            string stringline = "";
            bool bPremiere = true;
            for (int i = 0; i < r.ItemArray.Length; i++)
            {
                // Excluded positions are column indexes. Array.IndexOf throws on a null array, so
                // pass an empty array to keep every column.
                if (Array.IndexOf(sListPosException, i) < 0)
                {
                    // bPremiere tracks the first emitted value, so skipping column 0 adds no
                    // leading separator. For example, A, B and C with {0} and ";" give "B;C".
                    if (!bPremiere)
                    {
                        stringline += sep;
                    }
                    bPremiere = false;
                    stringline += r[i].ToString();
                }
            }
            return stringline;
        }
        #endregion
    }
}
