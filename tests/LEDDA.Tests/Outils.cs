using System.IO;
using System.Windows.Forms;

namespace LEDDA.Tests
{
	/// <summary>Dossier de LEDDA (celui du programme lancé) et remise à neuf de sa base</summary>
	internal static class Outils
	{
		internal static string App
		{
			get { return new FileInfo(Application.ExecutablePath).DirectoryName; }
		}

		internal static string Cnx
		{
			get { return "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + App + "/sys/bd/datim.mdb"; }
		}

		internal static void Reinit()
		{
			string bd = App + "/sys/bd/datim.mdb";
			if (!File.Exists(bd + ".orig"))
				File.Copy(bd, bd + ".orig");
			File.Delete(bd + "-wal");
			File.Delete(bd + "-shm");
			File.Copy(bd + ".orig", bd, true);
			foreach (string d in new[] { "/sys/wks", "/wks", "/sauvegarde", "/ref", "/data" })
				if (Directory.Exists(App + d))
					Directory.Delete(App + d, true);
		}
	}
}
