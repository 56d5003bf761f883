/*
 * Carries one named message plus an optional string value, on top of the TpMsg_Auth base.
 * Serialize_XML writes the message name and the value as two attributes on the root, after the
 * base has written its own content. DeserializeDoc reads them back in the same order, after base
 * deserialization. The name is written with the enum's ToString and parsed back without regard to
 * case.
 */
using MitaRel.Common.Helpers.Xml;
using System.Xml.Linq;

namespace BelsaNex.TechPoint
{
    public class TpMsg_SimpleMessage : TpMsg_Auth
    {
        public const string ROOT_ATTRIBUTE_Message = "message";
        public const string ROOT_ATTRIBUTE_Value = "value";

        /// <summary>
        /// Constructor for an incoming document: it passes the SimpleMessage type and the document
        /// to the base.
        /// </summary>
        public TpMsg_SimpleMessage(XDocument doc)
            : base(TpMsgTypeEnum.SimpleMessage, doc)
        {

        }
        /// <summary>
        /// With no arguments the message is Ping, with no reply-to ID and a null value.
        /// </summary>
        public TpMsg_SimpleMessage() : this(null, TpMsg_SimpleMessageEnum.Ping, null) { }
        public TpMsg_SimpleMessage(TpMsg_SimpleMessageEnum message) : this(null, message, null) { }
        public TpMsg_SimpleMessage(TpMsg_SimpleMessageEnum message, string value) : this(null, message, value) { }
        public TpMsg_SimpleMessage(long? replyToMessageID, TpMsg_SimpleMessageEnum message, string value)
            : base(replyToMessageID)
        {
            Message = message;
            Value = value;
        }

        protected override TpMsgTypeEnum GetMessageType() { return TpMsgTypeEnum.SimpleMessage; }

        public TpMsg_SimpleMessageEnum Message { get; set; }

        public string Value { get; set; }

        protected override void Serialize_XML(XElement root)
        {
            base.Serialize_XML(root);
            root.Add(new XAttribute(ROOT_ATTRIBUTE_Message, Message.ToString()));
            // A null Value is written as an empty string, so the value attribute is always
            // present.
            root.Add(new XAttribute(ROOT_ATTRIBUTE_Value, Value ?? ""));
        }

        protected override void DeserializeDoc(XElement root)
        {
            base.DeserializeDoc(root);
            var messageStr = MitaRel.Common.Helpers.Xml.TsXmlHelpers.GetAttribute(root, ROOT_ATTRIBUTE_Message).Value;
            // Enum.Parse throws ArgumentException if the attribute text names no member of
            // TpMsg_SimpleMessageEnum.
            Message = (TpMsg_SimpleMessageEnum)System.Enum.Parse(typeof(TpMsg_SimpleMessageEnum), messageStr, true);
            Value = MitaRel.Common.Helpers.Xml.TsXmlHelpers.GetAttribute(root, ROOT_ATTRIBUTE_Value).Value;
        }
    }
}
