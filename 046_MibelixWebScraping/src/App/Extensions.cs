/*
 * Extension helpers for case-insensitive string tests and for matching HtmlAgilityPack nodes
 * against control file attributes and XPath expressions. The string helpers return false for null
 * arguments instead of throwing. The node helpers return false for a null node or a missing
 * attribute, so callers can use them directly as filters while searching a parsed page.
 */
using Mibelix.WebScraping.ControlFile;
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mibelix.WebScraping.App
{
    static class Extensions
    {
        public static bool EqualsIgnoreCase(this string source, string value)
        {
            return source != null && value != null && source.Equals(value, System.StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string source, string value)
        {
            return source != null && value != null && source.IndexOf(value, System.StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns true as soon as any entry occurs in source, ignoring case; an empty array gives
        /// false.
        /// </summary>
        public static bool ContainsAny(this string source, string[] values)
        {
            foreach (var value in values)
            {
                if (source.ContainsIgnoreCase(value)) return true;
            }
            return false;
        }

        public static bool StartsWithIgnoreCase(this string source, string value)
        {
            // StartsWith with ignoreCase true and a null culture compares using the current
            // culture, unlike the invariant comparisons above.
            return source != null && value != null && source.StartsWith(value, true, null);
        }

        /// <summary>
        /// Prüfe, ob die UrL definiert ist und mit einem der durch '|' getrennten Werte beginnt.
        /// </summary>
        public static bool CheckWaitingUrl(this string source, string waitingUrl)
        {
            if (source == null || waitingUrl == null) return false;

            var urlList = new List<string>();
            if (waitingUrl.Contains("|"))
            {
                // Empty pieces are dropped, so "a||b" checks two prefixes. Without a '|' the whole
                // value is one prefix, and an empty waitingUrl then matches any source.
                urlList.AddRange(waitingUrl.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                urlList.Add(waitingUrl);
            }

            return urlList.Any(x => source.StartsWith(x, true, null));
        }

        /// <summary>
        /// Compares the HTML attribute with the control value in one of three ways. An id, and the
        /// class value "switch", need exact equality. Any other attribute treats the control value
        /// as a regular expression that may match anywhere in the attribute's text. Reading
        /// attr.Value already resolves data source placeholders.
        /// </summary>
        public static bool IsAttributeEqual(this HtmlNode node, string attrName, ControlAttribute attr)
        {
            if (node == null || attr == null || attr.Value == null) return false;
            else if (node.Attributes.Contains(attrName))
            {
                if (attrName == "id")
                {
                    return node.Attributes[attrName].Value == attr.Value;
                }
                else if (attrName == "class" && attr.Value == "switch")
                {
                    return node.Attributes[attrName].Value == attr.Value;
                }
                else
                {
                    var match = Regex.Match(node.Attributes[attrName].Value, attr.Value);
                    return match.Success;
                }
            }
            else
            {
                return false;
            }
        }

        public static bool IsAttributeEqual(this HtmlNode node, string attrName, ControlAttributes attributes)
        {
            // GetAttribute looks up the control attribute by name; when it yields null, the node
            // cannot match.
            var attr = attributes.GetAttribute(attrName);
            if (node == null || attr == null || attr.Value == null) return false;

            return node.IsAttributeEqual(attrName, attr);
        }

        public static bool IsXPathEqual(this HtmlNode node, string xpath)
        {
            if (node == null || xpath == null || xpath == "") return false;
            else
            {
                // Evaluates xpath from the document root and compares the generated paths, so the
                // node matches only if it is the first node the expression selects.
                var nextNode = node.OwnerDocument.DocumentNode.SelectSingleNode(xpath);
                if (nextNode != null && node.XPath == nextNode.XPath)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static bool HasAttribute(this HtmlNode node, string name)
        {
            if (node == null) return false;

            // Compares names exactly, with case sensitivity, over the node's attributes.
            var attr = node.Attributes.Where(x => x.Name == name).FirstOrDefault();
            return attr != null;
        }
    }
}
