// Stand-in for the maker's drive-communication library (DriveSupport): the drive-definition
// schema classes that the program uses without a using.

public class parameterSet
{
   public driveCodeType[] driveCode { get; set; }
   public bool supportsVisible { get; set; }
}

public class driveCodeType
{
   public string code { get; set; }
   public int subCode { get; set; }
   public int size { get; set; }
   public string power_kW { get; set; }
   public int voltage_kW { get; set; }
   public string power_HP { get; set; }
   public int voltage_HP { get; set; }
}
