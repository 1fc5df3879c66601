/*
 * Builds the on-disk inputs of a module A run. A reference kit is zipped into
 * ref/refctlpub2024T1.zip. A GENRSA folder gets two pairs of input and output archives in
 * sauvegarde. An extraction sheet is zipped with its manifest. Creer keeps the paths and
 * signatures the tests compare against and saves the GENRSA folder as RepGENRSA in the database,
 * so it has to run after Outils.Reinit.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security;
using LEDDA2.Metier;
using LEDDA2.Signature;

namespace LEDDA.Tests
{
	/// <summary>Feuille d'extraction, dossier GENRSA avec ses archives, kit de références (2024, trimestre 1, ex-DGF)</summary>
	internal class Scenario
	{
		/// <summary>
		/// SignRef signs the kit folder; SignData signs the unpacked files of the second archive.
		/// </summary>
		internal string Feuille, Genrsa, SignData, SignRef;

		/// <summary>
		/// Test 101: the share of RSA whose GHM starts with 05, divided by sNbRSA, is flagged above
		/// 0.1.
		/// </summary>
		internal const string Script = "oDE.ExecTest(101, \"(SELECT COUNT(*) FROM T_RSA WHERE LEFT(GHMGENRSA,2)='05')/\"+sNbRSA, "
			+ "\"NOBS FROM T_RSA WHERE LEFT(GHMGENRSA,2)='05'\", \"VALEUR>0.1\", \"GetScoreStd\", true);";

		/// <summary>Une activité de chaque type : RSA 3 (type 1), test 101 élisant le RSA 1 (type 2),
		/// requête sur les RSA 1 et 2 (type 3), RSS 0000200 (type 4)</summary>
		internal static readonly string[][] Activites =
		{
			new[] { "99", "1", "1", "Un RSA", "SELECT NOBS FROM T_RSA WHERE NOBS=3" },
			new[] { "1", "2", "50", "Test 101", Script },
			new[] { "2", "3", "150", "Requête", "SELECT NOBS FROM T_RSA WHERE DP LIKE 'K%' OR DP='I10'" },
			new[] { "98", "4", "1", "Un RSS", "0000200" },
		};

		/// <summary>
		/// Reads the hash from the private CalculHashFile; Creer writes it into the manifest.
		/// </summary>
		internal static string Hash(string fichier)
		{
			return (string)typeof(CsignatureCalculee).GetMethod("CalculHashFile", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(new CsignatureCalculee(), new object[] { fichier });
		}

		/// <summary>
		/// Files are sorted ordinally, as ImporterKitRef sorts them before signing, so the
		/// signature of the same kit folder comes out the same.
		/// </summary>
		private static string Signature(string dossier)
		{
			string[] f = Directory.GetFiles(dossier);
			Array.Sort(f, StringComparer.Ordinal);
			return new CsignatureCalculee().CalculVersion(f);
		}

		private static string Zipper(string dossier, string zip)
		{
			// CreateFromDirectory throws if the zip already exists, hence the delete first.
			File.Delete(zip);
			ZipFile.CreateFromDirectory(dossier, zip);
			return zip;
		}

		internal static Scenario Creer(string[][] activites = null, string signref = null, string signdata = null, bool manifesteFaux = false)
		{
			Scenario s = new Scenario();
			string d = Outils.Donnees;

			string kit = Path.Combine(d, "kit");
			// schema.ini declares the columns of each delimited .txt file. Having no .txt
			// extension, it is not imported as a table by ImporterKitRef.
			Jeu.Ecrire(kit, "schema.ini", "[VERCLASSIF.txt]", "Format=Delimited(;)", "col1=VERCLASSIF Char Width 2", "col2=NOPERIODE Long",
				"[REF_LIB_TEST.txt]", "Format=Delimited(;)", "col1=TEST Long", "col2=CATETAB Long", "col3=LIBTEST Char Width 255",
				"[REF_TEST_DATIM.txt]", "Format=Delimited(;)", "col1=TEST Long", "col2=TYPEB Long", "col3=MOY Double", "col4=STD Double",
				"col5=P5 Double", "col6=P95 Double", "col7=PONDER Double");
			Jeu.Ecrire(kit, "VERCLASSIF.txt", "11;1");
			Jeu.Ecrire(kit, "REF_LIB_TEST.txt", "101;0;Part des GHM de la CMD 05");
			Jeu.Ecrire(kit, "REF_TEST_DATIM.txt", "101;0;0.1;0.1;0;1;2");
			Directory.CreateDirectory(Outils.App + "/ref");
			Zipper(kit, Outils.App + "/ref/refctlpub2024T1.zip");
			// The signature covers every kit file, schema.ini included.
			s.SignRef = Signature(kit);

			s.Genrsa = Path.Combine(d, "GENRSA");
			Jeu.Ecrire(s.Genrsa, "WGENRSA.exe", "");
			string swg = Path.Combine(s.Genrsa, "sauvegarde"), arc = Path.Combine(d, "archive");
			Directory.CreateDirectory(swg);
			for (int n = 1; n <= 2; n++)
			{
				string entree = Path.Combine(arc, n + "in"), sortie = Path.Combine(arc, n + "out");
				Jeu.Ecrire(entree, "fic.rss.txt", Rss("0000100"), Rss("0000200"), Rss("0000200"), Rss("0000300"));
				Jeu.Ecrire(entree, "fic.ium.txt", "UM" + n);
				Jeu.Ecrire(sortie, "fic.rsa",
					Jeu.Rsa213(1, "05M091", "I10", new[] { "E119" }, new[] { "DEQP003" }),
					Jeu.Rsa213(2, "06C041", "K358", new string[0], new[] { "HHFA016" }),
					Jeu.Rsa213(3, "23Z02Z", "Z515", new string[0], new string[0]));
				Jeu.Ecrire(sortie, "fic.tra.txt", Jeu.Tra("100", 1, 1), Jeu.Tra("200", 2, 2), Jeu.Tra("300", 3, 4));
				// Each archive is named FINESS.2024.1.n, and the module B error test deletes the
				// ".2.in" one.
				Zipper(entree, Path.Combine(swg, Jeu.Finess + ".2024.1." + n + ".in.zip"));
				Zipper(sortie, Path.Combine(swg, Jeu.Finess + ".2024.1." + n + ".out.zip"));
				// The output files are copied into the input folder after zipping. SignData for n
				// == 2 therefore covers the RSS, unit, RSA and tra files together.
				foreach (string f in Directory.GetFiles(sortie))
					File.Copy(f, Path.Combine(entree, Path.GetFileName(f)));
				if (n == 2)
					s.SignData = Signature(entree);
			}

			string fe = Path.Combine(d, "fe");
			string xml = "<DATIM><PARAM><FINESS>" + Jeu.Finess + "</FINESS><annee>2024</annee><periode>1</periode><ssr>TRUE</ssr>"
				+ "<longsej>FALSE</longsej><psy>FALSE</psy><statut>1</statut><typetab>2</typetab><signref>" + (signref ?? s.SignRef)
				+ "</signref><signdata>" + (signdata ?? s.SignData) + "</signdata></PARAM>";
			int cpt = 0;
			// CPT numbers the activities from 1. The signref and signdata overrides are written
			// both in PARAM and in every FEUIL_EXTR.
			foreach (string[] a in activites ?? Activites)
				xml += "<FEUIL_EXTR><signref>" + (signref ?? s.SignRef) + "</signref><signdata>" + (signdata ?? s.SignData) + "</signdata><CPT>" + ++cpt
					+ "</CPT><FINESS>" + Jeu.Finess + "</FINESS><annee>2024</annee><periode>1</periode><noactiv>" + a[0] + "</noactiv><typactiv>"
					+ a[1] + "</typactiv><effactiv>" + a[2] + "</effactiv><libactiv>" + a[3] + "</libactiv><infoactiv>"
					+ SecurityElement.Escape(a[4]) + "</infoactiv></FEUIL_EXTR>";
			string fexml = Jeu.Ecrire(fe, "fe.xml", xml + "</DATIM>");
			// The manifest holds the hash of fe.xml, or 32 'A' characters when a mismatch is
			// wanted.
			Jeu.Ecrire(fe, "manifeste.mnf", manifesteFaux ? new string('A', 32) : Hash(fexml));
			s.Feuille = Zipper(fe, Path.Combine(d, "feuille.zip"));
			new CTraitements(Outils.App).CopieDataToBDD(Outils.App, "RepGENRSA", s.Genrsa);
			return s;
		}

		/// <summary>ligne de RSS (version 112, n° de RSS en 28-34)</summary>
		private static string Rss(string numRss)
		{
			// 9 FINESS characters, "112" and 15 spaces fill 27 characters, so the RSS number sits
			// at 28 to 34. The line is then padded with X to 120.
			return (Jeu.Finess + "112" + new string(' ', 15) + numRss).PadRight(120, 'X');
		}
	}
}
