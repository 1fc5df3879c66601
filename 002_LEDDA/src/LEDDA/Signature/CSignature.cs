/*
 * Abstract base whose virtual methods do nothing: CreerSignature returns null.
 */
namespace LEDDA2.Signature
{
	public abstract class CSignature
	{
		public CSignature()
		{
		}
		public virtual string CreerSignature (string sNomFichier)
		{
			return null ;
		}
		public virtual void VerifSignature (object SignatureRef, object Signature)
		{
		}
	}
}
