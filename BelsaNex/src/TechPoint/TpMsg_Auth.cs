using System;
using System.Xml.Linq;
using MitaRel.Common.Helpers.Xml;

namespace BelsaNex.TechPoint
{
    /// <summary>
    /// Base of the commands that change a unit: they carry the unit's password, which the unit
    /// checks before acting.
    /// </summary>
    public abstract class TpMsg_Auth : TpMsg
    {
        public const String ROOT_ATTRIBUTE_Password = "password";

        public String Password { get; set; }

        protected TpMsg_Auth()
        {
        }

        protected TpMsg_Auth(long? replyToMessageID)
            : base(replyToMessageID)
        {
        }

        protected TpMsg_Auth(TpMsgTypeEnum type, XDocument doc)
            : base(type, doc)
        {
        }

        protected override void Serialize_XML(XElement root)
        {
            base.Serialize_XML(root);
            root.Add(new XAttribute(ROOT_ATTRIBUTE_Password, Password ?? ""));
        }

        protected override void DeserializeDoc(XElement root)
        {
            base.DeserializeDoc(root);
            Password = root.GetAttribute(ROOT_ATTRIBUTE_Password).Value;
        }
    }
}
