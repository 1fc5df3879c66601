using System;
using System.IO;
using System.Text;
using QUATEVIA.API.PP.DATIM.RSA;


#region QUATEVIA - Service de la Production - API
namespace QUATEVIA.API.PP.DATIM.RSA
{
	#region Class RSA2DATIM
	/// <summary>
	/// RSA2DATIM
	///	</summary>
	///	<remarks>
	/// Utilitaire convertissant les RSA (formats 209 à 213) au format DATIM.
	///	</remarks>
	public class RSA2DATIM
	{
		#region Const
		/// <summary>
		/// Position du numéro de version
		/// </summary>
		private const int POS_VER = 9;
		/// <summary>
		/// Longueur du numéro de version
		/// </summary>
		private const int LG_VER	= 3;
		/// <summary>
		/// Longueur de la partie fixe d'un RSA
		/// </summary>
		private const int LG_RSA_FIX = 150;

		/// <summary>
		/// Position du nombre d'unités médicales
		/// </summary>
		private const int POS_NB_RUM = 50;
		/// <summary>
		/// Longueur du nombre d'unités médicales
		/// </summary>
		private const int LG_NB_RUM = 2;
		/// <summary>
		/// Longueur de la partie variable par UM
		/// </summary>
		private const int LG_INFO_UM = 10;

		/// <summary>
		/// Position du nombre de DAS
		/// </summary>
		private const int POS_NB_DAS = 144;
		/// <summary>
		/// Longueur du nombre de DAS
		/// </summary>
		private const int LG_NB_DAS = 2;
		/// <summary>
		/// Position du nombre d'actes
		/// </summary>
		private const int POS_NB_ACT = 146;
		/// <summary>
		/// Longueur du nombre d'actes
		/// </summary>
		private const int LG_NB_ACT = 4;
		/// <summary>
		/// Longueur du code DAS
		/// </summary>
		private const int LG_COD_DAS = 6;
		/// <summary>
		/// Longueur du code Acte
		/// </summary>
		private const int LG_COD_ACT = 8;
		/// <summary>
		/// Longueur des infos d'un ACTE
		/// </summary>
		private const int LG_INFO_ACT = 21;
		/// <summary>
		/// Longueur du nombre d'occurence
		/// </summary>
		private const int LG_NB_OCC = 2;
		#endregion Const


		#region Constructeur
		/// <summary>
		/// Constructeur
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// </remarks>
		public RSA2DATIM()
		{
		}
		#endregion Constructeur




