/************************************************************/
/* Fonctions d'import de fichiers RSA                       */
/************************************************************/
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using QUATEVIA.API.PP.UTILS.BD;
namespace QUATEVIA.API.PP.MCO.DATIM
{
    ///<summary>
    /// Fonctions d'import DATIM
    /// (RSA)
    ///</summary>
    public class DataLoader
    {
        #region Imports
        /// <summary>
        /// Native converter. After it runs, the four files rsa_fix, rsa_dia, rsa_act and rsa_var
        /// are read from the output folder, using the four format files passed in. The caller
        /// treats a return of 0 as success.
        /// </summary>
        [DllImport("rsa2csv.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int rsa2csv(string sNomFicEnt, string sNomRepOut,string sFmt_RSA_Fix,string sFmt_RSA_Dia,string sFmt_RSA_Act,string sFmt_RSA_Var);
        #endregion

        #region Constructeurs
        /// <summary>
        /// sRepTrav is a root folder: temporary files go under its wks subfolder and format files
        /// are read from sys\fmt.
        /// </summary>
        public DataLoader(string sConnexion, string sRepTrav)
        {
            sConxString = sConnexion;
            sWksDir = sRepTrav;
        }
        #endregion



        ///<summary>
        ///Importer un ficher extractio
        ///<param name="sNomFic">Nom du fichier en entrée</param>
        ///<param name="sFmt">Format du fichier en entrée</param>
        ///</summary>
        public bool ImporterFicExt(string sNomFic, string sFmt, int iTypBD)
        {
            // The working file names are fixed, so each import overwrites the files from the
            // previous run in the same folder.
            string sNomFicWorkFix = sWksDir + @"\wks" + @"\rsa_fix.txt"; // Fichier temporaire contenant le RSA
            string sNomFicWorkDia = sWksDir + @"\wks" + @"\rsa_dia.txt"; // Fichier temporaire contenant les DP, DR,DAS 
            string sNomFicWorkAct = sWksDir + @"\wks" + @"\rsa_act.txt"; // Fichier temporaire contenant les actes 
            string sNomFicWorkVar = sWksDir + @"\wks" + @"\rsa_var.txt"; // Fichier temporaire contenant les USIs

            string sFicFmtFix = "";
            string sFicFmtDia = "";
            string sFicFmtAct = "";
            string sFicFmtVar = "";
            
            // rsa2csv reads the original file only for formats 209 and 210. Every other format
            // first goes through RSA2DATIM, and rsa2csv then reads its output rsa_rtt.txt.
            string sTmpNomFicInVar = sNomFic;
            int iRet = -1;
             // Created on every call, although only the branches for 211 and later use it.
             QUATEVIA.API.PP.DATIM.RSA.RSA2DATIM ofAPI = new QUATEVIA.API.PP.DATIM.RSA.RSA2DATIM();

            // Example: " 211 " is trimmed to "211" and selects rsa_fix_211.fmt and its three
            // siblings. Any unknown value, including an empty one, falls to the default, which is
            // handled exactly like 213.
            switch (sFmt.Trim())
            {
                case "209":
                    sFicFmtFix = sWksDir + @"\sys\fmt" + @"\rsa_fix_209.fmt";
                    sFicFmtDia = sWksDir + @"\sys\fmt" + @"\rsa_dia_209.fmt";
                    sFicFmtAct = sWksDir + @"\sys\fmt" + @"\rsa_act_209.fmt";
                    sFicFmtVar = sWksDir + @"\sys\fmt" + @"\rsa_var_209.fmt";
                    break;
                case "210":
                    sFicFmtFix = sWksDir + @"\sys\fmt" + @"\rsa_fix_210.fmt";
                    sFicFmtDia = sWksDir + @"\sys\fmt" + @"\rsa_dia_210.fmt";
                    sFicFmtAct = sWksDir + @"\sys\fmt" + @"\rsa_act_210.fmt";
                    sFicFmtVar = sWksDir + @"\sys\fmt" + @"\rsa_var_210.fmt";
                    break;
                case "211":
                    sFicFmtFix = sWksDir + @"\sys\fmt" + @"\rsa_fix_211.fmt";
                    sFicFmtDia = sWksDir + @"\sys\fmt" + @"\rsa_dia_211.fmt";
                    sFicFmtAct = sWksDir + @"\sys\fmt" + @"\rsa_act_211.fmt";
                    sFicFmtVar = sWksDir + @"\sys\fmt" + @"\rsa_var_211.fmt";
                    // Passer par RSA2DATIM
                    iRet = ofAPI.tt_RSA_DATIM(sNomFic,sWksDir+@"\wks");
                    // A nonzero result from RSA2DATIM stops the import before rsa2csv runs or the
                    // database is touched.
                    if (iRet != 0)
                    {
                        return false;
                    }
                    sTmpNomFicInVar = sWksDir + @"\wks" + @"\rsa_rtt.txt";
                    break;
                case "212":
                    sFicFmtFix = sWksDir + @"\sys\fmt" + @"\rsa_fix_212.fmt";
                    sFicFmtDia = sWksDir + @"\sys\fmt" + @"\rsa_dia_212.fmt";
                    sFicFmtAct = sWksDir + @"\sys\fmt" + @"\rsa_act_212.fmt";
                    sFicFmtVar = sWksDir + @"\sys\fmt" + @"\rsa_var_212.fmt";
                    // Passer par RSA2DATIM
                    iRet = ofAPI.tt_RSA_DATIM(sNomFic,sWksDir+@"\wks");
                    if (iRet != 0)
                    {
                        return false;
                    }
                    sTmpNomFicInVar = sWksDir + @"\wks" + @"\rsa_rtt.txt";
                    break;
                case "213":
                    sFicFmtFix = sWksDir + @"\sys\fmt" + @"\rsa_fix_213.fmt";
                    sFicFmtDia = sWksDir + @"\sys\fmt" + @"\rsa_dia_213.fmt";
                    sFicFmtAct = sWksDir + @"\sys\fmt" + @"\rsa_act_213.fmt";
                    sFicFmtVar = sWksDir + @"\sys\fmt" + @"\rsa_var_213.fmt";
                    // Passer par RSA2DATIM
                    iRet = ofAPI.tt_RSA_DATIM(sNomFic,sWksDir+@"\wks");
                    if (iRet != 0)
                    {
                        return false;
                    }
                    sTmpNomFicInVar = sWksDir + @"\wks" + @"\rsa_rtt.txt";
                    break;
                default:
                    sFicFmtFix = sWksDir + @"\sys\fmt" + @"\rsa_fix_213.fmt";
                    sFicFmtDia = sWksDir + @"\sys\fmt" + @"\rsa_dia_213.fmt";
                    sFicFmtAct = sWksDir + @"\sys\fmt" + @"\rsa_act_213.fmt";
                    sFicFmtVar = sWksDir + @"\sys\fmt" + @"\rsa_var_213.fmt";
                    // Passer par RSA2DATIM
                    iRet = ofAPI.tt_RSA_DATIM(sNomFic,sWksDir+@"\wks");
                    if (iRet != 0)
                    {
                        return false;
                    }
                    sTmpNomFicInVar = sWksDir + @"\wks" + @"\rsa_rtt.txt";
                    break;
            }
            // Example for "210": rsa2csv reads sNomFic with the four _210 format files and writes
            // into sWksDir\wks, which the imports below then read.
            int iResImport = rsa2csv(sTmpNomFicInVar, sWksDir + @"\wks",sFicFmtFix,sFicFmtDia,sFicFmtAct,sFicFmtVar);
            if (iResImport == 0)
            {
                AccesBD oAccesBD = new AccesBD(sConxString);
                // Tables are loaded in the order T_RSA, T_VAR, T_DIA, T_ACT, and the chain stops
                // at the first failure. Tables already loaded stay replaced, while later ones keep
                // their old contents.
                if (oAccesBD.ImporterFichier(sNomFicWorkFix, @"T_RSA",iTypBD))
                    if (oAccesBD.ImporterFichier(sNomFicWorkVar, @"T_VAR",iTypBD))
                        if (oAccesBD.ImporterFichier(sNomFicWorkDia, @"T_DIA",iTypBD))
                            return oAccesBD.ImporterFichier(sNomFicWorkAct, @"T_ACT",iTypBD);
                return false;
            }
            // A nonzero rsa2csv result returns false without touching the database.
            return false;
        }

        #region "Attributs"
        private string sConxString;
        private string sWksDir;
        #endregion
        
    }
}
