/*
 * Holds a computer's OS description, host and domain names and primary IP address as plain
 * settable properties with no validation. OsFullString combines the OS string and bitness each
 * time it is read, and the nested IpInfo pairs an address with its subnet mask.
 */
using System;
using BelbeVia.Data;

namespace BelbeVia
{
    /// <summary>
    /// A BelbeVia representation of a computer system's basic identifying information.
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Stays false until a caller sets Initialized, because nothing in this class changes it.
        /// </summary>
        private bool initialized = false;

        private String osString;
        private String osBitness;   //32/64 Bit windows

        private String hostName;
        private String domainName;

        private IpInfo primaryIP;

        public bool Initialized
        {
            get { return initialized; }
            set { initialized = value; }
        }

        public String OsString
        {
            get { return osString; }
            set { osString = value; }
        }

        public String OsBitness
        {
            get { return osBitness; }
            set { osBitness = value; }
        }

        public String OsFullString
        {
            // For example, "Windows 10" and "64 Bit" give "Windows 10 (64 Bit)"; null parts
            // concatenate as empty, so an unset object yields " ()".
            get { return  osString + " (" + osBitness + ")"; }
        }

        public String HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }

        public String DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        public IpInfo PrimaryIP
        {
            get { return primaryIP; }
            set { primaryIP = value; }
        }

        public class IpInfo
        {
            String ipAddress;
            String subnetMask;

            public String IpAddress
            {
                get { return ipAddress; }
                set { ipAddress = value; }
            }

            public String SubnetMask
            {
                get { return subnetMask; }
                set { subnetMask = value; }
            }

            public override string ToString()
            {
                // Prints the address followed by the mask in parentheses, and String.Format writes
                // a null field as empty text.
                return String.Format("{0} ({1})", ipAddress, subnetMask);
            }

        }
    }
}
