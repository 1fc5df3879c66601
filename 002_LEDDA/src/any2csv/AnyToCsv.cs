/*
 * Exposes two native routines of any2csv.dll through public wrappers that pass the four path
 * arguments on unchanged and return the native integer result as it is.
 */
using System.Runtime.InteropServices;
namespace any2csv
{
    public class AnyToCsv
    {
        #region Imports
        [DllImport("any2csv.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int any2csv(string sNomFicEnt, string sFicOut, string sNomRepOut, string sFic_Fmt);
        #endregion

        [DllImport("any2csv.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int any2csvcpt(string sNomFicEnt, string sFicOut, string sNomRepOut, string sFic_Fmt);
        #region public
        /// <summary>
        /// Return codes are not interpreted here; the caller decides what a nonzero value means.
        /// </summary>
        public int lance_any2csv(string sNomFicEnt, string sFicOut, string sNomRepOut, string sFic_Fmt)
        {
            return any2csv(sNomFicEnt, sFicOut, sNomRepOut, sFic_Fmt);
        }
        public int lance_any2csvcpt(string sNomFicEnt, string sFicOut, string sNomRepOut, string sFic_Fmt)
        {
            return any2csvcpt(sNomFicEnt, sFicOut, sNomRepOut, sFic_Fmt);
        } 
        #endregion

    }
}
