// Stand-in for the maker's drive-communication library (DriveSupport): the definition of a drive
// type, read from DriveDefinition.xml beside this assembly (one simulated drive type) and from the
// definition files the update server put beside it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DriveSupport
{
   public partial class DriveDefinition
   {
      public string driveID { get; private set; }
      public string driveCommsProtocol { get; private set; }
      internal string DriveName { get; private set; }
      public parameterSet[] paramSet { get; private set; }
      public string driveTypeCode { get; private set; }
      public decimal firmwareVersion { get; private set; }
      public decimal fileVersion { get; private set; }

      /// <summary>
      /// The monitor and scope sections of the definition (null where the drive type has none).
      /// </summary>
      public XElement monitor => Source.Element("monitor");
      public XElement scope => Source.Element("scope");

      internal XElement Source { get; private set; }

      private DriveDefinition()
      {
      }

      /// <summary>
      /// The definitions folder: the one beside this assembly.
      /// </summary>
      internal static string Folder => Path.GetDirectoryName(typeof(DriveDefinition).Assembly.Location);

      /// <summary>
      /// Reads every drive type of the data files in the definitions folder (DriveDefinition.xml and
      /// those the update server put beside it); DriveDefinition.xml comes first, its name being the
      /// start of the others. Of a drive type read more than once, the highest file version is kept.
      /// </summary>
      internal static List<DriveDefinition> LoadAll()
      {
         return Directory.GetFiles(Folder, "DriveDefinition*.xml").OrderBy(Path.GetFileNameWithoutExtension, StringComparer.Ordinal).SelectMany(Read)
            .GroupBy(definition => definition.driveID).Select(type => type.OrderByDescending(definition => definition.fileVersion).First()).ToList();
      }

      /// <summary>
      /// Reads every drive type of one data file.
      /// </summary>
      internal static List<DriveDefinition> Read(string path)
      {
         return XDocument.Load(path).Root.Elements("drive").Select(element => new DriveDefinition
         {
            Source = element,
            driveID = (string)element.Attribute("id"),
            driveCommsProtocol = (string)element.Attribute("comms"),
            DriveName = (string)element.Attribute("name"),
            driveTypeCode = (string)element.Attribute("code"),
            firmwareVersion = (decimal)element.Attribute("firmwareVersion"),
            fileVersion = (decimal)element.Attribute("fileVersion"),
            paramSet = new[]
            {
               new parameterSet
               {
                  driveCode = element.Elements("driveCode").Select(code => new driveCodeType
                  {
                     code = (string)element.Attribute("code"),
                     subCode = (int)code.Attribute("subCode"),
                     size = (int)code.Attribute("size"),
                     power_kW = (string)code.Attribute("kW"),
                     voltage_kW = (int)code.Attribute("voltage"),
                     power_HP = (string)code.Attribute("HP"),
                     voltage_HP = (int)code.Attribute("voltage")
                  }).ToArray()
               }
            }
         }).ToList();
      }

      internal string Attribute(string name) => (string)Source.Attribute(name);

      internal double Number(string name) => double.Parse(Attribute(name), CultureInfo.InvariantCulture);

      /// <summary>
      /// Builds a fresh set of parameter groups with their default values.
      /// </summary>
      internal List<ParameterGroup> CreateGroups()
      {
         var groups = new List<ParameterGroup>();
         foreach (var groupElement in Source.Elements("group"))
         {
            var group = new ParameterGroup
            {
               GroupNumber = (int)groupElement.Attribute("number"),
               GroupName = (string)groupElement.Attribute("name"),
               GroupIndexName = (string)groupElement.Attribute("index")
            };
            foreach (var element in groupElement.Elements())
            {
               Parameter parameter;
               if (element.Name == "range")
               {
                  var decimals = (int)element.Attribute("decimals");
                  Func<string, int> scaled = attribute => (int)Math.Round(double.Parse((string)element.Attribute(attribute), CultureInfo.InvariantCulture) * Math.Pow(10, decimals));
                  parameter = new RangeParameter
                  {
                     Units = (string)element.Attribute("units") ?? "",
                     DecimalPlaces = decimals,
                     Minimum = scaled("min"),
                     Maximum = scaled("max"),
                     DefaultInternalValue = scaled("def")
                  };
               }
               else
               {
                  var list = new ListParameter { DefaultInternalValue = (int)element.Attribute("def") };
                  list.Options.AddRange(((string)element.Attribute("options")).Split(';'));
                  parameter = list;
               }
               parameter.OwningGroup = group;
               parameter.ParamNum = (int)element.Attribute("num");
               parameter.ShortDescription = (string)element.Attribute("short");
               parameter.LongDescription = (string)element.Attribute("long") ?? "";
               parameter.IsReadOnly = (bool?)element.Attribute("readOnly") ?? false;
               parameter.NoCtrlModeChangeInConnectMode = (bool?)element.Attribute("noCtrlModeChange") ?? false;
               parameter.UserDefaultInternalValue = parameter.DefaultInternalValue;
               parameter.SetToDefault();
               group.Parameters.Add(parameter);
            }
            groups.Add(group);
         }
         return groups;
      }

      internal List<MonitorVariable> CreateMonitorVariables(Drive owner)
      {
         return Source.Elements("monitor").Select(element => new MonitorVariable
         {
            Owner = owner,
            Source = (string)element.Attribute("source"),
            VariableIndex = (int)element.Attribute("index"),
            VariableDescription = (string)element.Attribute("name"),
            VariableTooltip = (string)element.Attribute("tooltip") ?? "",
            DefaultColumnWidth = (int?)element.Attribute("width") ?? 6,
            IsUserConfigurable = (bool?)element.Attribute("user") ?? false
         }).ToList();
      }
   }
}
