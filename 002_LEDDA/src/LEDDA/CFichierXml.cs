namespace LEDDA2.Fichiers
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Data;

	/// <summary>
	/// Reads an XML file into a DataSet through an XmlTextReader.
	/// </summary>
	public class CFichierXml : CFichier
	{
		#region Variables Privées
		private XmlTextReader xtr;//Textreader de Xml
		#endregion

		#region Propriétés
		public XmlTextReader XTR
		{
			get{return xtr;}
		}
		#endregion

		#region Constructeur
		/// <summary>
		/// Constructeur
		/// </summary>
		public CFichierXml() 
		{
			xtr = null;
		}

		/// <summary>
		/// Constructeur
		/// </summary>
		/// <param name="sNom">Nom du fichier</param>
		/// <param name="sChemin">Chemin du fichier</param>
		public CFichierXml(string sNom,string sChemin):base(sNom,sChemin)
		{
			// Only this constructor sets the Xml type and opens xtr. The default one leaves Indef
			// and a null reader.
			this.typfic = CFichier.LstType.Xml; 
			if(Exist(this.RepNom))
			{ 
				xtr = new XmlTextReader(this.RepNom);
				// With a null resolver, external DTDs and entities are not fetched while reading.
				xtr.XmlResolver = null;
			}
		}
		#endregion

		#region Méthodes
		/// <summary>
		/// Ouvre un fichier Xml
		/// </summary>
		public override void Ouvrir ()
		{
			if(Exist(this.RepNom))
			{ 
				// A separate reader is used only for the check, and FicIsXml closes it. Ouvrir
				// never sets xtr, and does nothing when the file is missing.
				XmlTextReader xtrx = new XmlTextReader(this.RepNom);
				xtrx.XmlResolver = null;
                if (FicIsXml(xtrx) == false)
                {
                    throw new NullReferenceException("Aucune donnée n'a pu être récupérée du fichier Xml");
                }
			}
		}
		
		/// <summary>
		/// Ferme un XmlTextReader
		/// </summary>
		public override void Fermer()
		{
            if (this.xtr != null)
            {
                xtr.Close();
            }
		}

		/// <summary>
		/// Donne le contenu présent dans un fichier Xml
		/// </summary>
		/// <returns>DataSet</returns>
		public override object Lire()
		{
			DataSet dtset = new DataSet();
			try
			{
                dtset.ReadXml(xtr);
                if (dtset == null)
                {
                    throw new NullReferenceException("Aucune donnée n'a pu être récupérée du fichier Xml");
                }
				return dtset;
			}

			catch(XmlException )
			{
				// The original XmlException is replaced by a fixed message without its details.
				throw new XmlException ("Ce fichier n'est pas au format xml attendu");
			}
			finally
			{
				// The finally block closes xtr on every path, so a second Lire on the same object
				// reads a closed reader.
				this.Fermer();
			}
		}

		/// <summary>
		/// Vérifie si un objet est bien de type Xml
		/// </summary>
		/// <param name="sFic">Objet possédant une valeur Xml</param>
		/// <returns>true or false</returns>
		public bool FicIsXml(object sFic)
		{
			XmlTextReader xtrx = null;
			try
			{
				if(sFic is XmlTextReader)
				{
					xtrx = (XmlTextReader) sFic;
                    // Read returns false when the file holds no node at all, for example when it
                    // is empty.
                    if (xtrx.Read() == false)
                    {
                        return (false);
                    }
                    return true;
				}
				else
				{
					return false;
				}
			}
            catch (XmlException )
			{
				throw new XmlException ("Ce fichier n'est pas au format xml attendu");
			}
			catch (Exception ex)
			{
				// Non-XML failures are wrapped with the original kept as inner exception.
				throw new Exception("Le fichier n\'est pas au format Xml attendu.",ex);
			}
			finally
			{
				// The passed reader is closed even on success, so it cannot be reused after this
				// check.
				if(xtrx != null)
				{
					xtrx.Close();
				}
			}
		}
		#endregion
	}
}
