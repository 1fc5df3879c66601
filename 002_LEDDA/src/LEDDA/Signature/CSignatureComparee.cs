/*
 * Subclass whose overrides also do nothing: creation returns null, verification returns at once.
 */
namespace LEDDA2.Signature
{
	public class CSignatureComparee:CSignature
	{
		public CSignatureComparee()
		{
		}
		public override string CreerSignature(string sNomFichier)
		{
			return null;
		}
		public override void VerifSignature (object SignatureRef, object Signature)
		{
		}	}
}
