using BelsaNex.TechPoint;

namespace BelsaNex.WinForms.Dialogs
{
    /// <summary>
    /// Reads a TechPoint unit's reply to a command for the device dialogs.
    /// </summary>
    internal static class DeviceReply
    {
        /// <summary>
        /// Returns null when the unit answered OK, otherwise why the command failed.
        /// </summary>
        public static string GetFailureReason(TpMsg reply)
        {
            TpMsgReply msgReply = reply as TpMsgReply;
            if (msgReply == null)
                return "No reply from the device";
            if (msgReply.Reply != TaLanlatoMsgReplyStatusCodes.OK)
                return string.Format("{0}: {1}", msgReply.Reply, msgReply.Details);
            return null;
        }
    }
}
