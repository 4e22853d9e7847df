namespace Elrivia.Monitor
{
	using System;

	public class DriveVariable
	{
		#region Construction and destruction

		/// <summary>
		/// The name must be non-null and non-empty, while the description may be empty but not
		/// null.
		/// </summary>
		internal DriveVariable(byte address, string name, string description)
		{
			if (name == null)
			{
				throw new ArgumentNullException("Null name supplied.");
			}
			if (name == string.Empty)
			{
				throw new ArgumentOutOfRangeException("Empty name supplied.");
			}
			Address = address;
			Name = name;
			Description = description ?? throw new ArgumentNullException("Null description supplied.");
		}

		#endregion

		#region Public members

		/// <summary>
		/// Gets the variables address in the drive's supported list of monitored variables.
		/// </summary>
		public byte Address { get; }

		/// <summary>
		/// Gets or sets the variables short name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the variables description.
		/// </summary>
		public string Description { get; set; }

		#endregion
	}
}
