/*
 * Describes one monitor variable: a fixed Byte address plus a non-empty name and a non-null
 * description, both of which the public setters can later change without these checks.
 */
using System;

namespace Elrivia.Monitor
{
   public class DriveVariable
   {
      public Byte Address { get; }

      public String Name { get; set; }

      public String Description { get; set; }

      internal DriveVariable(Byte address, String name, String description)
      {
         if (name == null)
         {
            throw new ArgumentNullException("Null name supplied.");
         }

         if(name == string.Empty)
         {
            throw new ArgumentOutOfRangeException("Empty name supplied.");
         }
         this.Address = address;
         this.Name = name;
         this.Description = description ?? throw new ArgumentNullException("Null description supplied.");
      }
   }
}
