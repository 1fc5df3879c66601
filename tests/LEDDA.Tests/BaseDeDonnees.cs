/*
 * Checks that two AccesBD objects reach different databases. An UPDATE made through a copy of
 * datim.mdb must leave the FINESS of the database named by Outils.Cnx empty, as Outils.Reinit
 * restores it.
 */
using System;
using System.IO;
using QUATEVIA.API.PP.UTILS.BD;
using Xunit;

namespace LEDDA.Tests
{
	/// <summary>AccesBD, par lequel passent toutes les requêtes de LEDDA</summary>
	public class BaseDeDonnees
	{
		[Fact]
		public void ChaqueAccesBDInterrogeSaPropreBase()
		{
			Outils.Reinit();
			string copie = Path.Combine(Outils.Donnees, "copie.mdb");
			File.Copy(Outils.App + "/sys/bd/datim.mdb", copie);
			AccesBD oBase = new AccesBD(Outils.Cnx);
			Assert.True(new AccesBD("provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + copie).doREQ_ACT("UPDATE Config SET FINESS='999999999'"));
			Assert.Equal("", oBase.doREQ_SEL("SELECT FINESS FROM Config"));
		}
	}
}
