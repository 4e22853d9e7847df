/*
 * Holds the monitor variables defined for one drive, keyed by a Byte address. Each variable is
 * stored twice: in a dictionary for address lookups and in either the mandatory or the optional
 * list, which keep insertion order for enumeration. Addresses are unique across both lists, so an
 * address can never be both mandatory and optional.
 */
using System;
using System.Collections.Generic;

namespace Elrivia.Monitor
{
   public class DriveDefinition
   {
      public string Id { get; }
      public string CommsType { get; }

      public UInt32 MandatoryVariableCount
      {
         get { return (UInt32)this.mandatoryVariables.Count; }
      }

      public UInt32 OptionalVariableCount
      {
         get { return (UInt32)this.optionalVariables.Count; }
      }

      /// <summary>
      /// Id must be non-null and non-empty; commsType is stored without any check and may be null.
      /// </summary>
      internal DriveDefinition(string id, String commsType)
      {
         if (id == null)
         {
            throw new ArgumentNullException("Null ID supplied.");
         }

         if(id == string.Empty)
         {
            throw new ArgumentOutOfRangeException("Empty ID supplied.");
         }

         this.Id = id;
         this.CommsType = commsType;
      }

      private void CheckVariableValid(DriveVariable variable)
      {
         if (variable == null)
         {
            throw new ArgumentNullException("Null variable supplied.");
         }

         // Checks the shared dictionary, so a duplicate is rejected even when the existing
         // variable sits in the other list.
         if (this.HasVariableWithAddress(variable.Address))
         {
            throw new ArgumentOutOfRangeException("A variable with the supplied address already exists.");
         }
      }

      public void AddMandatoryVariable(DriveVariable variable)
      {
         this.CheckVariableValid(variable);
         // Validation runs before both inserts, so a rejected variable leaves the dictionary and
         // the list unchanged.
         this.variables.Add(variable.Address, variable);
         this.mandatoryVariables.Add(variable);
      }

      public void AddOptionalVariable(DriveVariable variable)
      {
         this.CheckVariableValid(variable);
         this.variables.Add(variable.Address, variable);
         this.optionalVariables.Add(variable);
      }

      public IEnumerable<DriveVariable> GetMandatoryVariables()
      {
         // Returns the internal list itself rather than a copy, so later additions show up through
         // a result obtained earlier.
         return this.mandatoryVariables;
      }

      public IEnumerable<DriveVariable> GetOptionalVariables()
      {
         return this.optionalVariables;
      }

      public Boolean HasVariableWithAddress(Byte address)
      {
         return this.variables.ContainsKey(address);
      }

      public DriveVariable GetVariableWithAddress(Byte address)
      {
         if (!this.HasVariableWithAddress(address))
         {
            throw new ArgumentOutOfRangeException("A variable with the supplied address does not exist.");
         }

         return this.variables[address];
      }

      //*******************************   Variables     *********************************
      private readonly List<DriveVariable> mandatoryVariables = new List<DriveVariable>();

      private readonly List<DriveVariable> optionalVariables = new List<DriveVariable>();

      private readonly Dictionary<Byte, DriveVariable> variables = new Dictionary<Byte, DriveVariable>();
   }
}
