/*
 * Computes and checks MD5-based signatures of files. CalculHashFile hashes a file and spells each
 * of the 16 digest bytes as two characters from tabCorIntBase32, giving a 32-character string:
 * IntToBin writes the byte as 10 bits and BinToBase32 reads them as two 5-bit digits.
 * VerifSignature compares that string with the first line of a reference file. CalculVersion
 * hashes a temporary file of per-file strings, and VerifSignList compares the result with an
 * expected value.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Security.Cryptography;
using System.Text;

namespace LEDDA2.Signature
{
	public class CsignatureCalculee:CSignature
	{
		/// <summary>
		/// Base-32 digit table: index 0 to 31 maps to '0' to '9', then 'A' to 'V'.
		/// </summary>
		private char[] tabCorIntBase32={'0','1','2','3','4','5','6','7','8','9',
																		 'A','B','C','D','E','F','G','H','I','J',
																		 'K','L','M','N','O','P','Q','R','S','T',
																		 'U','V'};
		public CsignatureCalculee()
		{
		}
		public override string CreerSignature(string sNomFichier)
		{
			return null;
		}
		public Boolean VerifSignature(string sNomFic, string sNomFicSignRef)
		{
			if(sNomFic==null)
				throw new ArgumentNullException(sNomFic,"Le fichier ' "+sNomFic+" ' ne peut être null");
			if(sNomFicSignRef==null)
				throw new ArgumentNullException(sNomFicSignRef,"Le fichier ' "+sNomFicSignRef+" ' ne peut être null");
			string sHashFic;
			StreamReader sr=new StreamReader(sNomFicSignRef);
			try
			{
				// Only the first line is read; it must hold a string in the form CalculHashFile
				// produces.
				sHashFic=sr.ReadLine();
			}
			finally
			{
				sr.Close();
			}
			return sHashFic==CalculHashFile(sNomFic);
		}
		public Boolean VerifSignList(string[] sListFic, string sNomSignRef)
		{
			if(sListFic==null)
				throw new ArgumentNullException("La liste des fichiers ne peut être nulle");
			// The length check matches the 32 characters CalculVersion returns.
			if((sNomSignRef==null)||(sNomSignRef.Length!=32))
				throw new ArgumentNullException(sNomSignRef,"La signature est invalide.");
			return sNomSignRef==CalculVersion(sListFic);
		}
		public string RecupFileInDir(string sDossier,string sNomFic) 
		{
			if(sDossier==null)
				throw new ArgumentNullException(sDossier,"Le dossier ' "+sDossier+" ' n'existe pas");
			string[] saFic=Directory.GetFiles(sDossier);
			string sFicRech=null;
			for(int iC=0;iC<saFic.Length;iC++)
			{
				// Matching is on the whole path string, so sDossier must end with a separator for
				// sDossier+sNomFic to equal an entry from GetFiles.
				if(saFic[iC].Equals(sDossier+sNomFic))
				{
					sFicRech=saFic[iC];
				}
			}
			if(sFicRech==null)
				throw new NullReferenceException("Le fichier "+sDossier+sNomFic+" n'a pas été trouvé. La feuille d'extraction ne provient pas de DATIM");
			return sFicRech;
		}
		private string CalculHashFile(string sFilePath)
		{
			string sReturn="";
			FileStream fs;
			if(sFilePath==null)
				throw new ArgumentNullException(sFilePath,"Le fichier ' "+sFilePath+" ' ne peut être null");
			fs=new FileStream(sFilePath,FileMode.Open,FileAccess.Read);
			MD5 md5=new MD5CryptoServiceProvider();
			byte[] fileMd5Bytes = md5.ComputeHash(fs);
			fs.Close();
			for (int iC=0;iC<fileMd5Bytes.Length;iC++)
			{
				// Example: byte 200 becomes "0011001000", whose 5-bit groups 00110 and 01000 give
				// digits 6 and 8, so "68" is appended.
				sReturn+=BinToBase32(IntToBin(Convert.ToInt32(fileMd5Bytes[iC]),10));
			}
			return sReturn;
		}
		public string CalculVersion(string[] saLstFic)
		{
			string sReturn="";
			TempFileCollection tmpFileCollec=new TempFileCollection();
			tmpFileCollec.AddFile(tmpFileCollec.BasePath+"~signver.tmp",false);
			StreamWriter sw=new StreamWriter(tmpFileCollec.BasePath+"~signver.tmp",false,Encoding.UTF8);
			try
			{
				// Each file's string goes on its own line in list order, so reordering saLstFic
				// changes the version string.
				for(int iC=0;iC<saLstFic.Length;iC++)
				{
					sw.WriteLine(CalculHashFile(saLstFic[iC]));
				}
			}
			catch
			{
				// On any failure the temporary file is removed before the exception is rethrown.
				sw.Close();
				tmpFileCollec.Delete();
				throw;
			}
			finally
			{
				sw.Close();
			}
			sReturn=CalculHashFile(tmpFileCollec.BasePath+"~signver.tmp");
			tmpFileCollec.Delete();
			return sReturn;
		}
		private string IntToBin(int iValue,int iNbDigit)
		{
			if(iValue<0) 
				throw new ArgumentOutOfRangeException(iValue.ToString());
			// Each recursion level emits one low bit and lowers the width by one, so the final
			// PadLeft fills the result to iNbDigit characters: 5 with width 10 gives "0000000101".
			if(iValue/2==0) 
				return Convert.ToString(iValue%2).PadLeft(iNbDigit,'0');
			else 
				return this.IntToBin(iValue/2,iNbDigit-1)+Convert.ToString(iValue%2);
		}
		private int BinToInt(string sValue)
		{
			int iReturn=0;
			for(int iC=0;iC<sValue.Length;iC++)
			{
				if((!sValue.Substring(iC,1).Equals("0"))&&(!sValue.Substring(iC,1).Equals("1")))
					throw new ArgumentException("Ce n'est pas un nombre binaire",sValue);
				// Reads bits left to right, doubling the total before adding each bit.
				iReturn=Convert.ToInt32(sValue.Substring(iC,1))+2*iReturn;
			}
			if(iReturn<0) 
				throw new ArgumentOutOfRangeException(sValue);
			return iReturn;
		}
		private string BinToBase32(string sValue)
		{
			int iLong;
			string sAjout="";
			string sRetour="";
			iLong=sValue.Length;
			// The width is rounded up to a multiple of 5 with leading zeros; the 10-bit input from
			// CalculHashFile needs none.
			if(iLong%5!=0)
			{
				iLong=(iLong/5+1)*5;
			}
			sRetour=sValue.PadLeft(iLong,'0');
			for(int iC=0;iC<iLong/5;iC++)
			{
				sAjout+=this.tabCorIntBase32[BinToInt(sRetour.Substring(5*iC,5))];
			}
			return sAjout;
		}
	}
}