		#region Methodes privees
		 /// <summary>
		 /// tt_ RSA_211
		 /// </summary>
		 /// <param name="sLigRSA"></param>
		 /// <returns></returns>
		 /// <remarks>
		 /// </remarks>
		private string tt_RSA_211(string sLigRSA)
		{
			//DECLARATION

			//RETOUR
			StringBuilder sbRetour = new StringBuilder("");
			//PERFORMANCE
			try
			{
				//RECUPERER LA PARTIE FIXE ET LA PARTIE UM
				sbRetour.Append(sLigRSA.Substring(0, LG_RSA_FIX));

				// RECUP DIAG + UNITES MEDICALES
				int iNbRUM;
				try
				{
					// A blank or non-numeric count field is read as 0 instead of rejecting the
					// line.
					iNbRUM = Convert.ToInt32(sLigRSA.Substring(POS_NB_RUM, LG_NB_RUM));
				}
				catch
				{
					iNbRUM = 0;
				}
				//NBRE DE DAS
				int iNbDAS;
				try
				{
					iNbDAS = Convert.ToInt32(sLigRSA.Substring(POS_NB_DAS, LG_NB_DAS));
				}
				catch
				{
					iNbDAS = 0;
				}
				//NBRE D'ACTES
				int iNbACT;
				try
				{
					iNbACT = Convert.ToInt32(sLigRSA.Substring(POS_NB_ACT, LG_NB_ACT));
				}
				catch
				{
					iNbACT = 0;
				}

				//RECUPERATION DU VALEURS DAS
				sbRetour.Append(sLigRSA.Substring(LG_RSA_FIX + (iNbRUM * LG_INFO_UM), iNbDAS * LG_COD_DAS));

				// RECUPERER DIAG + 
				// RECUPERER ACTE + PARTIE VARIABLE
				int iPosDiag = LG_RSA_FIX + (iNbRUM * LG_INFO_UM) + (iNbDAS * LG_COD_DAS) + LG_COD_DAS / 2;
				// Offsets are 0-based. Output is the 150-char fixed part, the DAS codes, then 10
				// chars per act; the UM blocks are dropped. For example, with 2 UM and 3 DAS the
				// base is 150+20+18=188, so act i has its code at 191+21i (8 chars) and its count
				// at 207+21i (2 chars).
				int iPosActe = LG_RSA_FIX + (iNbRUM * LG_INFO_UM) + (iNbDAS * LG_COD_DAS) + LG_INFO_ACT - LG_NB_OCC;
				//

				for (int i = 0; i < iNbACT; i++)
				{
					sbRetour.Append(sLigRSA.Substring(iPosDiag + i * LG_INFO_ACT, LG_COD_ACT));
					sbRetour.Append(sLigRSA.Substring(iPosActe + i * LG_INFO_ACT, LG_NB_OCC));
				}

				//RETOUR
				return sbRetour.ToString();
			}
			//ERREUR
			catch
			{
				// The exception is rethrown unchanged, so a line shorter than the computed offsets
				// makes tt_RSA_DATIM return 2 and stop.
				throw;
			}
		}





		/// <summary>
		/// tt_RSA_213
		/// </summary>
		/// <param name="sLigRSA"></param>
		/// <returns></returns>
		/// <remarks>
		/// </remarks>
		private string tt_RSA_213(string sLigRSA)
		{
			//DECLARATION

			//RETOUR
			StringBuilder sbRetour = new StringBuilder("");

			//PERFORMANCE
			try
			{
				//RECUPERER LA PARTIE FIXE ET LA PARTIE UM
				sbRetour.Append(sLigRSA.Substring(0, 174));

				// Format 213 has a 174-char fixed part, the DAS count at 168, the act count at 170
				// and 9 chars per UM; the UM count is still read at POS_NB_RUM. For example, 1 UM
				// and 2 DAS give a base of 195, so acts start at 198+21i and their counts at
				// 214+21i.
				int iNbRUM;
				//NBRE DES UM
				try
				{
					iNbRUM = System.Convert.ToInt32(sLigRSA.Substring(POS_NB_RUM, LG_NB_RUM));
				}
				catch
				{
					iNbRUM = 0;
				}
				//NBRE DES DAS
				int iNbDAS;
				try
				{
					iNbDAS = System.Convert.ToInt32(sLigRSA.Substring(168, LG_NB_DAS));
				}
				catch
				{
					iNbDAS = 0;
				}
				//NBRE DES ACTES
				int iNbActe;
				try
				{
					iNbActe = System.Convert.ToInt32(sLigRSA.Substring(170, LG_NB_ACT));
				}
				catch
				{
					iNbActe = 0;
				}

				//RECUPERER LES VALEURS DAS
				sbRetour.Append(sLigRSA.Substring(174 + (iNbRUM * 9), iNbDAS * LG_COD_DAS));

				//RECUPERER POSITION DIAG  
				int iPosDia = 174 + (iNbRUM * 9) + (iNbDAS * LG_COD_DAS) + LG_COD_DAS / 2;
				//RECUPERER POSITION ACTE + UM
				int iPosActe = 174 + (iNbRUM * 9) + (iNbDAS * LG_COD_DAS) + LG_INFO_ACT - LG_NB_OCC;

				// PARCOURS SELECTION
				for (int i = 0; i < iNbActe; i++)
				{
					//RECUPERATION DU CODE ACTE
					sbRetour.Append(sLigRSA.Substring(iPosDia + (i * LG_INFO_ACT), LG_COD_ACT));
					//RECUPERATION DU NB OCC ACTE
					sbRetour.Append(sLigRSA.Substring(iPosActe + (i * LG_INFO_ACT), LG_NB_OCC));
				}

				//RETOUR
				return sbRetour.ToString();
			}
			//ERREUR
			catch
			{
				throw;
			}
		}
		#endregion Methodes privees



