/*
 * Reply message carrying a status code, a details text and an optional MAC address as attributes
 * of the root XML element. Serialize_XML and DeserializeDoc both call the base first, so the
 * common message fields are handled before these attributes.
 */
using System;
using System.Xml.Linq;
using System.Windows.Forms;
using MitaRel.Common.Helpers;
using MitaRel.Common.Helpers.Xml;


namespace BelsaNex.TechPoint
{
    public class TpMsgReply : TpMsg
    {
        public const String ROOT_ATTRIBUTE_Reply = "reply";
        public TaLanlatoMsgReplyStatusCodes Reply
        {
            get;
            set;
        }

        public const String ROOT_ATTRIBUTE_Details = "details";
        public String Details
        {
            get;
            set;
        }

        public const String ROOT_ATTRIBUTE_MacAddress = "macAddr";
        public String MacAddress { get; set; }

        #region Contructors - Serializers - Etc.
        public TpMsgReply(TpMsg replyToMessage, TaLanlatoMsgReplyStatusCodes reply)
            : this(replyToMessage, reply, null)
        {
        }

        /// <summary>
        /// The reply takes the MessageID of the message it answers, so request and reply share one
        /// ID. A null replyToMessage throws NullReferenceException before the base constructor
        /// runs.
        /// </summary>
        public TpMsgReply(TpMsg replyToMessage, TaLanlatoMsgReplyStatusCodes reply, String details)
            : base(replyToMessage.MessageID)
        {
            this.Reply = reply;
            this.Details = details;
        }

        public TpMsgReply()
        {
        }

        public TpMsgReply(XDocument doc)
            : base(TpMsgTypeEnum.Reply, doc)
        {

        }

        protected override TpMsgTypeEnum GetMessageType()
        {
            return TpMsgTypeEnum.Reply;
        }

        protected override void DeserializeDoc(XElement root)
        {
            //Call base implementation first
            base.DeserializeDoc(root);

            String replyStatusString = root.GetAttribute(ROOT_ATTRIBUTE_Reply).Value;
            // Parsing ignores case, so the text written by Reply.ToString() and any case variant
            // of it map back to the same code. Text that names no enum member makes Enum.Parse
            // throw ArgumentException.
            this.Reply = (TaLanlatoMsgReplyStatusCodes)Enum.Parse(typeof(TaLanlatoMsgReplyStatusCodes),
                                                                replyStatusString, true);

            String details = root.GetAttribute(ROOT_ATTRIBUTE_Details).Value;
            this.Details = details;

            // The MAC attribute is optional. Attribute returns null when it is absent, and
            // MacAddress then keeps its current value, which is null on a new object.
            XAttribute macAddrAttr = root.Attribute(ROOT_ATTRIBUTE_MacAddress);
            if (macAddrAttr != null)
            {
                this.MacAddress = macAddrAttr.Value;
            }
        }

        protected override void Serialize_XML(XElement root)
        {
            //Call the base implementation first
            base.Serialize_XML(root);
            root.Add(new XAttribute(ROOT_ATTRIBUTE_Reply, this.Reply.ToString()));
            // A null Details is written as an empty string, so a round trip turns null into "".
            root.Add(new XAttribute(ROOT_ATTRIBUTE_Details, (this.Details == null ? "" : this.Details)));

            // macAddr is written only when set, which matches the optional read in DeserializeDoc.
            if (this.MacAddress != null)
            {
                root.Add(new XAttribute(ROOT_ATTRIBUTE_MacAddress, (this.MacAddress == null ? "" : this.MacAddress)));
            }
        }

        #endregion Contructors - Serializers - Etc.
    }
}
