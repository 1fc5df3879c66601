/*
 * Declares a class with only an empty constructor, and no tests or fixture attributes.
 */
namespace LEDDA2.Test
{
	using LEDDA2.Signature;
	using LEDDA2.Utils;
	using csUnit;

    public class CSignatureCompareeTest
    {

        public CSignatureCompareeTest()
        {
        }

    }
}
