using System;
using System.IO;
using QUATEVIA.API.PP.UTILS.BD;
using LEDDA2.Signature;

namespace QUATEVIA.API.PP.UTILS.Wrapper
{
	/// <summary>
	/// Import du kit de références DATIM (refctlpub/refctlpriv) dans la base de données
	/// </summary>
	public class RefDATIM
	{
		/// <summary>Chaîne de connexion à la base</summary>
		public string ConnectionString;
		/// <summary>Kit de références à importer (zip)</summary>
		public string FileName;
		/// <summary>Répertoire des références, sous lequel le kit est décompressé</summary>
		public string ReferenceDir;

		private string _ReferenceSign = string.Empty;

		/// <summary>Signature du kit importé</summary>
		public string ReferenceSign
		{
			get { return _ReferenceSign; }
		}

		/// <summary>
		/// Décompresse le kit (absent ou illisible : exception), importe chaque fichier texte dans la table de son nom et calcule sa signature
		/// </summary>
		public void ImporterKitRef()
		{
			string sRepKit = Path.Combine(ReferenceDir, "wksref");
			if (Directory.Exists(sRepKit))
			{
				Directory.Delete(sRepKit, true);
			}
			Directory.CreateDirectory(sRepKit);
			try
			{
				new QuateviaZipLib().Unzip2Folder(FileName, sRepKit);
				string[] saFic = Directory.GetFiles(sRepKit);
				Array.Sort(saFic, StringComparer.Ordinal);
				AccesBD oBDD = new AccesBD(ConnectionString);
				foreach (string sFic in saFic)
				{
					if (Path.GetExtension(sFic).ToLower() == ".txt"
						&& !oBDD.ImporterFichier(sFic, Path.GetFileNameWithoutExtension(sFic), 1))
					{
						throw new Exception("Importation de la table de références " + Path.GetFileName(sFic) + " impossible");
					}
				}
				_ReferenceSign = new CsignatureCalculee().CalculVersion(saFic);
			}
			finally
			{
				Directory.Delete(sRepKit, true);
			}
		}
	}
}
