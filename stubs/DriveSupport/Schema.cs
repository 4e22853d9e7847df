// Stand-in for the maker's drive-communication library (DriveSupport): the drive-definition
// schema classes that the program uses without a using.

public class parameterSet
{
   public driveCodeType[] driveCode { get; set; }
}

public class driveCodeType
{
   public string code { get; set; }
}
