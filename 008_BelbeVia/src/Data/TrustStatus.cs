/*
 * Lists the trust verdicts an analysed item can carry, each paired with a display string through
 * the StringValue attribute.
 */
using ElleRia.Utils;

namespace BelbeVia.Data
{
    public enum TrustStatus
    { 
        /// <summary>
        /// Members have no explicit numbers, so each takes its position and Unknown is the default;
        /// inserting or reordering members shifts every later value, which matters wherever the
        /// numbers are stored.
        /// </summary>
        [StringValue("Unknown")]
        Unknown,
        
        [StringValue("Ignored")]
        Ignored,
        
        [StringValue("No Digital Signature Available")]
        NoDigSigAvailable,
        
        [StringValue("Digitally Signed and Verified")]
        DigitallySignedAndVerified,
        
        [StringValue("Implicitly Trusted")]
        ImplicitlyTrusted,
        
        [StringValue("User Trusted")]
        UserTrusted,
        
        [StringValue("Positive Factor")]
        PositiveFactor,
        
        [StringValue("Trusted")]
        Trusted,
        
        [StringValue("Untrusted")]
        Untrusted,
        
        [StringValue("User Untrusted")]
        UserUnTrusted,
        
        [StringValue("Injected")]
        Injected,
        
        [StringValue("Negative Factor")]
        NegativeFactor,
        /// <summary>
        /// From here names switch to upper case with underscores, while their display strings stay
        /// in title case.
        /// </summary>
        [StringValue("Known Bad")]
        KNOWN_BAD,
        [StringValue("Known Good")]
        KNOWN_GOOD,
        [StringValue("Unknown Bad")]
        UNKNOWN_BAD,
        [StringValue("Unknown Good")]
        UNKNOWN_GOOD,
        [StringValue("Whitelist Bad")]
        WHITELIST_BAD,
        [StringValue("Whitelist Good")]
        WHITELIST_GOOD,
        [StringValue("Whitelist Unknown")]
        WHITELIST_UNKNOWN,
        [StringValue("Reputation")]
        REPUTATION,
        [StringValue("Suspicious")]
        SUSPICIOUS
    }
}
