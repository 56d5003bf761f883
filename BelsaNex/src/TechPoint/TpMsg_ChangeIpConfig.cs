/*
 * Builds and reads a change-IP-config message through the TpMsg_Auth XML pipeline. Each override
 * first lets the base class write or read its part of the root element, then handles the mac
 * attribute and an optional IPv4 child.
 */
using System.Xml.Linq;
using MitaRel.Common.Helpers.Xml;

namespace BelsaNex.TechPoint
{
    public class TpMsg_ChangeIpConfig : TpMsg_Auth
    {
        public const string ROOT_ATTRIBUTE_MAC = "mac";

        public TpMsg_ChangeIpConfig()
        {
        }
        public TpMsg_ChangeIpConfig(XDocument doc)
            : base(TpMsgTypeEnum.ChangeIpConfig, doc)
        {
        }
        protected override TpMsgTypeEnum GetMessageType()
        {
            return TpMsgTypeEnum.ChangeIpConfig;
        }

        public string MAC { get; set; }
        public IPV4 IPv4 { get; set; }
        
        protected override void Serialize_XML(XElement root)
        {
            base.Serialize_XML(root);

            // A null MAC is written as an empty attribute rather than left out.
            root.Add(new XAttribute(ROOT_ATTRIBUTE_MAC, MAC ?? ""));

            // With no configuration set, the IPv4 element is omitted entirely.
            if (IPv4 != null)
            {
                root.Add(IPv4.Serialize_XML());
            }
        }

        protected override void DeserializeDoc(XElement root)
        {
            base.DeserializeDoc(root);

            MAC = TsXmlHelpers.GetAttribute(root, ROOT_ATTRIBUTE_MAC).Value;
            IPv4 = IPV4.Deserialize(root);
        }
    }
}
