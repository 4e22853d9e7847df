namespace Elrivia.Monitor
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Holds monitored variables keyed by address. Each address may appear once, across the
	/// mandatory and optional lists combined.
	/// </summary>
	public class DriveDefinition
	{
		#region Construction and destruction

		/// <summary>
		/// The id must be non-null and non-empty, while commsType is stored without any check.
		/// </summary>
		internal DriveDefinition(string id, string commsType)
		{
			if (id == null)
			{
				throw new ArgumentNullException("Null ID supplied.");
			}
			if (id == string.Empty)
			{
				throw new ArgumentOutOfRangeException("Empty ID supplied.");
			}
			Id = id;
			CommsType = commsType;
		}

		#endregion

		#region Public members

		public string Id { get; }

		/// <summary>
		/// Gets the drive comms protocol type.
		/// </summary>
		public string CommsType{ get; }

		/// <summary>
		/// Gets the number of mandatory monitored variables.
		/// </summary>
		/// <remarks>
		/// Mandatory monitored variables are in a list specified by index.
		/// </remarks>
		public uint MandatoryVariableCount => (uint)mandatoryVariables.Count;

		/// <summary>
		/// Gets the number of optional monitored variables.
		/// </summary>
		/// <remarks>
		/// Optional variables are specified in a list by their ID.
		/// They are to be included in the host's optional parameter list.
		/// </remarks>
		public uint OptionalVariableCount => (uint)optionalVariables.Count;

		/// <summary>
		/// Validation runs before either collection changes, so a rejected variable leaves both
		/// untouched.
		/// </summary>
		public void AddMandatoryVariable(DriveVariable variable)
		{
			CheckVariableValid(variable);
			variables.Add(variable.Address, variable);
			mandatoryVariables.Add(variable);
		}

		public void AddOptionalVariable(DriveVariable variable)
		{
			CheckVariableValid(variable);
			variables.Add(variable.Address, variable);
			optionalVariables.Add(variable);
		}

		/// <summary>
		/// Returns the internal list itself, not a copy.
		/// </summary>
		public IEnumerable<DriveVariable> GetMandatoryVariables()
		{
			return mandatoryVariables;
		}

		public IEnumerable<DriveVariable> GetOptionalVariables()
		{
			return optionalVariables;
		}

		public bool HasVariableWithAddress(byte address)
		{
			return variables.ContainsKey(address);
		}

		public DriveVariable GetVariableWithAddress(byte address)
		{
			if (HasVariableWithAddress(address) == false)
			{
				throw new ArgumentOutOfRangeException("A variable with the supplied address does not exist.");
			}
			return variables[address];
		}

		#endregion

		#region Implementation

		private readonly List<DriveVariable> mandatoryVariables = new List<DriveVariable>();

		private readonly List<DriveVariable> optionalVariables = new List<DriveVariable>();

		private readonly Dictionary<byte, DriveVariable> variables = new Dictionary<byte, DriveVariable>();

		/// <summary>
		/// A duplicate address throws ArgumentOutOfRangeException, not ArgumentException.
		/// </summary>
		private void CheckVariableValid(DriveVariable variable)
		{
			if (variable == null)
			{
				throw new ArgumentNullException("Null variable supplied.");
			}
			if (HasVariableWithAddress(variable.Address))
			{
				throw new ArgumentOutOfRangeException("A variable with the supplied address already exists.");
			}
		}

		#endregion
	}
}
