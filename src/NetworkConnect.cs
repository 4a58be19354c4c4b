using System;

namespace IXBERO
{
    /// <summary>
    /// These are plain serialisable fields, so JsonUtility can read and write this class.
    /// </summary>
    [Serializable]
    public class ConnectParams
    {
        public string address;
        public ushort remotePort;
        public SocketDescriptorJson des;
        public short socketFamily;
        public bool occasionalPing;
        public bool allowConnectionResponseIPMigration;

        public uint maxConnections;
        public uint socketDescriptorCount;

        /// <summary>
        /// The declared length and the password string are stored separately, and nothing here
        /// checks that they match.
        /// </summary>
        public string passwordData;
        public int passwordDataLength;
    }

    [Serializable]
    public class SocketDescriptorJson
    {
        public ushort localPort;
        public string hostAddress;
    }
}
