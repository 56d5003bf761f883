/*
 * Concrete NetLib type that overrides the three reporting hooks and the four connection members
 * declared abstract by the base, so an instance can be created and handed out wherever an
 * INetworking or INetCommander is expected.
 */
using System;

namespace BelsaNex.Networking
{
    /// <summary>
    /// The base is written as NetLib.NetLib because the class has the same name as its namespace,
    /// and a bare NetLib here would name the namespace.
    /// </summary>
    public class NetLibInstance : NetLib.NetLib
    {
        #region NetLib Overrides
        public override void FireError(string error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void FireInfo(string info)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void FireWarning(string warning)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion NetLib Overrides

        #region Public Interface


        public override void Close()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void Connect()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string GetResponse()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void SendCommand(string command)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion Public Interface

    }
}
