/*
 * Maps a status code to a program name, a field and an executable: "1" gives GENRSA with
 * WGENRSA.exe, "2" gives AGRAF with AGRAF.exe, and the field is MCO either way.
 */
namespace LEDDA2
{
	public class OAppliGen
	{
		public OAppliGen()
		{
			
		}
		public OAppliGen(string sStatutDon)
		{
			sStatut=sStatutDon;
		}
		private string _Statut=string.Empty;
		public string sStatut
		{
			set
			{
				switch(value)
				{
					case "1":
						_Statut=value;
						_AppliANO="GENRSA";
						_Champ="MCO";
						_NomExe="WGENRSA";
						break;
					case "2":
						_Statut=value;
						_AppliANO="AGRAF";
						_Champ="MCO";
						_NomExe="AGRAF";
						break;
					// Any other value, null included, is stored as status "1".
					default:
						_Statut="1";
						_AppliANO="GENRSA";
						_Champ="MCO";
						_NomExe="WGENRSA";
						break;
				}
			}
			get
			{
				return _Statut;
			}
		}
		private string _AppliANO=string.Empty;
		public string sAppliANO
		{
			get
			{
				return _AppliANO;
			}
		}
		private string _Champ=string.Empty;
		public string sChamp
		{
			get
			{
				return _Champ;
			}
		}
		private string _NomExe=string.Empty;
		public string sNomExe
		{
			get
			{
				// With the parameterless constructor this returns ".exe" alone.
				return (_NomExe+".exe");
			}
		}
	}
}
