/*
 * Contracts for sending text commands, reading replies, and opening or closing a connection.
 */
namespace NetLib
{
    public interface INetCommander
    {
        void SendCommand(string command);
        string GetResponse();
    }
    public interface INetworking : INetCommander
    {
        void Connect();
        void Close();
    }
}
