// Stand-in for the maker's drive-communication library (DriveSupport): parameter, project and
// clone files. They are written in a plain XML form of this stand-in's own: a ParamProgram per
// drive (type, code, address and the values of its parameters in definition order); a project
// file is a compressed list of them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;

namespace DriveSupport
{
   public class ParamProgram
   {
      public string DriveType { get; set; }
      public int DriveCode { get; set; }
      public int SubCode { get; set; }
      public int Address { get; set; }
      public PowerType PowerUnits { get; set; }
      public List<int> Values { get; set; } = new List<int>();
   }

   public class XmlUtils
   {
      public void WriteCompressedXmlToFile(object value, Type type, string fileName)
      {
         using (var stream = new GZipStream(File.Create(fileName), CompressionMode.Compress))
         {
            new XmlSerializer(type).Serialize(stream, value);
         }
      }

      internal object ReadCompressedXmlFromFile(Type type, string fileName)
      {
         using (var stream = new GZipStream(File.OpenRead(fileName), CompressionMode.Decompress))
         {
            return new XmlSerializer(type).Deserialize(stream);
         }
      }
   }

   internal static class ParameterFile
   {
      private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ParamProgram));

      internal static bool Save(Drive drive, string fileName, out string errorMessage)
      {
         errorMessage = "";
         try
         {
            using (var stream = File.Create(fileName))
            {
               Serializer.Serialize(stream, drive.PP0SEPMT2XL());
            }
            return true;
         }
         catch (Exception exception)
         {
            errorMessage = exception.Message;
            return false;
         }
      }

      internal static ParamProgram Read(string fileName, out string errorMessage)
      {
         errorMessage = "";
         try
         {
            using (var stream = File.OpenRead(fileName))
            {
               return (ParamProgram)Serializer.Deserialize(stream);
            }
         }
         catch (Exception exception)
         {
            errorMessage = exception.Message;
            return null;
         }
      }

      internal static List<ParamProgram> ReadProject(string fileName, out string errorMessage)
      {
         errorMessage = "";
         try
         {
            return (List<ParamProgram>)new XmlUtils().ReadCompressedXmlFromFile(typeof(List<ParamProgram>), fileName);
         }
         catch (Exception exception)
         {
            errorMessage = exception.Message;
            return null;
         }
      }
   }

   public partial class Drive
   {
      public ParamProgram PP0SEPMT2XL()
      {
         return new ParamProgram
         {
            DriveType = DriveType,
            DriveCode = DriveCode,
            SubCode = SubCode,
            Address = Address,
            PowerUnits = DrivePowerUnits,
            Values = AllParameters.Select(parameter => parameter.InternalValue).ToList()
         };
      }

      /// <summary>
      /// Takes the values of a file; a file of another drive type is refused.
      /// </summary>
      internal bool Apply(ParamProgram program, out string errorMessage)
      {
         errorMessage = "";
         var parameters = AllParameters.ToList();
         if (program.DriveType != DriveType || program.Values.Count != parameters.Count)
         {
            errorMessage = "The file holds parameters of another drive type.";
            return false;
         }
         for (var i = 0; i < parameters.Count; i++)
         {
            parameters[i].InternalValue = program.Values[i];
         }
         return true;
      }
   }

   public partial class DriveSupport
   {
      /// <summary>
      /// The drive of a file joins the list with its values in place; an offline one takes the
      /// place of an offline drive at its address; a clone stays off the list.
      /// </summary>
      private Drive CreateDrive(ParamProgram program, DriveDataSource source)
      {
         var drive = new Drive(Find(program.DriveType), program.DriveCode, this, program.PowerUnits, program.SubCode, false) { DriveDataSource = source };
         drive.Address = program.Address;
         string ignored;
         drive.Apply(program, out ignored);
         if (source == DriveDataSource.Offline)
         {
            drives.RemoveAll(other => other.DriveDataSource == DriveDataSource.Offline && other.Address == program.Address);
         }
         if (source != DriveDataSource.Clone)
         {
            Add(drive);
         }
         return drive;
      }

      public bool B10LDPRSTARFFL(string fileName, out string errorMessage, out int address)
      {
         var program = ParameterFile.Read(fileName, out errorMessage);
         address = program?.Address ?? 0;
         return program != null;
      }

      public bool B24LDPPSADFFE(string fileName, out string errorMessage, out List<int> addresses)
      {
         var project = ParameterFile.ReadProject(fileName, out errorMessage);
         addresses = project?.Select(program => program.Address).ToList();
         return project != null;
      }

      /// <summary>
      /// Loads a parameter file as a new offline drive.
      /// </summary>
      public bool B32LDPASTFMFE(string fileName, out string errorMessage)
      {
         var program = ParameterFile.Read(fileName, out errorMessage);
         if (program == null)
         {
            return false;
         }
         CreateDrive(program, DriveDataSource.Offline);
         return true;
      }

      /// <summary>
      /// Loads a parameter file into the given drive.
      /// </summary>
      public bool B32LDPASTFMFE(string fileName, out string errorMessage, Drive drive)
      {
         var program = ParameterFile.Read(fileName, out errorMessage);
         return program != null && drive.Apply(program, out errorMessage);
      }

      /// <summary>
      /// Loads a project file: one offline drive per drive of the project.
      /// </summary>
      public bool B65LDPTPTSFFE(string fileName, out string errorMessage)
      {
         var project = ParameterFile.ReadProject(fileName, out errorMessage);
         if (project == null)
         {
            return false;
         }
         project.ForEach(program => CreateDrive(program, DriveDataSource.Offline));
         return true;
      }

      public Drive D34LDPAPCFMCONEFE(string fileName, ref string error)
      {
         string errorMessage;
         var program = ParameterFile.Read(fileName, out errorMessage);
         error = errorMessage;
         return program == null ? null : CreateDrive(program, DriveDataSource.Clone);
      }
   }
}