		#region Methodes
		/// <summary>
		/// Transforme le fichier RSA en format DATIM
		/// (Ote les 212)
		/// </summary>
		/// <param name="sNomFicRSA">Si on passe un vecteur de fichiers il faut concaténer avant!</param>
		/// <param name="sRepOut">repertoire pour le fichier généré</param>
		/// <returns>0:OK;1:ERR_DELETE;2:ERR_TT</returns>
		public int tt_RSA_DATIM(string sNomFicRSA, string sRepOut)
		{
			//ELIMINER LE FICHIER
			try
			{
				// File.Delete does not fail on a missing file; 1 means the file exists but could
				// not be removed.
				File.Delete(sRepOut + @"\rsa_rtt.txt");
			}
			//ERREUR
			catch
			{
				return 1;
			}
			//CREER LE FICHIER 
			//Ouverture du fichier en entrée
			StreamReader sreRSA = new StreamReader(sNomFicRSA, System.Text.Encoding.Default);
			//Ouverture du fichier en sortie
			StreamWriter sreFicRTT;
			try
			{
				// The input is closed here because the finally below, which normally closes it, is
				// not reached on this path.
				sreFicRTT = new StreamWriter(sRepOut + @"\rsa_rtt.txt", false, System.Text.Encoding.Default);
			}
			//ERREUR
			catch
			{
				sreRSA.Close();
				return 2;
			}
			// One builder is reused and cleared after every line.
			string sLigRSA;
			StringBuilder sbLigRTT = new StringBuilder("");
			//RECUPERATION NB-UM

			int iNbRUM;

			//PERFORMANCE
			try
			{
				//
				while ((sLigRSA = sreRSA.ReadLine()) != null)
				{
					//PICK  SIMPLE CASE
					switch (sLigRSA.Substring(POS_VER, LG_VER))
					{
						//ACTIONS
						case "209":
						// Versions 209 and 210 are copied unchanged. A line shorter than 12 chars
						// makes Substring throw, which returns 2.
						case "210":
							sbLigRTT.Append(sLigRSA);
							break;

						case "211":
							sbLigRTT.Append(tt_RSA_211(sLigRSA));
							break;
						// Format 212 keeps the fixed part and everything after the UM blocks up to
						// the end of the line.
						case "212":
							//RECUPERER LA PARTIE FIXE
							sbLigRTT.Append(sLigRSA.Substring(0, LG_RSA_FIX));
							//RECUPERER NB UM
							try
							{
								iNbRUM = System.Convert.ToInt32(sLigRSA.Substring(POS_NB_RUM, LG_NB_RUM));
							}
							catch
							{
								iNbRUM = 0;
							}
							//RECUPERER LES INFOS DAS
							sbLigRTT.Append(sLigRSA.Substring(LG_RSA_FIX + (iNbRUM * LG_INFO_UM)));
							break;
						case "213":

							//
							sbLigRTT.Append(tt_RSA_213(sLigRSA));
							break;
					}

					// A version not listed above leaves the builder empty, so that line is not
					// written.
					if (sbLigRTT.Length > 0)
						sreFicRTT.WriteLine(sbLigRTT.ToString());

					// CLEAR
					sbLigRTT.Remove(0, sbLigRTT.Length);
				}

				// The finally still runs and closes both files.
				return 0;
			}
				//ERREUR
			catch
			{
				//RETOUR
				return 2;
			}
				// FINAL
			finally
			{
				//FERMER LE FICHIER 
				sreFicRTT.Close();
				//FERMER LE FICHIER 
				sreRSA.Close();
			}
		}
		#endregion Methodes
	}
	#endregion Class RSA2DATIM
}
#endregion QUATEVIA - Service de la Production - API
