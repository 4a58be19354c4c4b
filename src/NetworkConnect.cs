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

    /// <summary>
    /// What a connect attempt gave; RakNetProxy.ConnectCallback maps the host's codes 0 to 4 onto
    /// the first five and any other code onto the last.
    /// </summary>
    public enum ConnectionAttemptResult
    {
        CONNECTION_ATTEMPT_STARTED,
        INVALID_PARAMETER,
        CANNOT_RESOLVE_DOMAIN_NAME,
        ALREADY_CONNECTED_TO_ENDPOINT,
        CONNECTION_ATTEMPT_ALREADY_IN_PROGRESS,
        SECURITY_INITIALIZATION_FAILED
    }

    [Serializable]
    public class SocketDescriptorJson
    {
        public ushort localPort;
        public string hostAddress;
    }
}
