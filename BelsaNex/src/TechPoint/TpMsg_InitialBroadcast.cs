/*
 * First message of the exchange, carrying a client's public key as a single attribute on the root
 * XML element. Serialize_XML writes it and DeserializeDoc reads it back, each after the base class
 * has handled the common fields.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using MitaRel.Common.Helpers;
using MitaRel.Common.Helpers.Xml;


namespace BelsaNex.TechPoint
{
    public class TpMsg_InitialBroadcast : TpMsg
    {
        #region Data Representation Related

        public const String ROOT_ATTRIBUTE_PublicKey = "publicKey";

        public TpMsg_InitialBroadcast(XDocument doc)
            : base(TpMsgTypeEnum.InitialBroadcast, doc)
        {

        }

        /// <summary>
        /// Sets only the key. The message type comes from GetMessageType, not from this
        /// constructor.
        /// </summary>
        public TpMsg_InitialBroadcast(String publicKey)
        {
            this.PublicKey = publicKey;
        }

        public TpMsg_InitialBroadcast()
        {
        }

        protected override TpMsgTypeEnum GetMessageType()
        {
            return TpMsgTypeEnum.InitialBroadcast;
        }

        /// <summary>
        /// This is a public Rsa Key from a client...
        /// </summary>
        public String PublicKey { get; set; }

        #region Overrides of TPMsg


        protected override void Serialize_XML(XElement root)
        {
            //Call the base implementation first
            base.Serialize_XML(root);
            // A null key is written as an empty string, so the attribute is always present for
            // DeserializeDoc to read.
            root.Add(new XAttribute(ROOT_ATTRIBUTE_PublicKey, (this.PublicKey == null ? "" : this.PublicKey)));

        }

        protected override void DeserializeDoc(XElement root)
        {
            //Call the base implementation first
            base.DeserializeDoc(root);

            //Deserialize my attributes now.

            String publicKey = root.GetAttribute(ROOT_ATTRIBUTE_PublicKey).Value;
            // After a round trip, a key that was null becomes "".
            this.PublicKey = publicKey;
        }

        #endregion
        #endregion
    }
}
