using System;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using MitaRel.Common.Helpers.Xml;

namespace BelsaNex.TechPoint
{
    /// <summary>
    /// Base of every TechPoint message. On the wire a message is one byte of TpMsgTypeEnum
    /// followed by UTF-8 XML whose root element is named after that type and carries the
    /// message's own attributes.
    /// </summary>
    public abstract class TpMsg
    {
        public const String ROOT_ATTRIBUTE_MessageID = "id";
        public const String ROOT_ATTRIBUTE_ReplyToMessageID = "replyTo";

        // Seeded from the clock so that IDs of separate runs and peers do not repeat.
        private static long _lastMessageID = DateTime.UtcNow.Ticks;

        public long MessageID { get; private set; }
        public long? ReplyToMessageID { get; private set; }

        #region Contructors - Serializers - Etc.
        protected TpMsg()
            : this((long?)null)
        {
        }

        protected TpMsg(long? replyToMessageID)
        {
            MessageID = Interlocked.Increment(ref _lastMessageID);
            ReplyToMessageID = replyToMessageID;
        }

        /// <summary>
        /// Reads a received document; its root must be named after the given type.
        /// </summary>
        protected TpMsg(TpMsgTypeEnum type, XDocument doc)
        {
            if (doc.Root == null || doc.Root.Name.LocalName != type.ToString())
                throw new TaPacketSerializationException(String.Format("Message document is not of type {0}", type));

            DeserializeDoc(doc.Root);
        }

        protected abstract TpMsgTypeEnum GetMessageType();

        protected virtual void Serialize_XML(XElement root)
        {
            root.Add(new XAttribute(ROOT_ATTRIBUTE_MessageID, MessageID));
            if (ReplyToMessageID != null)
            {
                root.Add(new XAttribute(ROOT_ATTRIBUTE_ReplyToMessageID, ReplyToMessageID.Value));
            }
        }

        protected virtual void DeserializeDoc(XElement root)
        {
            MessageID = long.Parse(root.GetAttribute(ROOT_ATTRIBUTE_MessageID).Value);

            XAttribute replyTo = root.Attribute(ROOT_ATTRIBUTE_ReplyToMessageID);
            ReplyToMessageID = (replyTo == null) ? (long?)null : long.Parse(replyTo.Value);
        }

        public byte[] Serialize_Bytes()
        {
            XElement root = new XElement(GetMessageType().ToString());
            Serialize_XML(root);

            byte[] xml = Encoding.UTF8.GetBytes(new XDocument(root).ToString(SaveOptions.DisableFormatting));
            byte[] bytes = new byte[xml.Length + 1];
            bytes[0] = (byte)GetMessageType();
            Buffer.BlockCopy(xml, 0, bytes, 1, xml.Length);
            return bytes;
        }

        /// <summary>
        /// Builds the message class that the first byte names from the XML that follows it.
        /// </summary>
        public static TpMsg Deserialize(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 2)
                throw new TaPacketSerializationException("Message is empty");

            XDocument doc = XDocument.Parse(Encoding.UTF8.GetString(bytes, 1, bytes.Length - 1));
            switch ((TpMsgTypeEnum)bytes[0])
            {
                case TpMsgTypeEnum.SimpleMessage:
                    return new TpMsg_SimpleMessage(doc);
                case TpMsgTypeEnum.Reply:
                    return new TpMsgReply(doc);
                case TpMsgTypeEnum.InitialBroadcast:
                    return new TpMsg_InitialBroadcast(doc);
                case TpMsgTypeEnum.InitialBroadcastResponse:
                    return new TpMsg_InitialBroadcastResponse(doc);
                case TpMsgTypeEnum.ChangeIpConfig:
                    return new TpMsg_ChangeIpConfig(doc);
                default:
                    throw new TaPacketSerializationException(String.Format("Unknown message type ({0})", bytes[0]));
            }
        }
        #endregion Contructors - Serializers - Etc.
    }
}
