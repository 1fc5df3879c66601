/*
 * Calls the import and exchange code directly, without the form. RSA lines built by Jeu are loaded
 * into T_RSA, T_DIA, T_ACT and T_VAR, and a .tra.txt file fills T_TRA. A signed exchange zip is
 * read back, then altered so that its check must throw.
 */
using System;
using System.IO;
using System.IO.Compression;
using LEDDA2.Metier;
using QUATEVIA.API.PP.MCO.DATIM;
using Xunit;

namespace LEDDA.Tests
{
	/// <summary>Import des RSA, transcodage et fichiers d'échange, à travers les bibliothèques natives</summary>
	public class Natifs
	{
		[Fact]
		public void LesRsa213SontImportesDansT_RSA_T_DIA_T_ACT_T_VAR()
		{
			Outils.Reinit();
			// The import runs inside the program folder's wks; UnRsaIllisibleNEstPasImporte shows
			// it fails when that folder is missing.
			Directory.CreateDirectory(Outils.App + "/wks");
			string rsa = Jeu.Ecrire(Outils.Donnees, "test.rsa",
				Jeu.Rsa213(1, "05M091", "I10", new[] { "E119", "I500" }, new[] { "DEQP003" }),
				Jeu.Rsa213(2, "06C041", "K358", new string[0], new[] { "HHFA016", "ZZLP025" }),
				Jeu.Rsa213(3, "23Z02Z", "Z515", new[] { "C509" }, new string[0]));

			Assert.True(new DataLoader(Outils.Cnx, Outils.App).ImporterFicExt(rsa, "213", 1));

			// One T_RSA row per line. DAS go to T_DIA, where RSA 2 has none. Acts go to T_ACT with
			// NBOCC 1, where RSA 3 has none. Each RSA gets NBRUM 2 from its two UM blocks.
			Assert.Equal(new[] { "1|05M091|I10", "2|06C041|K358", "3|23Z02Z|Z515" },
				Outils.Lignes("SELECT NOBS, GHMGENRSA, DP FROM T_RSA ORDER BY NOBS"));
			Assert.Equal(new[] { "1|E119", "1|I500", "3|C509" }, Outils.Lignes("SELECT NOBS, DAS FROM T_DIA ORDER BY NOBS, DAS"));
			Assert.Equal(new[] { "1|DEQP003|1", "2|HHFA016|1", "2|ZZLP025|1" },
				Outils.Lignes("SELECT NOBS, CODACT, NBOCC FROM T_ACT ORDER BY NOBS, CODACT"));
			Assert.Equal(new[] { "1|2", "2|2", "3|2" }, Outils.Lignes("SELECT NOBS, NBRUM FROM T_VAR ORDER BY NOBS"));
		}

		/// <summary>Un RSA 211 plus court que ses actes, un dossier de travail absent : l'import échoue</summary>
		[Fact]
		public void UnRsaIllisibleNEstPasImporte()
		{
			Outils.Reinit();
			Directory.CreateDirectory(Outils.App + "/wks");
			// A 211 line padded to 146 characters and ending in "0001" declares one act it does
			// not contain.
			string court = Jeu.Ecrire(Outils.Donnees, "court.rsa", (Jeu.Finess + "211").PadRight(146) + "0001");
			Assert.False(new DataLoader(Outils.Cnx, Outils.App).ImporterFicExt(court, "211", 1));

			string rsa = Jeu.Ecrire(Outils.Donnees, "test.rsa", Jeu.Rsa213(1, "05M091", "I10", new string[0], new string[0]));
			// Outils.Donnees is passed as the program folder; Reinit leaves it with no wks.
			Assert.False(new DataLoader(Outils.Cnx, Outils.Donnees).ImporterFicExt(rsa, "213", 1));
		}

		[Fact]
		public void LeFichierTraRemplitT_TRA()
		{
			CTraitements oTrt = Outils.Reinit();
			string tra = Jeu.Ecrire(Outils.Donnees, "test.tra.txt", Jeu.Tra("12", 1, 1), Jeu.Tra("345", 2, 4));

			oTrt.TranscodIndexRSS(Outils.App, tra);

			// NUMRSS is left-padded to 7 digits, so "12" becomes "0000012".
			Assert.Equal(new[] { "0000012|0000000001|0000000001", "0000345|0000000002|0000000004" },
				Outils.Lignes("SELECT NUMRSS, CLERSA, NUMLIGRSS FROM T_TRA ORDER BY NUMRSS"));
		}

		[Fact]
		public void UnFichierDEchangeSeRelitEtSaModificationEstDetectee()
		{
			CTraitements oTrt = Outils.Reinit();
			string a = Jeu.Ecrire(Outils.Donnees, "a.txt", "premier"), b = Jeu.Ecrire(Outils.Donnees, "b.txt", "second", "fichier");
			string zip = Path.Combine(Outils.Donnees, "ech.zip"), dest = Path.Combine(Outils.Donnees, "dest");
			// The files to pack are given as one newline-separated list of paths.
			new LEDDA2.Signature.DllSecur().lance_dllCreer_ficsec("00000000-0000-0000-0000-000000000000", zip, a + "\n" + b);

			oTrt.VérifSignPd(Outils.App, zip, dest);
			Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(dest, "a.txt")));
			Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Path.Combine(dest, "b.txt")));

			// Overwriting the first byte of b.txt inside the zip must make the next check throw
			// the signature message.
			using (ZipArchive z = ZipFile.Open(zip, ZipArchiveMode.Update))
			using (StreamWriter w = new StreamWriter(z.GetEntry("b.txt").Open()))
				w.Write("S");
			Exception e = Assert.ThrowsAny<Exception>(() => oTrt.VérifSignPd(Outils.App, zip, dest));
			Assert.Equal("Signature du fichier d'échange incorrecte", e.Message);
		}
	}
}
