using System;
using System.Linq;
using System.Xml.Linq;

namespace MitaRel.Common.Helpers.Xml
{
    /// <summary>
    /// Lookups that never return null: a missing attribute or element throws an exception that
    /// names it, so callers can read .Value straight away.
    /// </summary>
    public static class TsXmlHelpers
    {
        public static XAttribute GetAttribute(this XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute == null)
            {
                throw new Exception(string.Format("Attribute [{0}] not found in element [{1}]", attributeName, element.Name));
            }
            return attribute;
        }

        /// <summary>
        /// Returns the first element of that name anywhere in the document.
        /// </summary>
        public static XElement GetDescendantByName(this XDocument doc, string elementName)
        {
            XElement element = doc.Descendants(elementName).FirstOrDefault();
            if (element == null)
            {
                throw new Exception(string.Format("Element [{0}] not found in document", elementName));
            }
            return element;
        }
    }
}
