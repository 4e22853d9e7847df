using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Elrivia.Xml
{
/// <summary>
/// Typed readers for XML attributes and child nodes; each throws NodeReader.Exception when a value
/// is missing or cannot be parsed.
/// </summary>
public class NodeReader
	{
		// Returns the attribute value as a string
		public static String GetStringAttribute(XmlNode node,string attributeName)
			{
			bool
				found = false;
			string
				value = "";
			// Attributes is null for non-element nodes such as text, so this is meant for element
			// nodes.
			if(node.Attributes.Count != 0)
				{
				XmlAttribute attribute = node.Attributes[attributeName];
				if(attribute != null)
					{
					value = attribute.Value;
					found = true;
					}
				}
			if(!found) throw new
				NodeReader.Exception("Attribute <"+attributeName+"> not found in <"+node.Name+">");
			return value;
			}

		// Returns non-exception indicator of attribute presence
		public static bool AttributeExists(XmlNode node,string attributeName)
			{
			bool
				found = false;
			if(node.Attributes.Count != 0)
				{
				XmlAttribute attribute = node.Attributes[attributeName];
				if(attribute != null)
					{
					found = true;
					}
				}
			return found;
			}

		// Returns the attribute value as an integer value
		public static int GetIntAttribute(XmlNode node,string attributeName)
			{
			int
				value = 0;
			// Parsing uses the current culture and accepts decimal text only; hex forms are
			// handled only by the child-node readers.
			if(!Int32.TryParse(GetStringAttribute(node,attributeName),out value))  throw new
				Exception("Attribute <"+attributeName+"> in <"+node.Name+"> is not an integer");
			return value;
			}

		// Returns attribute value as an unsigned integer
		public static uint GetUIntAttribute(XmlNode node,string attributeName)
			{
			uint
				value = 0;
			if(!UInt32.TryParse(GetStringAttribute(node,attributeName),out value)) throw new 
				Exception("Attribute <"+attributeName+"> in <"+node.Name+"> is not an unsigned integer");
			return value;
			}

		// Returns attribute value as a double
		public static double GetDoubleAttribute(XmlNode node,string attributeName)
			{
			double
				value = 0;
			if(!Double.TryParse(GetStringAttribute(node,attributeName),System.Globalization.NumberStyles.Float|System.Globalization.NumberStyles.AllowThousands,System.Globalization.CultureInfo.InvariantCulture,out value)) throw new
				Exception("Attribute <"+attributeName+"> in <"+node.Name+"> is not an double");
			return value;
			}

		// Returns attribute value as a float
		public static float GetFloatAttribute(XmlNode node,string attributeName)
			{
			float
				value = 0;
			if(!float.TryParse(GetStringAttribute(node,attributeName),System.Globalization.NumberStyles.Float|System.Globalization.NumberStyles.AllowThousands,System.Globalization.CultureInfo.InvariantCulture,out value)) throw new
				Exception("Attribute <"+attributeName+"> in <"+node.Name+"> is not an float");
			return value;
			}

		// Returns the attribute value as an enumeration value
		public static object GetEnumAttribute(Type type,XmlNode node,string attributeName)
			{
			object
				value = null;
			bool
				invalid = false;
			try
				{
				// Enum.Parse is case-sensitive and also accepts numeric text, so "7" parses even
				// when 7 is not a defined member.
				value = Enum.Parse(type,GetStringAttribute(node,attributeName));
				}
			catch(ArgumentException)
				{
				invalid = true;
				}
			if(invalid) throw new
				Exception("Attribute <"+attributeName+"> in <"+node.Name+"> is not a legal enumeration value");
			return value;
			}

		// Returns true if this node has no children and no attribtes
		public static bool IsEmptyNode(XmlNode node)
			{
			// A node holding only whitespace text still has a child node and does not count as
			// empty.
			return (!node.HasChildNodes)&&(node.Attributes.Count == 0);
			}


		// Returns the child node (or null if none exists)
		// Throws exception if more than one such child node exists
		public static XmlNode GetSingleChildNode(XmlNode node,string childNodeName)
			{
			XmlNode
				childNode = null;
			// Every child is scanned so that a duplicate is reported even after the first match.
			foreach(XmlNode subNode in node)
				{
				if(subNode.Name == childNodeName)
					{
					if(childNode != null) throw
						new Exception("Node <"+node.Name+"> contains multiple <"+childNodeName+"> nodes");
					childNode = subNode;
					}
				}
			return childNode;
			}

		// Returns the existence of the nominated child node, returns false if it doesn't existst
		public static bool ChildNodeExists(XmlNode node,string childNodeName)
			{
			bool
				childExists = false;
			for(int i=0;(i<node.ChildNodes.Count)&&(!childExists);++i)
				{
				if(node.ChildNodes[i].Name == childNodeName)
					{
					childExists = true;
					}
				}
			return childExists;
			}


		// Returns the child node
		// Throws exception if the node doesn't exist
		// Throws excpetion if more than one such child node exists
		public static XmlNode GetMandatorySingleChildNode(XmlNode node,string childNodeName)
			{
			XmlNode
				childNode = GetSingleChildNode(node,childNodeName);
			if(childNode == null) throw
					new Exception("Node <"+childNodeName+"> does not exist in node <"+node.Name+">");
			return childNode;
			}

		// returns a list of all child nodes with the correct name, or an empty list if there are none
		public static List<XmlNode> GetMultipleChildNodes(XmlNode node,string childNodeName)
			{
			List<XmlNode>
				childNodes = new List<XmlNode>();
			foreach(XmlNode subNode in node)
				{
				if(subNode.Name == childNodeName)
					{
					childNodes.Add(subNode);
					}

				}
			return childNodes;
			}


		// Return the node content as a string
		// Throws an exception if the node content is invalid
		public static String GetStringFromSingleChildNode(XmlNode node,string childNodeName)
			{
			return GetStringFromNode(GetMandatorySingleChildNode(node,childNodeName));
			}


		// Returns the node content as a long
		public static long GetLongFromSingleChildNode(XmlNode node,string childNodeName)
			{
			long
				value = 0;
			string
				valueAsString = GetStringFromSingleChildNode(node,childNodeName);
			// Hex is recognised by a trailing 'h' or a leading "0x", for example "1Fh" or "0x1F"
			// both give 31.
			if(IsHexString(ref valueAsString))
				{
				// With HexNumber the bit pattern is taken as two's complement, so
				// "0xFFFFFFFFFFFFFFFF" gives -1 rather than failing.
				if(!Int64.TryParse(valueAsString,
										System.Globalization.NumberStyles.HexNumber,
										null,
										out value)
					)
					{
					throw new
						Exception("Node <"+node.Name+"> is not a 64 bit integer node");
					}
				}
			else
				{
				if(!Int64.TryParse(valueAsString,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not a 64 bit integer node");
					}
				}
			return value;
			}

		// Returns the node content as a ulong
		public static ulong GetULongFromSingleChildNode(XmlNode node,string childNodeName)
			{
			ulong
				value = 0;
			string
				valueAsString = GetStringFromSingleChildNode(node,childNodeName);
			if(IsHexString(ref valueAsString))
				{
				if(!UInt64.TryParse(valueAsString,
										System.Globalization.NumberStyles.HexNumber,
										null,
										out value)
					)
					{
					throw new
						Exception("Node <"+node.Name+"> is not an unsigned 64 bit integer node");
					}
				}
			else
				{
				if(!UInt64.TryParse(valueAsString,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not an unsigned 64 bit integer node");
					}
				}
			return value;
			}


		// Returns the node content as an integer
		public static int GetIntFromSingleChildNode(XmlNode node,string childNodeName)
			{
			int
				value = 0;

			// Get the node content
			string
				valueAsString = GetStringFromSingleChildNode(node,childNodeName);

			// Convert the content into a valid int
			if(IsHexString(ref valueAsString))
				{
				// For example "FFFFFFFFh" parses to -1 here, while the decimal path rejects
				// 4294967295 as out of range.
				if(!Int32.TryParse(valueAsString,
										System.Globalization.NumberStyles.HexNumber,
										null,
										out value)
					)
					{
					throw new
						Exception("Node <"+node.Name+"> is not an integer node");
					}
				}
			else
				{
				if(!Int32.TryParse(valueAsString,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not an integer node");
					}
				}
			return value;
			}

		// Returns the node content as an unsigned integer
		public static uint GetUIntFromSingleChildNode(XmlNode node,string childNodeName)
			{
			uint
				value = 0;
			string
				valueAsString = GetStringFromSingleChildNode(node,childNodeName);
			if(IsHexString(ref valueAsString))
				{
				if(!UInt32.TryParse(valueAsString,
										System.Globalization.NumberStyles.HexNumber,
										null,
										out value)
					)
					{
					throw new
						Exception("Node <"+node.Name+"> is not an unsigned integer node");
					}
				}
			else
				{
				if(!UInt32.TryParse(valueAsString,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not an unsigned integer node");
					}
				}
			return value;
			}


		// Returns the node content as a signed short
		public static Int16 GetShortFromSingleChildNode(XmlNode node,string childNodeName)
			{
			short
				value = 0;
			string
				valueAsString = GetStringFromSingleChildNode(node,childNodeName);
			if(IsHexString(ref valueAsString))
				{
				// A hex value above 7FFF wraps negative: "0x8000" gives -32768.
				if(!Int16.TryParse(valueAsString,
										System.Globalization.NumberStyles.HexNumber,
										null,
										out value)
					)
					{
					throw new
						Exception("Node <"+node.Name+"> is not an 16 bit integer node");
					}
				}
			else
				{
				if(!Int16.TryParse(valueAsString,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not an 16 bit integer node");
					}
				}
			return value;
			}

		// Returns the node content as an unsigned short
		public static UInt16 GetUShortFromSingleChildNode(XmlNode node,string childNodeName)
			{
			ushort
				value = 0;
			string
				valueAsString = GetStringFromSingleChildNode(node,childNodeName);
			if(IsHexString(ref valueAsString))
				{
				if(!UInt16.TryParse(valueAsString,
										System.Globalization.NumberStyles.HexNumber,
										null,
										out value)
					)
					{
					throw new
						Exception("Node <"+node.Name+"> is not an unsigned 16 bit integer node");
					}
				}
			else
				{
				if(!UInt16.TryParse(valueAsString,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not an unsigned 16 bit integer node");
					}
				}
			return value;
			}

		// Returns the node content as a bool
		public static bool GetBoolFromSingleChildNode(XmlNode node,string childNodeName)
			{
			bool
				value = false;
			// bool.TryParse accepts only "true" or "false", in any letter case and with
			// surrounding whitespace; "1" and "0" fail.
			if(!bool.TryParse(GetStringFromSingleChildNode(node,childNodeName),out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not a boolean node");
					}
			return value;
			}


		// Returns the node content as an enum
		public static object GetEnumFromSingleChildNode(Type type,XmlNode node,string childNodeName)
			{
			object
				value = false;
			bool
				fault = false;
			try
				{
				value = Enum.Parse(type,GetStringFromSingleChildNode(node,childNodeName));
				}
			catch(ArgumentException)
				{
				fault = true;
				}
			if(fault)
					{
					throw new
						Exception("Node <"+node.Name+"> is not an enum node");
					}
			return value;
			}

		public static double GetDoubleFromSingleChildNode(XmlNode node,string childNodeName)
			{
			double
				value = 0;
			if(!Double.TryParse(GetStringFromSingleChildNode(node,childNodeName),System.Globalization.NumberStyles.Float|System.Globalization.NumberStyles.AllowThousands,System.Globalization.CultureInfo.InvariantCulture,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not a double node");
					}
			return value;
			}

							
		public static float GetFloatFromSingleChildNode(XmlNode node,string childNodeName)
			{
			float
				value = 0;
			if(!float.TryParse(GetStringFromSingleChildNode(node,childNodeName),System.Globalization.NumberStyles.Float|System.Globalization.NumberStyles.AllowThousands,System.Globalization.CultureInfo.InvariantCulture,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not a float node");
					}
			return value;
			}

		
		
		// Return the node content as a string
		// Throws an exception if the node content is invalid
		public static string GetStringFromNode(XmlNode node)
			{
			string
				value = "";
			XmlNode
				valueNode = node.FirstChild;
			// Only the first child is read; if it is a comment, element or CDATA section, the node
			// is rejected as not text.
			if((valueNode != null)&&(valueNode.NodeType == XmlNodeType.Text || valueNode.NodeType == XmlNodeType.Whitespace))
				{
				value = valueNode.Value;
				}
			else
				{
				throw new
					Exception("Node <"+node.Name+"> is not a text node");
				}
			return value;
			}

		// Returns the node content as an int
		// Throws an exception if the node content is invalid
		public static int GetIntFromNode(XmlNode node)
			{
			int
				value = 0;
			if(!Int32.TryParse(GetStringFromNode(node),out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not an integer node");
					}
			return value;
			}

		// Returns the node content as a double
		// Throws an exception if the node content is invalid
		public static double GetDoubleFromNode(XmlNode node)
			{
			double
				value = 0;
			if(!Double.TryParse(GetStringFromNode(node),System.Globalization.NumberStyles.Float|System.Globalization.NumberStyles.AllowThousands,System.Globalization.CultureInfo.InvariantCulture,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not an double node");
					}
			return value;
			}

		// Returns the node content as a float
		// Throws an exception if the node content is invalid
		public static float GetFloatFromNode(XmlNode node)
			{
			float
				value = 0;
			if(!float.TryParse(GetStringFromNode(node),System.Globalization.NumberStyles.Float|System.Globalization.NumberStyles.AllowThousands,System.Globalization.CultureInfo.InvariantCulture,out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not an float node");
					}
			return value;
			}


		// Returns the node content as an uint
		// Throws an exception if the node content is invalid
		public static uint GetUIntFromNode(XmlNode node)
			{
			uint
				value = 0;
			if(!UInt32.TryParse(GetStringFromNode(node),out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not an unsigned integer node");
					}
			return value;
			}

		// Returns the node content as a bool
		// Throws an exception if the node content is invalid
		public static bool GetBoolFromNode(XmlNode node)
			{
			bool
				value = false;
			if(!bool.TryParse(GetStringFromNode(node),out value))
					{
					throw new
						Exception("Node <"+node.Name+"> is not a boolean node");
					}
			return value;
			}

		// Returns the node content as an enum
		// Throws an exception if the node content is invalid
		public static object GetEnumFromNode(Type type,XmlNode node)
			{
			object
				value = false;
			bool
				fault = false;
			try
				{
				value = Enum.Parse(type,GetStringFromNode(node));
				}
			catch(ArgumentException)
				{
				fault = true;
				}
			if(fault)
					{
					throw new
						Exception("Node <"+node.Name+"> is not an enum node");
					}
			return value;
			}

		// Returns true if the string is a valid hex string
		// Also stips the hex specifier portion of the string.
		private static bool IsHexString(ref string valueString)
			{
			bool
				isHexValue = false;
			// The check is case-sensitive: "1FH" and "0X1F" are not treated as hex and then fail
			// decimal parsing.
			if(valueString.EndsWith("h"))
				{
				isHexValue = true;
				// Remove the 'h' suffix if present
				valueString = valueString.Remove(valueString.Length-1);
				}
			else if(valueString.StartsWith("0x"))
				{
				isHexValue = true;
				// Remove the '0x' prefix if present
				valueString = valueString.Remove(0,2);
				}
			return isHexValue;
			}

		/// <summary>
		/// Exception raised when a node or attribute cannot be read as requested.
		/// </summary>
		public class Exception : System.ApplicationException
			{
			public Exception(string message) : base(message)
				{}
			}
		}
	}
