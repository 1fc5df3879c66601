/*
 * Declares a class that holds only an empty constructor, with no fixture attributes or tests.
 */
namespace LEDDA2.Test
{
    using QUATEVIA.API.PP.UTILS.BD;
    using QUATEVIA.API.PP.UTILS.FICHIERS;
    using LEDDA2.Utils;
    using LEDDA2.Metier;
    using csUnit;
    
    public class CRechercheTest
    {
        public CRechercheTest()
        {}
    }
}
