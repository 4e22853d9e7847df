/*
 * Two exception types, one for parameter file access and one for scope file access, each carrying
 * only a message.
 */
using System;

namespace Elrivia.Utilities
{
	public class ParameterFileAccessException : ApplicationException
	{
		public ParameterFileAccessException(string message)
			: base(message)
		{
		}
	}

	public class ScopeFileAccessException : ApplicationException
	{
		public ScopeFileAccessException(string message)
			: base(message)
		{
		}
	}
}
