using System.Linq;
using BelsaNex;

namespace BelsaNex.TechPoint
{
    /// <summary>
    /// First byte of a TechPoint message selecting how the rest is read; 0x00 is reserved as
    /// invalid so an unset header is caught.
    /// </summary>
    public enum TpMsgTypeEnum
    {
        /// <summary>
        /// Invalid value. Do not use.
        /// </summary>
        Base = 0x00,

        /// <summary>
        /// A simple request or notification message.
        /// For example Ping, Error, Disconnect
        /// </summary>
        SimpleMessage = 0x01,

        /// <summary>
        /// A reply to any message, except InitialBroadcast
        /// </summary>
        Reply = 0x02,

        /// <summary>
        /// A broadcast ping requesting any TP server to respond
        /// </summary>
        InitialBroadcast = 0x03,

        /// <summary>
        /// The response to InitialBroadcast, giving the server IP and Port
        /// </summary>
        InitialBroadcastResponse = 0x04,
                
        /// <summary>
        /// Sent by TAnet to server in order to change server's IP address, port, mask or gateway
        /// </summary>
        ChangeIpConfig = 0x05,
    };

    /// <summary>
    /// Subtype carried by SimpleMessage; values are four-byte codes, so Ping is zero and must not
    /// be confused with an unset field.
    /// </summary>
    public enum TpMsg_SimpleMessageEnum
    {
        /// <summary>Request a response from either server or client</summary>
        Ping = 0x00000000,

        /// <summary>Notify peer, that we are disconnecting</summary>
        Disconnect = 0x00000001,

        /// <summary>Notify peer, that we have experienced an error</summary>
        Error = 0x00000002,

        /// <summary>
        /// TAnet request the server to restart its service.
        /// </summary>
        Restart = 0x00000003
    }


    /// <summary>
    /// Status code placed in a Reply; zero means success, so a zeroed reply reads as OK.
    /// </summary>
    public enum TaLanlatoMsgReplyStatusCodes
    {
        OK = 0x00,
        Error = 0x01,
        NotImplemented = 0x02
    };

}
