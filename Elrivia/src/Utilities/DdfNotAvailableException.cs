/*
 * Exception type that only passes its message on to ApplicationException.
 */
using System;

namespace Elrivia.Utilities
{
public class DdfNotAvailableException : System.ApplicationException
	{
		public DdfNotAvailableException(string message) : base(message)
		{
		}
	}
}
