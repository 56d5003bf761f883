/*
 * Holds an optional major.minor.maintenance version limit from a license and checks a product
 * version against it. The three nullable levels are filled from a dotted string through AsString.
 * AsString is also how the limit is read from and written to a productVersion XML attribute. The
 * same levels are the data-contract members. A null level means no limit at that level and below,
 * and ValidateVersion either returns or throws.
 */
using System;

using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using System.Xml.Linq;

using MitaRel.Common.Helpers.Xml;

namespace MitaRel.Common.Helpers.License
{
    [DataContract]
    public class TaLicense_ProductVersion
    {
        /// <summary>
        /// Name of the XML attribute that carries the dotted version string.
        /// </summary>
        public const string XML_ATTR_version           = "productVersion" ;

        public TaLicense_ProductVersion()
        { 
        }

        /// <summary>
        /// Loads the levels from the element's version attribute; see FromXMLElement.
        /// </summary>
        public TaLicense_ProductVersion(XElement element)
        {
            FromXMLElement(element) ;
        }

        /// <summary>
        /// Returns quietly when the version is licensed and throws a plain Exception otherwise. A
        /// null Major accepts every version, whatever Minor and Maintenance hold.
        /// </summary>
        public void ValidateVersion(Version version)
        {
            if (Major == null)
            {
                return;
            }

            // The levels are compared in order: a lower level is only checked while every level
            // above it is equal. So with license 2.1.5, version 1.9.9 passes on Major, and 2.1.9
            // fails on Maintenance (the version's Build part).
            if (version.Major <= Major)
            {
                // With no Minor limit, or with a strictly lower major, the lower levels no longer
                // matter; e.g. a license of just 2 accepts 2.7.3.
                if (Minor == null || version.Major < Major)
                {
                    return;
                }

                if (version.Minor <= Minor)
                {
                    if (Maintenance == null || version.Minor < Minor)
                    {
                        return;
                    }

                    // System.Version reports Build as -1 when the version has only two parts, so
                    // 2.1 passes a 2.1.5 license here.
                    if (version.Build <= Maintenance)
                    {
                        return;
                    }
                }
            }

            // Reached once any level is above the license, e.g. 3.0 or 2.2 against license 2.1.5.
            throw new Exception(string.Format("Product version {0} is not licensed. Please upgrade your license.", version));
        }

        [DataMember]
        public int?                 Major           { get; set; }

        [DataMember]
        public int?                 Minor           { get; set; }

        [DataMember]
        public int?                 Maintenance     { get; set; }

        /// <summary>
        /// Writes levels from Major down and stops at the first null one. So Major 2, Minor null
        /// and Maintenance 5 give "2", and a null Major gives an empty string.
        /// </summary>
        public string               AsString
        {
            get
            {
                StringBuilder retVal = new StringBuilder();
                if (Major != null)
                {
                    retVal.Append(Major.Value);

                    if (Minor != null)
                    {
                        retVal.Append(SEPARATOR);
                        retVal.Append(Minor.Value);

                        if (Maintenance != null)
                        {
                            retVal.Append(SEPARATOR);
                            retVal.Append(Maintenance.Value);
                        }
                    }
                }
                return retVal.ToString();
            }
            // Parts beyond the third are parsed and then ignored. A part that is not a number
            // makes int.Parse throw. Fields missing from the value are cleared.
            set
            {
                Major = Minor = Maintenance = null;
                var stringParts = new List<int>();
                if (!string.IsNullOrEmpty(value))
                {
                    var parts = value.Split(SEPARATOR) ;
                    foreach (var part in parts)
                    {
                        stringParts.Add(int.Parse(part));
                    }
                }

                if (stringParts.Count >= 1)
                {
                    Major = stringParts[0];
                }

                if (stringParts.Count >= 2)
                {
                    Minor = stringParts[1];
                }

                if (stringParts.Count >= 3)
                {
                    Maintenance = stringParts[2];
                }
            }
        }

        /// <summary>
        /// True when the element carries the version attribute at all, even with an empty value.
        /// </summary>
        public static bool      IsSpecified(XElement element)
        {
            return element.Attribute(XML_ATTR_version) != null;
        }

        public void             FromXMLElement(XElement element)
        {
            // Goes through the AsString setter, so the attribute text is parsed and all three
            // levels are replaced; an empty value leaves them all null.
            AsString                    = TsXmlHelpers.GetAttribute (element, XML_ATTR_version).Value ;
        }

        public void             ToXMLElement(XElement element) 
        {
            // With no Major this writes an empty attribute, which FromXMLElement reads back as no
            // limit, so the value round-trips.
            element.SetAttributeValue   (XML_ATTR_version,      AsString);
        }

        /// <summary>
        /// Shared by parsing and formatting, so both use the same dot.
        /// </summary>
        private static char []  SEPARATOR = new char [] { '.' } ;
    }
}
