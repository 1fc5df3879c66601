namespace LEDDA2.Fichiers
{
	using System;
	using System.IO;
	using System.Xml;

    /// <summary>
    /// 	Créé ou récupère un fichier Xml ou Texte
    /// </summary>
    public abstract class CFichier
	{
		#region Types
        /// <summary>
        /// Liste des valeurs possibles pour le typ de fichier créé
        /// Indef = indéfini
        /// Xml = fichier xml
        /// Zip = fichier zip
        /// Texte = fichier Texte 
        /// </summary>
		public enum LstType
		{
			Indef,
			Xml,
			Zip,
			Texte
		}
		#endregion

		#region Variables Privées
		private string nom; //nom du fichier
		private string rep; //répertoire du fichier
		private string repnom; //Chemin complet du fichier
		protected LstType typfic; //type de fichier utilisé
		#endregion

		#region Méthodes Publiques
		/// <summary>
		/// Permet d'ouvrir un fichier
		/// </summary>
		public abstract void Ouvrir();

		/// <summary>
		/// Permet de fermer un fichier
		/// </summary>
		public abstract void Fermer();

		/// <summary>
		/// Permet de lire le contenu d'un fichier
		/// </summary>
		/// <returns></returns>
		public abstract object Lire();
		#endregion

		#region Propriétés
        /// <summary>
        /// Nom du fichier, lance une exception si la valeur du nom est invalide
        /// </summary>
		public string Nom
		{
			get
			{
				// Only null throws; an empty name is returned as it is.
				if (nom != null)
				{
					return nom;
				}
				else
				{
					throw new FileNotFoundException("Le nom de fichier donné est incorrect");
				}
			}
		}

        /// <summary>
        /// Le répertoire du fichier, lance une exception si le nom est invalide
        /// </summary>
		public string Rep
		{
			get
			{
				if (rep != null)
				{
					return rep;
				}
				else
				{
					throw new DirectoryNotFoundException("Le chemin du dossier donné est incorrect");
				}
			}
		}

        /// <summary>
        /// Obtient le chemin complet d'un fichier
        /// </summary>
		public string RepNom
		{
			get
			{
				// The name is checked before the directory, so when both are null the caller gets
				// FileNotFoundException.
				if (nom == null)
				{
					throw new FileNotFoundException("Le nom de fichier donné est incorrect");
				}
				if (rep == null)
				{
					throw new DirectoryNotFoundException("Le chemin du dossier donné est incorrect");
				}
				//Vérifie si la fin du répertoire est un "\"
				if (Rep.EndsWith("\\"))
				{
					// The separator is added only when missing. For example, "C:\data" and "a.txt"
					// give "C:\data\a.txt", and "C:\data\" gives the same result, not a doubled
					// backslash.
					repnom = rep + nom;
				}
				else
				{
					repnom = rep + "\\" + nom;
				}
				return repnom;
			}
		}

        /// <summary>
        /// Récupère le type de fichier utilisé, xml, zip ou txt (LstType)
        /// </summary>
		public LstType TypFic
		{
			// Stays Indef unless the three-argument constructor or a subclass sets it.
			get {return typfic;}
		}
		#endregion

		#region Constructeur
		/// <summary>
		/// Constructeur
		/// </summary>
		public CFichier()
		{
			// Placeholder values keep Nom and Rep from throwing. RepNom then gives "chemin du
			// fichier\Nom du fichier", which Exist reports as missing unless such a file really
			// exists.
			nom = "Nom du fichier";
			typfic = LstType.Indef;
			rep = "chemin du fichier";
		}

		/// <summary>
		/// Nom et répertoire du fichier passé en paramêtre
		/// </summary>
		/// <param name="sNom">Nom du fichier</param>
		/// <param name="sChemin">Le chemin du fichier</param>
		public CFichier(string sNom, string sChemin)
		{
			nom = sNom;
			typfic = LstType.Indef;
            rep = sChemin;
		}

		/// <summary>
		/// Nom et répertoire du fichier et type d'objet passés en paramêtre
		/// </summary>
		/// <param name="sNom">Nom du fichier</param>
		/// <param name="sTypFic">Type de CFichier</param>
		/// <param name="sChemin">Le chemin du fichier</param>
		public CFichier(string sNom,LstType sTypFic, string sChemin)
		{
			nom = sNom;
			typfic = sTypFic;
            rep = sChemin;
		}
		#endregion

		#region Autres méthodes
        /// <summary>
        /// Vérifie si un fichier existe déjà
        /// </summary>
        /// <param name="sPathFic">Le chemin complet du fichier</param>
        /// <returns>true or false</returns>
		public bool Exist(string sPathFic)
		{
			// Null returns false here, because the FileInfo constructor throws on a null path.
			if (sPathFic == null)
			{
				return false;
			}
		
			// FileInfo.Exists is false for a directory, so only a file path can return true.
			FileInfo fi = new FileInfo(sPathFic);
			if (fi.Exists)
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Vérifie si un répertoire existe
        /// </summary>
        /// <param name="sFolder">Nom du répertoire</param>
        /// <returns>true or false</returns>
        public bool ExistFolder(string sFolder)
		{
			// Directory.Exists returns false for null, empty or invalid paths instead of throwing.
			if (Directory.Exists(sFolder))
			{
				return true;
			}
			return false;
		}
		#endregion
	}
}
