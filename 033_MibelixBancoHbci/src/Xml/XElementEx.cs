/*
 * Extends XElement with typed attribute accessors and type-filtered child lookup, and serves as
 * the base for the HBCI syntax node classes. LoadXml parses a string through Extensions.DoLoadXml,
 * so elements come from Factory, and returns the root as XElementEx. The getters return null, 0 or
 * -1 for missing attributes instead of throwing. The setters store every value as a string.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Mibelix.Banco.Hbci.Xml
{
    /// <summary>
    /// XElement Wrapper providing additional methods for get and set Attribute values and Element inspection with Generics
    /// </summary>
    public class XElementEx : XElement
    {
    
    
        #region "Constructors"


		public XElementEx(XNamespace ns, string tagname) : 
			base(ns + tagname)
		{
		}



		public XElementEx(String ns, string tagname) : 
			this(XNamespace.Get(ns) + tagname)
		{
		}

        public XElementEx(String ns, string tagname, object content) :
            this(XNamespace.Get(ns) + tagname, content)
        {
        }

        public XElementEx(String ns, string tagname, params object[] content) :
            this(XNamespace.Get(ns) + tagname, content)
        {
        }

		/// <summary>
		/// Builds the name in Clark notation, {ns}tagname, and adds an xmlns:prefix attribute so
		/// the element serializes with that prefix.
		/// </summary>
		public XElementEx(string ns, string prefix, string tagname) :
			this("{" + ns + "}" + tagname,
						(object)new XAttribute(XNamespace.Xmlns + prefix, ns)
						)
		{
		}

		/// <summary>
		/// Chains to the constructor taking an XName and content, passing the namespace
		/// declaration, then adds the given content after it.
		/// </summary>
		public XElementEx(string ns, string prefix, string tagname, object content) :
			this("{" + ns + "}" + tagname,
						(object)new XAttribute(XNamespace.Xmlns + prefix, ns)
						)
		{
			this.Add(content);
		}

		public XElementEx(string ns, string prefix, string tagname, params object[] content) :
			this("{" + ns + "}" + tagname,
						(object)new XAttribute(XNamespace.Xmlns + prefix, ns)
						)
		{
			this.Add(content);
		}


    
    	public XElementEx(XElement other) : base(other)
    	{
    		
    	}
    
    	public XElementEx(XName name) : base(name)
    	{
    		
    	}
    
    	public XElementEx(XName name, object content) : base(name,content)
    	{
    		
    	}
    
    	public XElementEx(XName name, params object[] content) : base(name,content)
    	{
    		
    	}
    
    	public XElementEx(XStreamingElement other) : base(other)
    	{
    		
    	}
    
    	#endregion
    
        /// <summary>
        /// check if the current element contains an attribute of th npecified name.
        /// </summary>
        /// <param name="xname"></param>
        /// <returns></returns>
        public Boolean HasAttribute(XName xname)
        {
            return Attribute(xname) != null;
        }

        /// <summary>
        /// Returns the value of the attribute with the specified name or null
        /// </summary>
        /// <param name="attname"></param>
        /// <returns></returns>
        public string GetAttribute(string attname)
        {
            // The string converts implicitly to XName, so a name in {ns}local form selects a
            // namespace.
            XName xname = attname;

            return GetAttribute(xname);
        }     
        
        /// <summary>
        /// Returns the value of the attribute with the specified name or null
        /// </summary>
        /// <param name="xname"></param>
        /// <returns></returns>
        public string GetAttribute(XName xname)
        {
            if (HasAttribute(xname))
                return Attribute(xname).Value;
            else
                return null;
        }

        /// <summary>
        /// Returns the value of the attribute with the specified name or null
        /// </summary>
        /// <param name="ns"></param>
        /// <param name="attname"></param>
        /// <returns></returns>
        public string GetAttribute(string ns, string attname)
        {
            XName xname;

            // A null namespace looks up an unqualified attribute; otherwise the name is built in
            // Clark notation.
            if (ns != null)
                xname = "{" + ns + "}" + attname;
            else
                xname = attname;
            return GetAttribute(xname);
        }

        public int GetAttributeInt(string name)
        {
            // A missing attribute gives 0; non-numeric text throws from Int32.Parse.
            if (HasAttribute(name))
                return Int32.Parse(GetAttribute(name));
            else   
                return 0;
        }

        public T GetAttributeEnum<T>(string name)
        {
            return GetAttributeEnum<T>(null, name);
        }


        /// <summary>
        /// Parsing ignores case. A missing attribute or a value Enum.Parse rejects yields -1 boxed
        /// as int and unboxed as T, so T is expected to be an int-based enum.
        /// </summary>
        public T GetAttributeEnum<T>(string ns, string name)
        {
            string esString = GetAttribute(ns, name);
            if (esString == null)
                return (T)(object)(-1);
            try
            {
                return (T)Enum.Parse(typeof(T), esString, true);

            }
            catch (Exception)
            {
                return (T)(object)(-1);
            }

        }

 

        public void SetAttribute(string attname, string val)
        {
           // XElement.SetAttributeValue removes the attribute when val is null, and otherwise adds
           // or replaces it.
           SetAttributeValue(attname, val);
        }

        public void SetAttribute(string name, int value)
        {
            SetAttribute(name, value.ToString());
        }

        public void SetAttribute(string name, long value)
        {
            SetAttribute(name, value.ToString());
        }

        public void SetAttribute(string name, bool val)
        {
            // Written in lowercase, as XML boolean text.
            SetAttribute(name, val ? "true" : "false");
        }

    
        /// <summary>
        /// Looks only at direct child nodes, filtered by runtime type. A child parsed as plain
        /// XElementEx never matches a subclass T, because Factory fixes each element's type at
        /// parse time.
        /// </summary>
        public IEnumerable<T> Elements<T>() where T : XElement
        {
        	return this.Nodes().OfType<T>();
        }
        
        public T Element<T>() where T : XElement
        {
        	// Returns the first direct child of type T, or null when there is none.
        	if (Nodes().OfType<T>().Any())
        		return Nodes().OfType<T>().First();
        	else 
        		return default(T);
        		
        }

        public static XElementEx LoadXml(string xml)
        {
            return LoadXml(xml, false);
        }

        public static XElementEx LoadXml(string xml, bool removeWhitespace)
        {
            XDocument doc = new XDocument();
            using (StringReader sr = new StringReader(xml))
            {
                Extensions.DoLoadXml(doc, XmlReader.Create(sr), removeWhitespace);
            }
            // Null when the text had no root element. Otherwise the cast succeeds, since Factory
            // creates every element as XElementEx or a registered subclass of it.
            return doc.Root as XElementEx;
        }
    }

}
