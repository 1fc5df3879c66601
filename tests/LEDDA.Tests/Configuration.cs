/*
 * Drives the ChSauv dialog through reflection. Choisir stores a statut, points the folder browser
 * at a directory and clicks the search handler. The tests then read the saved parameter back:
 * statut 1 stores RepGENRSA and statut 2 stores RepAGRAF. A folder without the executable is
 * rejected with a message and leaves RepGENRSA empty.
 */
using System.IO;
using System.Windows.Forms;
using LEDDA2;
using LEDDA2.Metier;
using Xunit;

namespace LEDDA.Tests
{
	/// <summary>Outils > Chemin de l'application d'anonymisation (ChSauv)</summary>
	public class Configuration
	{
		/// <summary>
		/// Returns the message of the exception thrown by btnRech_Click, or null when the handler
		/// ends normally; Dialogues validates any box the handler opens.
		/// </summary>
		private static string Choisir(string statut, string dossier)
		{
			CTraitements oTrt = new CTraitements(Outils.App);
			oTrt.CopieDataToBDD(Outils.App, "statut", statut);
			using (ChSauv f = new ChSauv())
			{
				Outils.Champ<FolderBrowserDialog>(f, "fbdRepAppliANO").SelectedPath = dossier;
				string message = null;
				Outils.Dialogues(() => message = Outils.Cliquer(f, "btnRech_Click"));
				return message;
			}
		}

		[Fact]
		public void LeDossierDuLogicielDAnonymisationEstEnregistreSelonLeStatut()
		{
			CTraitements oTrt = Outils.Reinit();
			string genrsa = Path.Combine(Outils.Donnees, "GENRSA"), agraf = Path.Combine(Outils.Donnees, "AGRAF");
			Directory.CreateDirectory(genrsa);
			Directory.CreateDirectory(agraf);
			// Empty files are written: only the executable's name has to be present in each
			// folder.
			File.WriteAllText(Path.Combine(genrsa, "WGENRSA.exe"), "");
			File.WriteAllText(Path.Combine(agraf, "AGRAF.exe"), "");

			Assert.Null(Choisir("1", genrsa));
			Assert.Equal(genrsa, oTrt.RechBDDParamByNom(Outils.App, "RepGENRSA"));
			Assert.Null(Choisir("2", agraf));
			Assert.Equal(agraf, oTrt.RechBDDParamByNom(Outils.App, "RepAGRAF"));
		}

		[Fact]
		public void UnDossierSansLExecutableEstRefuseEtRienNEstEnregistre()
		{
			CTraitements oTrt = Outils.Reinit();
			// Reinit has just deleted and recreated Outils.Donnees, so that folder holds no
			// WGENRSA.exe.
			string message = Choisir("1", Outils.Donnees);
			Assert.Contains("Le logiciel GENRSA ne se trouve pas dans le dossier indiqué", message);
			Assert.Equal("", oTrt.RechBDDParamByNom(Outils.App, "RepGENRSA"));
		}
	}
}
