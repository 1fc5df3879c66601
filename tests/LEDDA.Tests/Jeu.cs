/*
 * Produces fixed-width RSA lines, fic.tra.txt lines and text files for the tests. Rsa213 fills a
 * space-padded fixed part through Placer, then appends two UM blocks and the DAS and act blocks.
 * Ecrire writes the lines to a file and returns its path.
 */
using System.IO;
using System.Text;

namespace LEDDA.Tests
{
	/// <summary>Données de test aux formats de shared/DESIGN.md</summary>
	internal static class Jeu
	{
		internal const string Finess = "123456789";

		/// <summary>RSA brut 213 : partie fixe de 174, blocs UM de 9, DAS de 6, actes de 21</summary>
		internal static string Rsa213(int nobs, string ghm, string dp, string[] das, string[] actes)
		{
			// Placer positions are 1-based. For example, Placer(l, 10, "213") overwrites
			// characters 10 to 12 of the 174.
			StringBuilder l = new StringBuilder(new string(' ', 174));
			Placer(l, 1, Finess);
			Placer(l, 10, "213");
			Placer(l, 13, nobs.ToString("D10"));
			Placer(l, 23, "11");
			Placer(l, 25, ghm);
			Placer(l, 31, dp);
			Placer(l, 51, "02");
			Placer(l, 169, das.Length.ToString("D2"));
			Placer(l, 171, actes.Length.ToString("D4"));
			// Two 9-character UM blocks, which Natifs expects to be counted as NBRUM 2.
			l.Append("UM1234567UM7654321");
			foreach (string d in das)
				l.Append(d.PadRight(6));
			foreach (string a in actes)
				l.Append("xxx" + a.PadRight(8) + "ACTXXXXX" + "01");
			return l.ToString();
		}

		private static void Placer(StringBuilder l, int pos, string v)
		{
			// Overwrites in place, so the builder keeps its length of 174.
			l.Remove(pos - 1, v.Length).Insert(pos - 1, v);
		}

		/// <summary>ligne de *.tra.txt : NUMRSS(7) CLERSA(10) NUMLIGRSS(10)</summary>
		internal static string Tra(string numRss, int nobs, int ligne)
		{
			// For example, Tra("12", 1, 1) gives "0000012" + "0000000001" + "0000000001".
			return numRss.PadLeft(7, '0') + nobs.ToString("D10") + ligne.ToString("D10");
		}

		internal static string Ecrire(string dossier, string nom, params string[] lignes)
		{
			Directory.CreateDirectory(dossier);
			string f = Path.Combine(dossier, nom);
			File.WriteAllLines(f, lignes, Encoding.Default);
			return f;
		}
	}
}
