using System;

namespace Elrivia.Utilities
	{
	/// <summary>
	///   Exception class for PLC file save errors
	/// </summary>
	public class PlcFileSaveException : ApplicationException
		{
		/// <summary>
		/// Raised when a PLC file cannot be saved.
		/// </summary>
		public PlcFileSaveException(string message)
			: base(message)
			{
			}
		}

	/// <summary>
	///   Exception class for PLC file load errors
	/// </summary>
	public class PlcFileLoadException : ApplicationException
		{
		/// <summary>
		/// Raised when a PLC file cannot be loaded.
		/// </summary>
		public PlcFileLoadException(string message)
			: base(message)
			{
			}
		}
	}
