namespace LEDDA2.Metier
{
    using System;

    /// <summary>
    /// Permet de définir les paramètres correspondant à la ligne de commande du programme
    /// </summary>
	public class LEDDAParams
	{
		//Variables public
		public string Periode; //N° trimestre
		public string Finess; //Numéro Finess de l'établissement
		public string Service;//N° de l'établissement
		public string SignRef;//Certificat ex: CP200202
		public string Annee;//Année en cours
		public string Trimestre;//Trimestre en cours
		public string Statut;//si trimestriel ou annuel
		public string TypEtab;//Type de la bdd par défaut MCO, SSR ou Psy
        public string SSR;//Est ce un SSR
        public string Psy;//est ce un Psy
        public string LongSej;	//période limitée ou non

		/// <summary>
		/// Constructeur
		/// </summary>
		public LEDDAParams ()
		{
			// Every field starts as an empty string, never null, so unset parameters can be
			// compared with "".
			Periode = "";
			Finess = "";
			Service = "";
			SignRef = "";
			Annee = "";
			Trimestre="";
			Statut = "";
			TypEtab = "";
            SSR = "";
            Psy = "";
            LongSej = "";
		}
	}
}
