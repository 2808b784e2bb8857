/*
 * Parses XML from an XmlReader into an XDocument by hand, so that every element is created through
 * Factory.GetElement and registered tag names become their XElementEx subclasses. DoLoadXml keeps
 * calling LoadNode and adds each result to the document. LoadNode consumes one top-level node with
 * all its descendants, tracking depth with a currentParent pointer instead of recursion.
 * Whitespace nodes can be dropped with removeWhiteSpace, but the public LoadXml overloads here
 * always keep them.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace Mibelix.Banco.Hbci.Xml
{
	/// <summary>
	/// Extension Methods
	/// </summary>
	public static class Extensions
	{

        public static void LoadXml(this XDocument document, string xml)
        {
            // Wraps the string in a StringReader and an XmlReader created with default settings.
            DoLoadXml(document, XmlReader.Create(new StringReader(xml)));
        }

        public static void LoadXml(this XDocument document, XmlReader reader)
        {
            DoLoadXml(document, reader);
        }

        internal static void DoLoadXml(XDocument document, XmlReader reader)
        {
            DoLoadXml(document, reader, false);
        }

        internal static void DoLoadXml(XDocument document, XmlReader reader, bool removeWhiteSpace)
        {
            if (reader == null)
                throw new ArgumentNullException();
    
            // Skip the XML declaration, but don't require it.
            if (reader.ReadState != ReadState.Interactive)
                if (!reader.Read()) return;
    
            XNode node;
            // LoadNode leaves the reader on the last node it consumed, so Read moves on to the
            // next top-level node. A null result or the end of input stops the loop.
            while ((node = LoadNode(reader, removeWhiteSpace)) != null)
            {
                document.Add(node);
                if (!reader.Read()) return;
            }
        }

        /// <summary>
        /// Returns the next complete node at the reader's position, or null on an end tag with
        /// nothing open or at the end of input.
        /// </summary>
        private static XNode LoadNode(XmlReader reader, bool removeWhiteSpace)
        {
            XDocument container = new XDocument();
            XNode newNode = null;
            XElement currentParent = null;

            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // The prefix argument is empty, so the element's name is only its
                        // namespace plus its local name.
                        XElement e = Factory.GetElement(String.Empty, reader.LocalName, reader.NamespaceURI);
 
                        if (reader.MoveToFirstAttribute())
                        {
                            do
                            {
                                // Attributes without a prefix get no namespace; prefixed
                                // attributes keep their namespace URI.
                                e.SetAttributeValue(
                                    XName.Get(
                                        reader.LocalName,
                                        (reader.Prefix.Length == 0) ? String.Empty : reader.NamespaceURI),
                                    reader.Value);
                            } while (reader.MoveToNextAttribute());
                            // Moves the reader back from the last attribute to the element, so
                            // IsEmptyElement and the next Read refer to the element again.
                            reader.MoveToElement();
                        }
                        if (reader.IsEmptyElement)
                        {
                            newNode = e;
                        }
                        else
                        {
                            // A non-empty element becomes the new parent. continue jumps to the
                            // Read in the loop condition to fetch its first child.
                            if (currentParent != null) currentParent.Add(e);
                            currentParent = e;
                            continue;
                        }
                        break;
 
                    case XmlNodeType.EndElement:
                        // An end tag with no element opened in this call returns null, which ends
                        // the loop in DoLoadXml.
                        if (currentParent == null) return null;
                        // Giving a childless element empty text keeps it an open/close pair, so
                        // <a></a> in the input does not come back as <a/>.
                        if (currentParent.IsEmpty) currentParent.Add(String.Empty);
                        // unwind the stack
                        if (currentParent.Parent == null) return currentParent;
                        // The outermost element, which has no Parent, was already returned above.
                        // Here the walk climbs one level.
                        currentParent = currentParent.Parent;
                        continue;
 
                    case XmlNodeType.Text:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        // Text is always kept. Whitespace is kept only when removeWhiteSpace is
                        // false; otherwise it is skipped without creating a node.
                        if (reader.NodeType == XmlNodeType.Text || !removeWhiteSpace) newNode = new XText(reader.Value);
                        else continue;
                        break;
 
                    case XmlNodeType.CDATA:
                        newNode = new XCData(reader.Value);
                        break;
 
                    case XmlNodeType.Comment:
                        newNode = new XComment(reader.Value);
                        break;
 
                    case XmlNodeType.ProcessingInstruction:
                        newNode = new XProcessingInstruction(reader.Name, reader.Value);
                        break;
 
                    case XmlNodeType.DocumentType:
                        newNode = new XDocumentType(reader.LocalName, reader.GetAttribute("PUBLIC"), reader.GetAttribute("SYSTEM"), reader.Value);
                        break;
 
                    case XmlNodeType.EntityReference:
                        // Expands the entity so its replacement nodes are read next. The matching
                        // EndEntity is ignored below.
                        reader.ResolveEntity();
                        continue;
 
                    case XmlNodeType.EndEntity:
                    case XmlNodeType.XmlDeclaration:
                        continue;
 
                    default:
                        // Node types not handled above raise InvalidOperationException.
                        throw new InvalidOperationException();
                }
 
                // A leaf node read at top level is returned at once. Inside an open element it
                // becomes a child and reading continues.
                if (currentParent == null) return newNode;
                currentParent.Add(newNode);
 
            } while (reader.Read());
 
            return null;
        }

	}
}
