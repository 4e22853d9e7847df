/*
 * Exception type that only passes its message on to ApplicationException.
 */
using System;

namespace Elrivia.Utilities
{
public class UpdateException : System.ApplicationException
	{
		public UpdateException(string message) : base(message)
		{
		}
	}
}
