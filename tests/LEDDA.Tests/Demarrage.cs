/*
 * Builds LEDDAForm on a freshly reset database and checks its icon, group boxes, menu, button
 * image and Load behaviour. The assembly attribute turns off parallel runs, because every test
 * shares the program folder, datim.mdb and the process's current directory.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LEDDA.Tests
{
	public class Demarrage
	{
		[Fact]
		public void LaFenetreSeCreeAvecSesRessourcesEtSesControles()
		{
			Outils.Reinit();
			using (LEDDA2.LEDDAForm f = new LEDDA2.LEDDAForm())
			{
				Assert.NotNull(f.Icon);
				Control[] boites = f.Controls.OfType<GroupBox>().ToArray();
				Assert.Contains(boites, b => b.Text == "Avant tirage au sort (Module A)");
				Assert.Contains(boites, b => b.Text == "Après tirage au sort (Module B)");
				Assert.Equal("Outils", f.Menu.MenuItems[0].Text);
				Assert.NotNull(((Button)f.Controls.Find("btnRechModA", true)[0]).Image);
				// On a reset database, Load is expected to raise no message box and to leave
				// lblParam empty.
				Assert.Empty(Outils.Dialogues(() => Outils.Cliquer(f, "LEDDAForm_Load")));
				Assert.Equal("", f.Controls.Find("lblParam", true)[0].Text);
				Assert.StartsWith("LEDDA ", f.Text);
			}
		}
	}
}
