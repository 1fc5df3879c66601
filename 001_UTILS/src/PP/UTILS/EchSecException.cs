/*
 * Exception type that EchSec throws for listed native failure codes, forwarding message and inner
 * exception.
 */
using System;

namespace QUATEVIA.API.PP.UTILS
{
	public class EchSecException : Exception
	{

		public EchSecException()
		{
		}


		public EchSecException(string message) : base(message)
		{
		}


		public EchSecException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
