using System;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// One device's record in a .mlrdat or .mlrset file. Data holds the JSON of a list of
    /// DeviceDataDTO; Hash is the Base64 SHA-256 of Data, and EncryptedHash is the value the
    /// validation service checks. The Base values keep the user's edits made after recording.
    /// </summary>
    public class DeviceDTO
    {
        public string Data { get; set; }
        public string Hash { get; set; }
        public string EncryptedHash { get; set; }
        public string Notes { get; set; }
        public string ChangeLog { get; set; }
        public string OperatorIdRevised { get; set; }
        public string Process { get; set; }
        public string JointIdentifierBaseValue1 { get; set; }
        public string JointIdentifierBaseValue2 { get; set; }
        public string JointIdentifierBaseValue3 { get; set; }
        public string JointIdentifierBaseDesc1 { get; set; }
        public string JointIdentifierBaseDesc2 { get; set; }
        public string JointIdentifierBaseDesc3 { get; set; }
        public DynamicColumnConfigDTO DynamicColumnConfig { get; set; }
        public DateTime? HeatCycleStartTime { get; set; }
    }
}
