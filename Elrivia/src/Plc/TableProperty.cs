/*
 * Describes a table property: row count bounds and default, a value range and a sign flag that a
 * TablePropertyInstantiation starts from.
 */
namespace Elrivia.Plc
{
   public class TableProperty : Property
   {
      public TableProperty(string name) : base(name)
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
