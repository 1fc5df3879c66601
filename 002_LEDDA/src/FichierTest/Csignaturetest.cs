/*
 * Declares a class with only an empty constructor, and no tests or fixture attributes.
 */
namespace LEDDA2.Test
{
	using LEDDA2.Signature;
	using csUnit;

    public class CsignatureTest
    {
        public CsignatureTest()
        {

        }
    }
}
