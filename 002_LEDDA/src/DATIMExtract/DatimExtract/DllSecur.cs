using System.Windows.Forms;
using QUATEVIA.API.PP.DATIM.RSA;
using QUATEVIA.API.PP.DATIM.EXTRACT;

namespace ExtractDatim
{
	/// <summary>
	/// Accès à la bibliothèque de sécurisation des fichiers d'échange
	/// </summary>
	public class DllSecur {
		/// <summary>
		/// Création du fichier d'échange sécurisé
		/// </summary>
		/// <param name="sSigProduit"></param>
		/// <param name="sFicEch"></param>
		/// <param name="sLstFic"></param>
		/// <returns></returns>
		[System.Runtime.InteropServices.DllImport("echsecur.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int creer_ficsec(string sSigProduit, string sFicEch, string sLstFic);

		/// <summary>
		/// Extraction du fichier d'échange sécurisé
		/// </summary>
		/// <param name="sSigProduit"></param>
		/// <param name="sFicEch"></param>
		/// <param name="sRepExtract"></param>
		/// <returns></returns>
		[System.Runtime.InteropServices.DllImport("echsecur.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int extract_ficsec(string sSigProduit, string sFicEch, string sRepExtract);
		/// <summary>
		/// Message d'erreur
		/// </summary>
		public string ErrMess = "";

		/// <summary>
		///  CREATE FICHIER D'ECHANGE
		/// </summary>
		/// <param name="sSigProduit"></param>
		/// <param name="sFicEch"></param>
		/// <param name="sLstFic"></param>
		/// <returns></returns>
		public bool lance_dllCreer_ficsec(string sSigProduit, string sFicEch, string sLstFic) {
			// START
			int res = creer_ficsec(sSigProduit, sFicEch, sLstFic);
			// The native call returns 0 on success; any other value is reported only through
			// ErrMess, and the numeric code itself is not kept.
			if (res == 0) {
				return true;
			}
			else {
				// ErrMess is never reset on success, so it should be read only after this method
				// has returned false.
				ErrMess = "Erreur lors de la création du fichier d'échange";
				return false;
			}
		}

		/// <summary>
		/// EXTRACT FICHIER D'ECHANGE
		/// </summary>
		/// <param name="sSigProduit"></param>
		/// <param name="sFicEch"></param>
		/// <param name="sRepExtract"></param>
		/// <returns></returns>
		public bool lance_dllExtract_ficsec(string sSigProduit, string sFicEch, string sRepExtract) {
			// EXTRACT DLLSEC
			int res = extract_ficsec(sSigProduit, sFicEch, sRepExtract);
			// CHECK RESPONSE MSG
			if (res == 0)
			{
				return true;
			}
			else if (res == 7)
			{
				// Code 7 is the only native result given its own message (wrong signature); every
				// other non-zero code gets the generic message below.
				ErrMess = "Signature du fichier d'échange incorrecte";
				return false;
			}
			else
			{
				ErrMess = "Erreur lors de la récupération du fichier d'échange";
				return false;
			}
		}
	} 
}
