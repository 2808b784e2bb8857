using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Hbci.Xml
{
    /// <summary>
    /// Factory Class used to create instances of <see cref="XElementEx"/>
    /// </summary>
    public class Factory
    {
        /// <summary>
        /// Holds a mapping of qualified element names to element types
        /// </summary>
        private static readonly Dictionary<string, Type> FactoryTable;

        /// <summary>
        /// Static constructor
        /// </summary>
        static Factory()
        {
            // The table is created before any registration, because InitFactory writes to it.
            FactoryTable = new Dictionary<string, Type>();
            InitFactory();
        }

        /// <summary>
        /// Create an new XElementEx with the given properties.
        /// If namespace URI and Prefix are supplied the namespace will be prepended
        /// to the elements name
        /// </summary>
        /// <param name="prefix">Namespace prefix</param>
        /// <param name="localName">Local tag name</param>
        /// <param name="ns">Namespace URI</param>
        /// <returns>new <see cref="XElementEx"/> instance</returns>
	    public static XElementEx GetElement(string prefix, string localName, string ns)
	    {
		    Type elementType = null;
            // Lookup key in braces form, e.g. "{}GV" for GV with no namespace; an element read
            // with a namespace never matches the namespace-free registrations.
            string key = BuildKey(ns, localName);
            if (FactoryTable.ContainsKey(key))
                elementType = FactoryTable[key];

            XElementEx result;
		    if (elementType != null)
		    {
			    // Registered types are built through their public parameterless constructor, which
			    // sets the tag name itself; namespace and local name from the reader are not
			    // applied.
			    result = (XElementEx)Activator.CreateInstance(elementType);
		    }
            else
                result = !String.IsNullOrEmpty(ns) ? new XElementEx(ns, localName) : new XElementEx(localName);

		    return result;
	    }

        /// <summary>
        /// Build a mapping key for an element.
        /// The key is built according to the Clark Notation.
        /// </summary>
        /// <param name="ns"></param>
        /// <param name="localName"></param>
	    private static string BuildKey(string ns, string localName)
	    {
		    return "{" + ns + "}" + localName;
	    }

        /// <summary>
        /// Register an element and its corresponding <see cref="XElementEx"/> type.
        /// The registration is done without any namespace to be prepended.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="localName"></param>
	    public static void RegisterElement<T>(string localName) where T : XElementEx
	    {
		    RegisterElement<T>("", localName);
	    }

        /// <summary>
        /// Register an element and its corresponding <see cref="XElementEx"/> type.
        /// The registration is done  the namespace to be prepended.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="localName"></param>
	    public static void RegisterElement<T>(string ns, string localName) where T : XElementEx
	    {
		    // A second registration for the same key replaces the earlier type instead of
		    // throwing.
		    string key = BuildKey(ns, localName);
            if (FactoryTable.ContainsKey(key))
                FactoryTable[key] = typeof(T);
            else
                FactoryTable.Add(key, typeof(T));
	    }

        /// <summary>
        /// Only these four local names map to typed classes; all others load as plain XElementEx.
        /// </summary>
        private static void InitFactory()
        {
            RegisterElement<GVSyntax>("GV");
            RegisterElement<SegmentVersion>("SegmentVersion");
            RegisterElement<HbciSyntaxElement>("HbciSyntaxElement");
            RegisterElement<HbciSyntaxSubElement>("HbciSyntaxSubElement");
        }
    }
}
