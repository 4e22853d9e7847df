/*
 * Describes an interpolation property: row count bounds and default, a value range and a sign flag
 * that an InterpolationPropertyInstantiation starts from.
 */
namespace Elrivia.Plc
{
   public class InterpolationProperty : Property
   {
      public InterpolationProperty(string name) : base(name)
      {
      }

      public int MinRowCount { get; set; }
      public int MaxRowCount { get; set; }
      public int DefaultRowCount { get; set; }

      public string SignFlag { get; set; }

      public int MaxValue { get; set; }

      public int MinValue { get; set; }
   }
}
