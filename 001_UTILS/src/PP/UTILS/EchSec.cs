/*
 * Wraps three native routines from atihzip.dll that pack files into an archive and unpack an
 * archive into a folder, either directly or with an extra temporary directory. Each nonzero return
 * code that a wrapper lists becomes an EchSecException whose message names the failing step. Every
 * wrapper passes the same fixed string as the native first argument, so callers supply only paths.
 * A return code of 0 means success.
 */
using System.Runtime.InteropServices;

namespace QUATEVIA.API.PP.UTILS
{
	public class EchSec
	{
		/// <summary>
		/// Default marshalling is used, and the DLL is loaded on first call, so a missing
		/// atihzip.dll surfaces then as DllNotFoundException.
		/// </summary>
		[DllImport("atihzip.dll")]
		private static extern int extract_ficsec(string ProdID,string ZipName, string FolderName);
		[DllImport("atihzip.dll")]
		private static extern int extract_ficsec_tmp(string ProdID,string ZipName, string FolderName, string TempDir);
		[DllImport("atihzip.dll")]
		private static extern int creer_ficsec(string ProdID,string ZipName, string FilesToZip);
		public EchSec()
		{
		}

		/// <summary>
		/// Codes 1 to 7 map in order to these steps: identifier check, compression, decompression,
		/// reading, integrity key computation, key file writing and archive production. Any code
		/// outside 0 to 7 leaves the switch and returns normally.
		/// </summary>
		public void CreateFicSec(string ZipName, string FilesToZip)
		{
			switch (creer_ficsec("4CC1A88C-207A-4538-87ED-5446E5393733", ZipName, FilesToZip))
			{
				case 0: { break ; }
				case 1: { throw new EchSecException("PRODID incorrect pour utilisation de l'échange sécurisée") ; }
				case 2: { throw new EchSecException("Problème de compression des fichiers temporaires") ; }
				case 3: { throw new EchSecException("Problème de décompression des fichiers temporaires") ; }
			case 4: { throw new EchSecException("Problème de lecture du contenu de [" + ZipName + "]") ; }
			case 5: { throw new EchSecException("Problème calcul de la clé d'intégrité") ; }
				case 6: { throw new EchSecException("Problème d'écriture du fichier contenant la clé d'intégrité") ; }
			case 7: { throw new EchSecException("Problème de production du fichier [" + ZipName + "]") ; }
			}
		}

        /// <summary>
        /// Code 7 reports a signature mismatch on ZipName. Codes outside 0 to 8 return normally.
        /// </summary>
        public void ExtractFicSec(string ZipName, string FolderName)
		{
			switch (extract_ficsec("4CC1A88C-207A-4538-87ED-5446E5393733", ZipName, FolderName))
			{
				case 0: { break ; }
				case 1: { throw new EchSecException("PRODID incorrect pour utilisation de l'échange sécurisée") ; }
				case 2: { throw new EchSecException("Problème de décompression du fichier [" + ZipName + "]") ; }
				case 3: { throw new EchSecException("Problème de décompression du contenu de [" + ZipName + "]") ; }
			case 4: { throw new EchSecException("Problème de lecture du contenu de [" + ZipName + "]") ; }
			case 5: { throw new EchSecException("Problème calcul de la clé d'intégrité") ; }
				case 6: { throw new EchSecException("Problème de lecture du fichier contenant la clé d'intégrité") ; }
				case 7: { throw new EchSecException("Signature de [" + ZipName + "] incorrecte (fichier modifié ou non issu de l'QUATEVIA)") ; }
				case 8: { throw new EchSecException("Problème d'extraction du fichier [" + ZipName + "]") ; }
			}
		}

        /// <summary>
        /// Uses the same code table as the two-argument overload, but the native call also receives
        /// TempDir.
        /// </summary>
        public void ExtractFicSec(string ZipName, string FolderName, string TempDir)
		{
			switch (extract_ficsec_tmp("4CC1A88C-207A-4538-87ED-5446E5393733", ZipName, FolderName, TempDir))
			{
				case 0: { break ; }
				case 1: { throw new EchSecException("PRODID incorrect pour utilisation de l'échange sécurisée") ; }
				case 2: { throw new EchSecException("Problème de décompression du fichier [" + ZipName + "]") ; }
				case 3: { throw new EchSecException("Problème de décompression du contenu de [" + ZipName + "]") ; }
			case 4: { throw new EchSecException("Problème de lecture du contenu de [" + ZipName + "]") ; }
			case 5: { throw new EchSecException("Problème calcul de la clé d'intégrité") ; }
				case 6: { throw new EchSecException("Problème de lecture du fichier contenant la clé d'intégrité") ; }
				case 7: { throw new EchSecException("Signature de [" + ZipName + "] incorrecte (fichier modifié ou non issu de l'QUATEVIA)") ; }
				case 8: { throw new EchSecException("Problème d'extraction du fichier [" + ZipName + "]") ; }
			}
		}
	}
}
