/*
 * Wraps two cdecl functions exported by echsecur.dll, which create an exchange file from a file
 * list or extract one into a folder, both keyed by a product signature. Each wrapper turns a
 * nonzero return code into an exception.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;

namespace LEDDA2.Signature
{
	public class DllSecur
	{
		/// <summary>
		/// SignProd exposes this constant, which the constructor copies into _SignProd.
		/// </summary>
		private  const string vs="<PRODUCT_SIGNATURE>";

		[DllImport("echsecur.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int creer_ficsec(string sSigProduit,string sFicEch,string sLstFic);
		
		[DllImport("echsecur.dll",CallingConvention=CallingConvention.Cdecl)]
		private static extern int extract_ficsec(string sSigProduit,string sFicEch,string sRepExtract);

		private string _SignProd;

		public string SignProd
		{
			get
			{return _SignProd;}
		}
		
		public DllSecur()
		{
			_SignProd=vs;
		}

		public void lance_dllCreer_ficsec(string sSigProduit,string sFicEch,string sLstFic)
		{
			int iRetourDll=creer_ficsec(sSigProduit,sFicEch,sLstFic);
			if (iRetourDll!=0)
			{
				throw new System.Exception("Erreur lors de la création du fichier d'échange");
			}
		}
		public void lance_dllExtract_ficsec(string sSigProduit,string sFicEch, string sRepExtract)
		{
			int iRetourDll=extract_ficsec(sSigProduit,sFicEch,sRepExtract);
			// Code 7 is reported as a bad exchange-file signature; any other nonzero code gives a
			// generic extraction error.
			if (iRetourDll==7)
			{
				throw new System.Exception("Signature du fichier d'échange incorrecte");
			}
			if (iRetourDll!=0)
			{
				throw new System.Exception("Erreur lors de la récupération du fichier d'échange");
			}
		}
	}
}
