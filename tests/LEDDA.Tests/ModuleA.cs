/*
 * Runs module A of LEDDAForm through its private handlers. Charger feeds the extraction sheet to
 * the open dialog, and Traiter adds the processing click. Exporter chains both with the export
 * into Outils.Donnees, and ModuleB starts from the zip it leaves there. Each test first calls
 * Outils.Reinit, builds a Scenario, then checks the messages gathered by Outils.Dialogues, the
 * database tables or the files written. Two tests call the signature calculator and CFichierText
 * directly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using LEDDA2;
using LEDDA2.Fichiers;
using LEDDA2.Metier;
using Xunit;

namespace LEDDA.Tests
{
	/// <summary>Module A de LEDDAForm : chargement de la feuille, Traiter, Liste des effectifs, Exporter</summary>
	public class ModuleA
	{
		internal static System.Collections.Generic.List<string> Charger(LEDDAForm f, string feuille)
		{
			// The dialog's FileName is set before the click, so the handler gets this path once
			// Dialogues presses Open.
			Outils.Champ<OpenFileDialog>(f, "openFileDialog1").FileName = feuille;
			return Outils.Dialogues(() => Outils.Cliquer(f, "btnRechModA_Click"));
		}

		internal static System.Collections.Generic.List<string> Traiter(LEDDAForm f, Scenario s, string bouton = null)
		{
			Charger(f, s.Feuille);
			// bouton lets a caller answer with another button than OK, Open or Save, such as
			// Cancel when the GENRSA folder is asked for.
			return Outils.Dialogues(() => Outils.Cliquer(f, "btnTrtModA_Click"), bouton: bouton);
		}

		/// <summary>Module A complet, exporté dans le dossier de données des tests</summary>
		internal static Scenario Exporter()
		{
			Scenario s = Scenario.Creer();
			using (LEDDAForm f = new LEDDAForm())
			{
				Traiter(f, s);
				// Reinit leaves the current directory in the program folder, where exporting is
				// refused (see ExporterRefuseLeDossierDuProgramme). Moving to Outils.Donnees lets
				// the export succeed there.
				Directory.SetCurrentDirectory(Outils.Donnees);
				Assert.Equal(new[] { "Exportation terminée" }, Outils.Dialogues(() => Outils.Cliquer(f, "btnExportModA_Click")));
			}
			return s;
		}

		[Fact]
		public void LaFeuilleChargeeEstAfficheeEtRestaureeAuDemarrage()
		{
			CTraitements oTrt = Outils.Reinit();
			Scenario s = Scenario.Creer();
			using (LEDDAForm f = new LEDDAForm())
			{
				Assert.Equal(new[] { "Chargement de la feuille d'extraction terminée" }, Charger(f, s.Feuille));
				// The label is expected to start with the period, the FINESS and the kit signature
				// computed by Scenario.
				Assert.StartsWith("1e trimestre 2024 FINESS 123456789 Signature de référence : " + s.SignRef, Outils.Champ<Label>(f, "lblParam").Text);
			}
			// The sheet path and its data signature are saved as parameters, and a second form
			// restores them on Load.
			Assert.Equal(s.Feuille, oTrt.RechBDDParamByNom(Outils.App, "cheminfe"));
			Assert.Equal(s.SignData, oTrt.RechBDDParamByNom(Outils.App, "signdata"));
			using (LEDDAForm f = new LEDDAForm())
			{
				Outils.Dialogues(() => Outils.Cliquer(f, "LEDDAForm_Load"));
				Assert.Equal(s.Feuille, Outils.Champ<TextBox>(f, "lblFicDatim").Text);
				Assert.Contains("Finess de l'établissement : 123456789", Outils.Champ<Label>(f, "lblParam").Text);
			}
		}

		[Fact]
		public void UneFeuilleQuiNeCorrespondPasASonManifesteNEstPasChargee()
		{
			CTraitements oTrt = Outils.Reinit();
			// The manifest then holds 32 'A' characters instead of the hash of fe.xml.
			Scenario s = Scenario.Creer(manifesteFaux: true);
			using (LEDDAForm f = new LEDDAForm())
				Assert.Contains("le fichier d'extraction est invalide", Charger(f, s.Feuille).Single());
			// A rejected sheet leaves the cheminfe parameter unset.
			Assert.Equal("", oTrt.RechBDDParamByNom(Outils.App, "cheminfe"));
		}

		[Fact]
		public void TraiterExtraitLesSejoursDeChaqueActiviteSansDoublons()
		{
			Outils.Reinit();
			Scenario s = Scenario.Creer();
			using (LEDDAForm f = new LEDDAForm())
				Assert.Equal(new[] { "Récupération de l'archive et traitement DATIM terminés" }, Traiter(f, s));

			// Expected rows: CPT 1 (NOBS=3) keeps RSA 3; CPT 3 (DP K358 or I10) keeps RSA 1 and 2;
			// CPT 4 (RSS 0000200, which fic.tra.txt maps to key 2) keeps RSA 2. CPT 2 keeps no
			// row.
			Assert.Equal(new[] { "1|3", "3|1", "3|2", "4|2" }, Outils.Lignes("SELECT CPT, NOBS FROM RES_EXTRACT ORDER BY CPT, NOBS"));
			// Per activity: EFF_EPMSI_NODOUB repeats effactiv. For CPT 2, test 101 elects one RSA
			// (EFF_LEDDA_INIT 1), yet none is left after duplicates are removed (EFF_LEDDA_NODOUB
			// 0).
			Assert.Equal(new[] { "1|1|1|1|1", "2|2|50|1|0", "3|3|150|2|2", "4|4|1|1|1" },
				Outils.Lignes("SELECT CPT, TYPACTIV, EFF_EPMSI_NODOUB, EFF_LEDDA_INIT, EFF_LEDDA_NODOUB FROM ACTIV_INFOS ORDER BY CPT"));
			// The kit gives MOY 0.1 and STD 0.1 for test 101. One RSA in three lies in CMD 05, so
			// the ratio 1/3 is above the script's 0.1 threshold. The row is expected with ALERTE 1
			// and SCORE 2.
			Assert.Equal(new[] { "101|0.1|0.1|1|2" }, Outils.Lignes("SELECT TEST, MOY, STD, ALERTE, SCORE FROM T_RESULDATIM"));
		}

		[Theory]
		[InlineData("signdata", "Aucun archive ne correspond à la feuille d'extraction fournie")]
		[InlineData("kit", "Problème de chargement du fichier de références")]
		[InlineData("hors", "Problème de chargement du fichier de références")]
		[InlineData("signref", "Version des références de LEDDA différente de celle utilisée par e-PMSI")]
		[InlineData("type", "Type d'activité inconnu")]
		[InlineData("script", "Problème d'exécution de l'activité de type 2")]
		[InlineData("requete", "SQLite error")]
		public void TraiterSignaleLesErreurs(string cas, string message)
		{
			Outils.Reinit();
			// Each case alters one input. "type" uses an unknown type 7. "script" uses a type 2
			// activity with a malformed script. "requete" queries a missing table. "signref" and
			// "signdata" replace the sheet's signatures with 32 'B' or 'C' characters.
			Scenario s = Scenario.Creer(
				cas == "type" ? new[] { new[] { "5", "7", "1", "Inconnu", "" } } : cas == "script" ? new[] { new[] { "1", "2", "1", "Faux", "oDE.Inconnu(;" } }
				: cas == "requete" ? new[] { new[] { "1", "2", "1", "Table absente", "oACBD.doREQ_SEL(\"SELECT NOBS FROM T_ABSENTE\");" } } : null,
				cas == "signref" ? new string('B', 32) : null, cas == "signdata" ? new string('C', 32) : null);
			// Removing the kit zip makes the reference load fail.
			if (cas == "kit")
				File.Delete(Outils.App + "/ref/refctlpub2024T1.zip");
			// An entry "../hors.txt" points above the folder the kit is unpacked into.
			// Unzip2Folder's destination check throws for it, and the load then fails.
			if (cas == "hors")
				using (ZipArchive z = ZipFile.Open(Outils.App + "/ref/refctlpub2024T1.zip", ZipArchiveMode.Update))
					z.CreateEntry("../hors.txt");
			using (LEDDAForm f = new LEDDAForm())
				Assert.StartsWith(message, Traiter(f, s)[0]);
			// Checked for every case: nothing was extracted beside the kit in the ref folder.
			Assert.False(File.Exists(Outils.App + "/ref/hors.txt"));
		}

		[Fact]
		public void TraiterSArreteSiLeDossierGENRSANEstPasIndique()
		{
			Outils.Reinit();
			Scenario s = Scenario.Creer();
			// The stored RepGENRSA folder loses its executable, so the form asks for the location.
			// Cancel is pressed, and three messages follow in that order.
			File.Delete(Path.Combine(s.Genrsa, "WGENRSA.exe"));
			using (LEDDAForm f = new LEDDAForm())
				Assert.Equal(new[] { "L'application GENRSA ne se trouve pas dans le répertoire par défaut. Veuillez indiquer son emplacement.",
						"L'emplacement de l'application GENRSA n'a pas été indiqué. Importation annulée.", "Traitement erroné" },
					Traiter(f, s, "Cancel"));
		}

		/// <summary>CsignatureCalculee, qui signe les archives et le kit : un fichier illisible ne laisse pas son fichier temporaire</summary>
		[Fact]
		public void UneSignatureEnEchecSupprimeSonFichierTemporaire()
		{
			// Compares the count of temporary files matching the pattern before and after a
			// signature computed on a file that does not exist.
			int avant = Directory.GetFiles(Path.GetTempPath(), "*~signver.tmp").Length;
			Assert.ThrowsAny<Exception>(() => new LEDDA2.Signature.CsignatureCalculee().CalculVersion(new[] { Path.Combine(Outils.Donnees, "absent") }));
			Assert.Equal(avant, Directory.GetFiles(Path.GetTempPath(), "*~signver.tmp").Length);
		}

		[Fact]
		public void LaListeDesEffectifsEcritLeRapport()
		{
			Outils.Reinit();
			Environment.SetEnvironmentVariable("BROWSER", "true");
			using (LEDDAForm f = new LEDDAForm())
			{
				Traiter(f, Scenario.Creer());
				string message = string.Join("\n", Outils.Dialogues(() => Outils.Cliquer(f, "btnAfficherEffectif_Click")));
				// The joined messages are passed as the failure text, so any box that appears
				// shows in the test output.
				Assert.True(message == "", message);
			}
			// The report is read as ISO-8859-1, so the accented activity label compares correctly.
			string xml = File.ReadAllText(Outils.App + "/sys/fmt/Rapport_moduleA.xml", System.Text.Encoding.GetEncoding("ISO-8859-1"));
			Assert.Contains("Rapport_moduleA.xsl", xml);
			Assert.Contains("<libactiv>Requête</libactiv>", xml);
			Assert.Contains("<Valeur>1e trimestre 2024</Valeur>", xml);
		}

		[Fact]
		public void ExporterRefuseLeDossierDuProgramme()
		{
			Outils.Reinit();
			using (LEDDAForm f = new LEDDAForm())
			{
				Traiter(f, Scenario.Creer());
				// The current directory is still the program folder set by Reinit, so the export
				// is refused and no SecRssCand.zip appears there.
				Assert.Equal(new[] { "Vous ne pouvez pas enregistrer le fichier dans ce répertoire ou ses sous-répertoires" },
					Outils.Dialogues(() => Outils.Cliquer(f, "btnExportModA_Click")));
			}
			Assert.False(File.Exists(Outils.App + "/SecRssCand.zip"));
		}

		[Fact]
		public void ExporterSousUnAutreNomEnregistreSecRssCandDansLeDossierChoisi()
		{
			Outils.Reinit();
			string autre = Directory.CreateDirectory(Path.Combine(Outils.Donnees, "autre")).FullName;
			using (LEDDAForm f = new LEDDAForm())
			{
				Traiter(f, Scenario.Creer());
				Directory.SetCurrentDirectory(Outils.Donnees);
				// The typed name Autre.zip is refused and replaced by SecRssCand.zip in the same
				// folder; the message joins folder and name with a backslash.
				Assert.Equal(new[] { "Ce nom de fichier n'est pas valide. Le fichier sera enregistré dans " + autre + "\\SecRssCand.zip", "Exportation terminée" },
					Outils.Dialogues(() => Outils.Cliquer(f, "btnExportModA_Click"), Path.Combine(autre, "Autre.zip")));
			}
			Assert.True(File.Exists(Path.Combine(autre, "SecRssCand.zip")));
		}

		/// <summary>CFichierText, qui écrit les fichiers de l'export : enregistrement dont la première colonne est exclue</summary>
		[Fact]
		public void UnEnregistrementSansSaPremiereColonneNeCommencePasParUnSeparateur()
		{
			System.Data.DataTable t = new System.Data.DataTable();
			t.Columns.Add("A");
			t.Columns.Add("B");
			t.Columns.Add("C");
			// Column index 0 is excluded, so the record "a|b|c" becomes "b|c" with no leading
			// separator.
			Assert.Equal("b|c", new CFichierText().CreationEnrSep(t.Rows.Add("a", "b", "c"), new[] { 0 }, "|"));
		}

		[Fact]
		public void ExporterProduitLesRssCandidatsEtLaConfiguration()
		{
			CTraitements oTrt = Outils.Reinit();
			Scenario s = Exporter();

			string dest = Path.Combine(Outils.Donnees, "lu");
			// VérifSignPd checks the signed export and unpacks its files into dest.
			oTrt.VérifSignPd(Outils.App, Path.Combine(Outils.Donnees, "SecRssCand.zip"), dest);
			string[] cand = File.ReadAllLines(Path.Combine(dest, "rss_cand.txt"));
			Assert.Equal("120241" + "0" + s.SignData, cand[0]);
			// Sorted ordinally because the export order is not asserted. Activity 2 gives RSA 1
			// and 2, activity 98 gives RSA 2, and activity 99 gives RSA 3. Each line carries the
			// RSS number of its fic.tra.txt line, for example key 4 with 0000300.
			Assert.Equal(new[] { "123456789|0000000001|2|Requête|2|01012024|31032024|0000100",
					"123456789|0000000002|2|Requête|2|01012024|31032024|0000200",
					"123456789|0000000002|98|Un RSS|1|01012024|31032024|0000200",
					"123456789|0000000004|99|Un RSA|1|01012024|31032024|0000300" },
				cand.Skip(1).OrderBy(l => l, StringComparer.Ordinal));
			oTrt.VérifSignPd(Outils.App, Outils.App + "/sauvegarde/123456789.2024.1.zip", dest);
			// The first line of ledda.cfg ends with the prefix of the second GENRSA archive
			// (".2."). The separators are normalised so the comparison holds whatever the
			// platform.
			Assert.Equal("123456789|1|2024|1|2|1|0|0|" + s.SignData + "|" + s.SignRef + "|" + s.Genrsa + "/sauvegarde/123456789.2024.1.2.",
				File.ReadAllLines(Path.Combine(dest, "ledda.cfg"))[0].Replace('\\', '/').Replace("//", "/"));
			Assert.Contains("<noactiv>98</noactiv>", File.ReadAllText(Path.Combine(dest, "fe.xml")));
			// The export leaves no wks/out working folder behind.
			Assert.False(Directory.Exists(Outils.App + "/wks/out"));
		}
	}
}
