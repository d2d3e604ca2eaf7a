/*
 * Searches an XML element for the first of several candidate paths, each prefixed with a namespace
 * string and resolved through a namespace manager, returning the first matching element.
 */
using System;
using System.Xml;

namespace SCLFileGenerator
{
    /// <summary>
    /// Contains Object that locates and retrieves information from XML SCL DOM
    /// </summary>
    public class XmlUtils
    {
        public XmlUtils()
        {
        }
        internal static XmlElement GetElement(ref XmlElement sourceElement, ref string[] elementsToFind, ref XmlNamespaceManager NSManager, ref string sNS)
        {
            XmlElement result = null;
            // Any null argument, an empty array, or no match at all leaves the result null.
            if ((sourceElement != null) && (elementsToFind != null) && (NSManager != null))
            {
                foreach (string elementToFind in elementsToFind)
                {
                    // The prefix is joined to each name with no separator added.
                    string path = sNS + elementToFind;
                    result = (XmlElement)sourceElement.SelectSingleNode(path, NSManager);

                    if (result != null)
                        break;
                }
            }
            return result;
        }

    }
}
