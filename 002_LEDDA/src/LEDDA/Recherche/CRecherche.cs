/*
 * Empty class with only a parameterless constructor and no state.
 */
namespace LEDDA2.Recherche
{
	public class CRecherche
	{
		public CRecherche()
		{
		}
	}
}
