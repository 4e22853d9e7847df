using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Schema;

namespace Elrivia.Xml
{
/// <summary>
/// Static helpers for loading, validating and saving XML files; every entry point rejects a null or
/// empty file name before touching the disk.
/// </summary>
public class File
	{
		const string
			NamespaceAttributeName = "xmlns";

		public static XmlSchema GetSchema(string fileName)
			{
			CheckFileName(fileName);
			XmlSchemaSet
				schemaSet = new XmlSchemaSet();
			schemaSet.Add(null,fileName);
			schemaSet.Compile();
			XmlSchema
				schema = null;
			// If the set holds more than one schema (for example through includes or imports), the
			// last one enumerated is returned.
			foreach(object schemaObj in schemaSet.Schemas())
				{
				schema = (XmlSchema)schemaObj;
				}
			return schema;
			}

		public static XmlDocument LoadDocument(string fileName)
			{
			CheckFileName(fileName);
			XmlDocument
				doc = new XmlDocument();
			doc.PreserveWhitespace = true;					// This ensures that the whitespace/newlines etc in the header
			// With no resolver, external DTDs and entities are not fetched while loading.
			doc.XmlResolver = null;
			doc.Load(fileName);
			// Comments are stripped after loading, so a document loaded here and saved again loses
			// its comments.
			RemoveComments(doc);
			return doc;
			}

		public static void SaveDocument(string fileName,XmlDocument doc)
			{
			CheckFileName(fileName);
			doc.Save(fileName);
			}

		public static XmlDocument LoadDocumentWithSchema(string schemaFilename,string docFilename)
			{
			ValidateXmlAgainstSchema(schemaFilename,docFilename);
			return LoadDocument(docFilename);
			}


		// Inserts the schema (.xsd) filename into the reference resource
		// Overwrites the previous reference (if any) in that resource
		public static void SaveDocumentWithSchema(string schemaFilename,string docFilename,XmlDocument doc)
			{
			CheckFileName(schemaFilename);

			// The reader created here is not closed in this method.
			XmlSchema schema = XmlSchema.Read(
											XmlReader.Create(schemaFilename),null
											);

			// Load the schema identifier to be added into the resource into variable 'identifier'
			string identifier = null;
			if(schema.TargetNamespace != null)
				{
				identifier = schema.TargetNamespace;
				}
			else
				{
				throw new XmlSchemaException("Schema does not contain mandatory target namespace");
				}

			// Get the first (and only)- element in the schema - this represents the root of the resource
			// Check that the element reference is valid
			XmlSchemaObjectEnumerator enumerator = schema.Items.GetEnumerator();
			// Only the first top-level schema item is read, and it must be an element declaration
			// or the cast fails.
			enumerator.MoveNext();	// Only expect one item present
			string nodeName = ((XmlSchemaElement)enumerator.Current).Name;
			System.Xml.XmlNode node = NodeReader.GetMandatorySingleChildNode(doc,nodeName);

			XmlAttribute attr = doc.CreateAttribute(NamespaceAttributeName);
			attr.InnerText = identifier;
			// Appending an attribute of the same name replaces the existing one, so any earlier
			// xmlns value is overwritten.
			node.Attributes.Append(attr);

			SaveDocument(docFilename,doc);
			}

		public static void ValidateXmlAgainstSchema(string schemaFileName,string dataFileName)
			{
			CheckFileName(schemaFileName);
			CheckFileName(dataFileName);

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings;
			settings.Schemas.Add(null,schemaFileName);
			settings.ValidationType = ValidationType.Schema;
			settings.IgnoreComments = true;
			settings.ValidationEventHandler+= new ValidationEventHandler(SchemaValidationHandler);

			// Validation is done by reading to the end; the first error or warning throws through
			// SchemaValidationHandler and stops the read.
			XmlReader reader = XmlReader.Create(dataFileName,settings);
			try
				{
				while(reader.Read())
					{

					}
				}
			finally
				{
				reader.Close();	
				}

			}

		/// <summary>
		/// Warnings are reported too (ReportValidationWarnings), so a warning fails validation just
		/// as an error does.
		/// </summary>
		static void SchemaValidationHandler(object sender,ValidationEventArgs args)
			{
			throw new SchemaValidationException(args.Message);
			}

		static void RemoveComments(XmlNode node)
			{
			// Initially, collect the nodes to be removed.
			// We cannot remove nodes during as the enumeration can cause invalid iterators to be formed
			List<XmlNode>
				nodesToRemove = new List<XmlNode>();

			foreach(XmlNode childNode in node.ChildNodes)
				{
				if(childNode.NodeType == XmlNodeType.Comment)
					{
					nodesToRemove.Add(childNode);
					}
				else
					{
					// Only non-comment nodes are recursed into; a removed comment has no children
					// to visit.
					RemoveComments(childNode);
					}
				}
			// now remove the nodes that have been flagged
			foreach(XmlNode n in nodesToRemove)
				{
				node.RemoveChild(n);
				}
			}

			
		
		static void CheckFileName(string fileName)
			{
			if((fileName == null)||(fileName=="")) throw new File.NullFileException("<null> file name parameter supplied");
			if(fileName.Length==0) throw new File.NullFileException("Zero length file name parameter supplied");
			}

		public class NullFileException : System.ApplicationException
			{
			public NullFileException(string message) : base(message)
				{
				}
			}

		public class SchemaValidationException : System.ApplicationException
			{
			public SchemaValidationException(string message) : base(message)
				{
				}
			}

		

	}
}
