using System;
using System.Runtime.Serialization;

namespace LormeZo.Core.Licensing
{
    /// <summary>What a licence token says, as LicenseToken reads it from the token's JSON part.</summary>
    [DataContract]
    internal sealed class TokenPayload
    {
        [DataMember(Name = "v")] public int Version { get; set; }
        [DataMember(Name = "kid")] public string KeyId { get; set; }
        [DataMember(Name = "machine")] public string Machine { get; set; }
        /// <summary>"pro" or "trial".</summary>
        [DataMember(Name = "type")] public string Type { get; set; }
        [DataMember(Name = "trial")] public bool IsTrial { get; set; }
        [DataMember(Name = "exp")] public DateTime? ExpiresUtc { get; set; }
        [DataMember(Name = "email")] public string Email { get; set; }
    }

    /// <summary>The plan this PC runs on, as the plan card and the upgrade dialog show it.</summary>
    public sealed class LicenseStatus
    {
        public Plan Plan { get; set; }
        public int TrialDaysLeft { get; set; }
        public bool TrialEnded { get; set; }
        public string Email { get; set; }

        internal bool SameAs(LicenseStatus o) =>
            o != null && o.Plan == Plan && o.TrialDaysLeft == TrialDaysLeft && o.TrialEnded == TrialEnded && o.Email == Email;
    }
}
