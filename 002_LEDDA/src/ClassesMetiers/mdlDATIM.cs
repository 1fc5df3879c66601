/********************************************/
/*  Gestion des accès à la base de données  */
/********************************************/
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace QUATEVIA.API.PP.UTILS.BD
{
    /// <summary>
    /// Holds only a connection string and opens a new OLE DB connection for each call, so no
    /// connection stays open between calls.
    /// </summary>
    public class AccesBD
    {
        #region "Constructeurs" 
        public AccesBD(string sCnxString)
        {
            sConnectionBase = sCnxString;
        }
        #endregion

        #region "Opération sur la table " 
        ///***********************************************************///
        /// Fonction d'exécution d'une requete Select (But d'un resultat sous forme de dataset)
        ///***********************************************************///
        public DataSet doREQ_SEL_DS(string sRequete, string sNomTable)
        {
            // The adapter opens and closes the connection by itself during Fill, so no explicit
            // connection object is needed here.
            OleDbDataAdapter oOleDbDataAdapter = new OleDbDataAdapter(sRequete, sConnectionBase);
            try
            {
                // Remplissage de l'objet DataSet  
                DataSet oDataset = new DataSet();
                oOleDbDataAdapter.Fill(oDataset, sNomTable);
                return oDataset;
            }
            finally
            {
                //Libération des objets
                oOleDbDataAdapter.Dispose();
            }
        }

        public DataTable doREQ_SEL_DT(string sRequete, string sNomTable)
        {
            OleDbDataAdapter oOleDbDataAdapter = new OleDbDataAdapter(sRequete, sConnectionBase);
            try
            {
                // Remplissage de l'objet DataSet  
                DataSet oDataset = new DataSet();
                oOleDbDataAdapter.Fill(oDataset, sNomTable);
                // Only the table filled under sNomTable is returned, and it still belongs to its
                // DataSet. If the query fails, the exception propagates after the adapter is
                // disposed.
                DataTable oDataTable = oDataset.Tables[sNomTable];
                return oDataTable;
            }
            finally
            {
                //Libération des objets
                oOleDbDataAdapter.Dispose();
            }
        }

        /// <summary>
        /// Runs a statement that returns no rows. Any exception is written to the console and
        /// turned into false, so a caller that ignores the result never sees the failure.
        /// </summary>
        public bool doREQ_ACT(string sRequete)
        {
            // Instanciation à partir de la chaîne de connexion
            OleDbConnection oOleDbConnection = new OleDbConnection(sConnectionBase);
            OleDbCommand oOleDbCommand = new OleDbCommand(sRequete, oOleDbConnection);
            // A CommandTimeout of zero lets long statements run without a time limit.
            try
            {
                // Ouverture de la connexion
                oOleDbCommand.CommandTimeout = 0;
                oOleDbConnection.Open();
                oOleDbCommand.ExecuteNonQuery();
                return true;
            }
            catch (System.Exception exp)
            {
                Console.WriteLine(exp);
                return false;
            }
            finally
            {
                oOleDbCommand.Dispose();
                oOleDbConnection.Close();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, which is null when there are no rows. Unlike
        /// doREQ_ACT, exceptions propagate to the caller after cleanup.
        /// </summary>
        public virtual object doREQ_SEL(string sRequete)
        {
            OleDbConnection oOleDbConnection = new OleDbConnection(sConnectionBase);
            OleDbCommand oOleDbCommand = new OleDbCommand(sRequete, oOleDbConnection);
            try
            {
                // Ouverture de la connexion
                oOleDbCommand.CommandTimeout = 0;
                oOleDbConnection.Open();
                return oOleDbCommand.ExecuteScalar();
            }
            finally
            {
                oOleDbCommand.Dispose();
                oOleDbConnection.Close();
            }
        }

        /// <summary>
        /// Loads a delimited text file into a new table named sNomTable with SELECT INTO. For
        /// iTypBD 1 it reads the folder as a text database with HDR=no, so the first line is
        /// treated as data. For 2 it goes through OPENROWSET with the Jet provider. Any other value
        /// returns false before the database is touched.
        /// </summary>
        public bool ImporterFichier(string sNomFichier, string sNomTable, int iTypBD)
        {
            string sSelect = "";
            FileInfo oF = new FileInfo(sNomFichier);
            switch (iTypBD)
            {
                case 1:
                    {
                        sSelect = "SELECT * INTO " + sNomTable + " FROM [Text;Database=" + oF.DirectoryName + ";HDR=no;FMT=Delimited]." + "[" + oF.Name + "]";
                        break;
                    }
                case 2:
                    {
                        sSelect = "SELECT * INTO " + sNomTable + " FROM OPENROWSET('Microsoft.Jet.OLEDB.4.0','Text;Database=" + oF.DirectoryName + ";','SELECT * FROM " + oF.Name + "')";
                        break;
                    }
                default:
                    return false;
            }
            // The target table is dropped first. If it does not exist, the failure is only logged
            // and its result ignored, so a first import still goes on to the SELECT INTO.
            this.doREQ_ACT("DROP TABLE " + sNomTable);
            return this.doREQ_ACT(sSelect);
        }
        #endregion
        #region "Attribut"
        private string sConnectionBase;
        #endregion
    }
}
