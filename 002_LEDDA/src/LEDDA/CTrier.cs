using System.Runtime.InteropServices;

public class CTrier
{
    /// <summary>
    /// Permet de faire appelle à une DLL externe
    /// </summary>
    /// <param name="sNomFicSSP">Nom du fichier à trier</param>
    /// <returns></returns>
    [DllImport("trific.dll", EntryPoint = "trific", CallingConvention = CallingConvention.Cdecl)]
    private static extern int trific(string sNomFicSSP, out ulong dNbLigTT, out ulong dNbLigFilt);

    /// <summary>
    /// Du fichier spécifié, permet de trier chaque ligne du fichier
    /// </summary>
    /// <param name="sNomFicSSP"></param>
    /// <param name="dNbLigTT"></param>
    /// <param name="dNbLigFilt"></param>
    /// <returns>Renvoi un chiffre correspondant à l'état du tri</returns>
    public int LanceTri(string sNomFicSSP, out ulong dNbLigTT, out ulong dNbLigFilt)
    {
        // trific.dll must be found on the DLL search path at run time. The string is marshalled as
        // ANSI, and the return code and both counts come straight from the native function.
        return trific(sNomFicSSP, out dNbLigTT, out dNbLigFilt);
    }
}
