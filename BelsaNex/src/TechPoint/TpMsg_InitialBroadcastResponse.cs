/*
 * Response to the initial broadcast. It carries an encryption key, product, vendor, version and
 * name as root attributes, plus an optional nested ipv4 element built by the IPV4 class.
 * Serialize_XML writes each null string as an empty attribute and adds the ipv4 child only when
 * IPv4 is set. DeserializeDoc reads the five attributes and then asks IPV4.Deserialize for the
 * child, which always returns an object. A response that had no ipv4 element therefore comes back
 * with an IPv4 holding default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MitaRel.Common.Helpers;
using MitaRel.Common.Helpers.Xml;

namespace BelsaNex.TechPoint
{
    public class TpMsg_InitialBroadcastResponse : TpMsg
    {
        #region Data Representation Related

        public const String ROOT_ATTRIBUTE_EncryptionKey = "encryptionKey";
        public const String ROOT_ATTRIBUTE_Product = "product";
        public const String ROOT_ATTRIBUTE_Vendor = "vendor";
        public const String ROOT_ATTRIBUTE_Version = "version";
        public const String ROOT_ATTRIBUTE_Name = "name";

        public TpMsg_InitialBroadcastResponse()
            : base()
        {

        }

        public TpMsg_InitialBroadcastResponse(XDocument doc)
            : base(TpMsgTypeEnum.InitialBroadcastResponse, doc)
        {

        }

        protected override TpMsgTypeEnum GetMessageType()
        {
            return TpMsgTypeEnum.InitialBroadcastResponse;
        }

        /// <summary>
        /// When null, no ipv4 element is serialized. After DeserializeDoc it is never null, because
        /// IPV4.Deserialize returns a default object when the element is missing.
        /// </summary>
        public IPV4 IPv4
        {
            get;
            set;
        }

        /// <summary>
        /// The AES key sent back to the client, RSA encrypted with the client's public key and
        /// base64 encoded.
        /// </summary>
        public String EncryptionKey { get; set; }
        public String Product { get; set; }
        public String Vendor { get; set; }
        public String Version { get; set; }
        public String Name { get; set; }


        #region Overrides of Msg


        protected override void Serialize_XML(XElement root)
        {
            //Call the base implementation first
            base.Serialize_XML(root);
            // All five attributes are always written, with null becoming "". This keeps the reads
            // in DeserializeDoc from finding an attribute missing, though null values return as
            // "".
            root.Add(new XAttribute(ROOT_ATTRIBUTE_EncryptionKey, (this.EncryptionKey == null ? "" : this.EncryptionKey)));
            root.Add(new XAttribute(ROOT_ATTRIBUTE_Product, (this.Product == null ? "" : this.Product)));
            root.Add(new XAttribute(ROOT_ATTRIBUTE_Vendor, (this.Vendor == null ? "" : this.Vendor)));
            root.Add(new XAttribute(ROOT_ATTRIBUTE_Version, (this.Version == null ? "" : this.Version)));
            root.Add(new XAttribute(ROOT_ATTRIBUTE_Name, (this.Name == null ? "" : this.Name)));

            // Skipping a null IPv4 leaves no ipv4 element. On the read side this yields a default
            // IPV4, so a second serialization would then emit an ipv4 element with empty
            // attributes and IsDhcp false.
            if (this.IPv4 != null)
            {
                root.Add(this.IPv4.Serialize_XML());
            }
        }

        protected override void DeserializeDoc(XElement root)
        {
            //Call the base implementation first
            base.DeserializeDoc(root);

            //Deserialize my attributes now.

            this.EncryptionKey = root.GetAttribute(ROOT_ATTRIBUTE_EncryptionKey).Value;
            this.Product = root.GetAttribute(ROOT_ATTRIBUTE_Product).Value;
            this.Vendor = root.GetAttribute(ROOT_ATTRIBUTE_Vendor).Value;
            this.Version = root.GetAttribute(ROOT_ATTRIBUTE_Version).Value;
            this.Name = root.GetAttribute(ROOT_ATTRIBUTE_Name).Value;

            //Deserialize children next
            this.IPv4 = IPV4.Deserialize(root);
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Represents IPV4 information for a device
    /// </summary>
    public class IPV4
    {
        /// <summary>
        /// Element and attribute names shared by Serialize_XML and Deserialize. Changing one
        /// changes both the written and the accepted XML.
        /// </summary>
        public const String ELEMENT_NAME = "ipv4";
        public const String ATTRIBUTE_Address = "address";
        public const String ATTRIBUTE_IsDhcp = "isDhcp";
        public const String ATTRIBUTE_Mac = "mac";
        public const String ATTRIBUTE_Netmask = "netmask";
        public const String ATTRIBUTE_Gateway = "gateway";

        public String Address { get; set; }
        public Boolean IsDhcp { get; set; }
        public String Mac { get; set; }
        public String Netmask { get; set; }
        public String Gateway { get; set; }

        public XElement Serialize_XML()
        {
            // Builds one ipv4 element holding all five attributes, with null strings written as
            // "". XAttribute writes the bool as lowercase "true" or "false".
            return new XElement(ELEMENT_NAME, 
                            new XAttribute(ATTRIBUTE_Address, (this.Address == null ? "" : this.Address)),
                            new XAttribute(ATTRIBUTE_IsDhcp, this.IsDhcp),
                            new XAttribute(ATTRIBUTE_Mac, (this.Mac== null ? "" : this.Mac)),
                            new XAttribute(ATTRIBUTE_Netmask, (this.Netmask == null ? "" : this.Netmask)),
                            new XAttribute(ATTRIBUTE_Gateway, (this.Gateway == null ? "" : this.Gateway))
                        );
        }

        public static IPV4 Deserialize(XElement parent)
        {
            // Descendants searches the whole subtree, not only direct children, so an ipv4 element
            // nested deeper under the root is also found.
            IEnumerable<XElement> ipv4 = parent.Descendants(IPV4.ELEMENT_NAME);
            if (ipv4.Count() == 0)
            {
                // No ipv4 element gives an object with null strings and IsDhcp false rather than
                // null.
                return new IPV4();
            }
            else 
            {
                // Only the first matching element is used; any later ipv4 elements are ignored.
                XElement elem = ipv4.First();
                String address = elem.GetAttribute(ATTRIBUTE_Address).Value;
                // Boolean.Parse accepts the "true" and "false" written by Serialize_XML regardless
                // of case. Other text such as "1" throws FormatException.
                Boolean isDhcp = Boolean.Parse(elem.GetAttribute(ATTRIBUTE_IsDhcp).Value);
                String mac = elem.GetAttribute(ATTRIBUTE_Mac).Value;
                String netmask = elem.GetAttribute(ATTRIBUTE_Netmask).Value;
                String gateway = elem.GetAttribute(ATTRIBUTE_Gateway).Value;
                return new IPV4()
                {
                    Address = address,
                    IsDhcp = isDhcp,
                    Mac = mac,
                    Netmask = netmask,
                    Gateway = gateway
                };
            }
        }
    }
}
