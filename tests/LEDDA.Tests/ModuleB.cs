/*
 * Tests module B on top of a module A export. Definitif runs ModuleA.Exporter, reads the
 * candidates back and writes a signed file of drawn RSS. Importer feeds that zip to the module B
 * search handler. Traiter also runs the processing click and returns the form still open, so the
 * caller must dispose it. The tests check the restored parameters, the T_DEF rows, the control
 * file rss_ctl.txt and the SecRssCtl.zip export.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using LEDDA2;
using LEDDA2.Metier;
using Xunit;

namespace LEDDA.Tests
{
	/// <summary>Module B de LEDDAForm sur l'export du module A : import des RSS définitifs, Traiter, Liste, Exporter</summary>
	public class ModuleB
	{
		/// <summary>Module A exporté, puis fichier des RSS tirés au sort (outil de contrôle) : RSS 0000300 (n° 1),
		/// RSS 0000200 (n° 2) et une ligne dont le n° de RSS n'est pas celui de sa ligne (seule, si demandé)</summary>
		private static string Definitif(string entete = null, bool seulementFaux = false)
		{
			Scenario s = ModuleA.Exporter();
			string lu = Path.Combine(Outils.Donnees, "cand");
			new CTraitements(Outils.App).VérifSignPd(Outils.App, Path.Combine(Outils.Donnees, "SecRssCand.zip"), lu);
			string[][] cand = File.ReadAllLines(Path.Combine(lu, "rss_cand.txt")).Skip(1).Select(l => l.Split('|')).ToArray();
			// ligne inserts a "1" after the first five candidate fields and appends the given RSS.
			// For candidate 99 with sequence 0000001 and RSS 0000300 it gives
			// "0000001|123456789|0000000004|99|Un RSA|1|1|01012024|31032024|0000300".
			Func<string, string, string[], string> ligne = (seq, rss, c) =>
				string.Join("|", new[] { seq, c[0], c[1], c[2], c[3], c[4], "1", c[5], c[6], rss });
			// This line claims RSS 0000999 for RSA 1, whose fic.tra.txt line gives 0000100.
			string faux = ligne("0000003", "0000999", cand.Single(c => c[1] == "0000000001"));
			// The lines are written in sequence order 2, 3, 1, so the tests can check that
			// processing orders them by NUMSEQECH.
			string[] lignes = seulementFaux ? new[] { faux } : new[] { ligne("0000002", "0000200", cand.Single(c => c[2] == "98")), faux,
				ligne("0000001", "0000300", cand.Single(c => c[2] == "99")) };
			// The header defaults to the one the module A export writes; a test passes its own
			// header to make the import fail.
			string def = Jeu.Ecrire(Path.Combine(Outils.Donnees, "def"), "rss_def.txt", new[] { entete ?? "120241" + "0" + s.SignData }.Concat(lignes).ToArray());
			string zip = Path.Combine(Outils.Donnees, "SecRssDef.zip");
			// Packs rss_def.txt into the signed exchange zip that the import expects.
			new LEDDA2.Signature.DllSecur().lance_dllCreer_ficsec("00000000-0000-0000-0000-000000000000", zip, def);
			return zip;
		}

		private static System.Collections.Generic.List<string> Importer(LEDDAForm f, string zip)
		{
			// Same approach as module A: the path is preset in the dialog, then the search handler
			// is invoked.
			Outils.Champ<OpenFileDialog>(f, "openFileDialog1").FileName = zip;
			return Outils.Dialogues(() => Outils.Cliquer(f, "btnRechModB_Click"));
		}

		private static LEDDAForm Traiter()
		{
			LEDDAForm f = new LEDDAForm();
			Importer(f, Definitif());
			Assert.Equal(new[] { "Traitement terminé" }, Outils.Dialogues(() => Outils.Cliquer(f, "btnTrtModB_Click")));
			return f;
		}

		[Fact]
		public void LImportRetrouveLaConfigurationEtLesArchives()
		{
			CTraitements oTrt = Outils.Reinit();
			string zip = Definitif();
			// chemintrt is cleared first, so its later value can only come from the import.
			oTrt.CopieDataToBDD(Outils.App, "chemintrt", "");
			using (LEDDAForm f = new LEDDAForm())
			{
				Assert.Equal(new[] { "Importation terminée" }, Importer(f, zip));
				Assert.StartsWith("1e trimestre 2024 FINESS 123456789 Signature de référence : ", Outils.Champ<Label>(f, "lblParam").Text);
			}
			Assert.EndsWith("123456789.2024.1.2.", oTrt.RechBDDParamByNom(Outils.App, "chemintrt"));
			// The four activities of the sheet are expected in FEUIL_EXTR.
			Assert.Equal(new[] { "4" }, Outils.Lignes("SELECT COUNT(*) FROM FEUIL_EXTR"));
		}

		[Theory]
		[InlineData("entete", "Ce fichier n'est pas un fichier de numéros RSS définitifs")]
		[InlineData("modifie", "Signature du fichier d'échange incorrecte")]
		[InlineData("signdata", "Aucun traitement ne correspond aux paramètres de la feuille d'extraction.")]
		public void LImportRefuseUnFichierInvalide(string cas, string message)
		{
			Outils.Reinit();
			// "entete" uses a header too short to be accepted. "signdata" keeps the header layout
			// but carries a signature that matches no processing run.
			string zip = Definitif(cas == "entete" ? "12024" : cas == "signdata" ? "120241" + "0" + new string('C', 32) : null);
			// Writing "2" over the start of the signed entry changes its content, so the signature
			// check must fail.
			if (cas == "modifie")
				using (ZipArchive z = ZipFile.Open(zip, ZipArchiveMode.Update))
				using (StreamWriter w = new StreamWriter(z.GetEntry("rss_def.txt").Open()))
					w.Write("2");
			using (LEDDAForm f = new LEDDAForm())
				Assert.Equal(new[] { message }, Importer(f, zip));
		}

		[Fact]
		public void TraiterEcritLesRssTiresAuSortDansLOrdreDuTirage()
		{
			CTraitements oTrt = Outils.Reinit();
			Traiter().Dispose();

			// The rows follow the sequence numbers, and the line whose RSS does not match is kept
			// with NUMRSS 0000999.
			Assert.Equal(new[] { "0000001|0000000004|0000300", "0000002|0000000002|0000200", "0000003|0000000001|0000999" },
				Outils.Lignes("SELECT NUMSEQECH, NUMLIGRSS, NUMRSS FROM T_DEF ORDER BY NUMSEQECH"));
			string[] ctl = File.ReadAllLines(Outils.App + "/sys/wks/rss_ctl.txt");
			string[] rss = File.ReadAllLines(Path.Combine(Outils.Donnees, "archive/2in/fic.rss.txt"));
			Assert.Equal(new[] { "120241" + "0" + oTrt.RechBDDParamByNom(Outils.App, "signdata"),
					"0000001|123456789|0000000004|99|Un RSA|1|1|01012024|31032024|" + rss[3],
					"0000002|123456789|0000000002|98|Un RSS|1|1|01012024|31032024|" + rss[1],
					"0000002|123456789|0000000003|98|Un RSS|1|1|01012024|31032024|" + rss[2] }, ctl);
		}

		/// <summary>Archive GENRSA disparue, aucun RSS tiré retrouvé : message, et pas de fichier de contrôle à exporter</summary>
		[Theory]
		[InlineData("archive", "Impossible de décompresser le fichier zip.")]
		[InlineData("introuvable", "Votre Fichier ")]
		public void TraiterSignaleLesErreursSansLaisserDeFichierDeControle(string cas, string message)
		{
			Outils.Reinit();
			using (LEDDAForm f = new LEDDAForm())
			{
				// "introuvable" imports only the mismatched line. "archive" deletes the second
				// input archive after the import, before processing.
				Importer(f, Definitif(seulementFaux: cas == "introuvable"));
				if (cas == "archive")
					File.Delete(Path.Combine(Outils.Donnees, "GENRSA/sauvegarde/123456789.2024.1.2.in.zip"));
				Assert.StartsWith(message, Outils.Dialogues(() => Outils.Cliquer(f, "btnTrtModB_Click")).Single());
			}
			// In both error cases no control file may remain to be exported.
			Assert.False(File.Exists(Outils.App + "/sys/wks/rss_ctl.txt"));
		}

		[Fact]
		public void LaListeDesRssAControlerEcritLeRapport()
		{
			Outils.Reinit();
			Environment.SetEnvironmentVariable("BROWSER", "true");
			using (LEDDAForm f = Traiter())
				Assert.Empty(Outils.Dialogues(() => Outils.Cliquer(f, "btnListNumRSS_Click")));
			string xml = File.ReadAllText(Outils.App + "/sys/fmt/Rapport_moduleB.xml", System.Text.Encoding.GetEncoding("ISO-8859-1"));
			Assert.Contains("Rapport_moduleB.xsl", xml);
			// The expected fragment is rebuilt with the platform's newline so it matches the
			// indented XML.
			Assert.Contains("<typactiv>4</typactiv>\r\n    <NACT>98</NACT>\r\n    <NUMRSS>0000200</NUMRSS>".Replace("\r\n", Environment.NewLine), xml);
		}

		[Fact]
		public void ExporterProduitLeFichierDeControle()
		{
			CTraitements oTrt = Outils.Reinit();
			using (LEDDAForm f = Traiter())
			{
				Directory.SetCurrentDirectory(Outils.Donnees);
				Assert.Equal(new[] { "Exportation du fichier à contrôler terminée" }, Outils.Dialogues(() => Outils.Cliquer(f, "btnExportModB_Click")));
			}
			string dest = Path.Combine(Outils.Donnees, "ctl");
			oTrt.VérifSignPd(Outils.App, Path.Combine(Outils.Donnees, "SecRssCtl.zip"), dest);
			// The exported rss_ctl.txt must equal the working copy. ium.txt holds "UM2", the unit
			// file of the second archive.
			Assert.Equal(File.ReadAllLines(Outils.App + "/sys/wks/rss_ctl.txt"), File.ReadAllLines(Path.Combine(dest, "rss_ctl.txt")));
			Assert.Equal(new[] { "UM2" }, File.ReadAllLines(Path.Combine(dest, "ium.txt")));
			// The export leaves no wks/in working folder behind.
			Assert.False(Directory.Exists(Outils.App + "/wks/in"));
		}

		[Fact]
		public void ExporterSousUnAutreNomEnregistreSecRssCtlDansLeDossierChoisi()
		{
			Outils.Reinit();
			string autre = Directory.CreateDirectory(Path.Combine(Outils.Donnees, "autre")).FullName;
			using (LEDDAForm f = Traiter())
			{
				Directory.SetCurrentDirectory(Outils.Donnees);
				// As in module A, the typed name is replaced by SecRssCtl.zip in the chosen
				// folder.
				Assert.Equal(new[] { "Ce nom de fichier n'est pas valide. Le fichier sera enregistré dans " + autre + "\\SecRssCtl.zip", "Exportation du fichier à contrôler terminée" },
					Outils.Dialogues(() => Outils.Cliquer(f, "btnExportModB_Click"), Path.Combine(autre, "Controle.zip")));
			}
			Assert.True(File.Exists(Path.Combine(autre, "SecRssCtl.zip")));
		}
	}
}
