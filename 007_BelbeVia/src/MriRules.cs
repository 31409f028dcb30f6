/*
 * Defines the XML-serializable rule kinds that derive from MriRule, each carrying the values one
 * rule needs: handle strings, an import list, a process paired with an expected user, path or
 * argument (single or as a list), a signer, or an ignored section. Every property setter compares
 * the new value with the stored one and, only when they differ, calls OnPropertyChanging, assigns
 * the field, then calls OnPropertyChanged. Each Equals override casts the other object to its own
 * type, requires base.Equals and compares its own properties, and the list-valued rules compare
 * their lists as sets of strings. Every GetHashCode returns the base hash unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace BelbeVia
{
    /// <summary>
    /// Carries four independent strings; nothing here checks SuspiciousHandleRegex as a pattern or
    /// ties the fields together, so any combination, nulls included, is stored as given.
    /// </summary>
    public class SuspiciousHandleRule : MriRule
    {
        private string suspiciousHandleName;
        /// <summary>
        /// XmlElement fixes the child element name, so renaming the C# property keeps the XML
        /// format, but changing the attribute argument stops existing files from filling this
        /// property.
        /// </summary>
        [XmlElement("SuspiciousHandleName")]
        public string SuspiciousHandleName
        {
            get
            {
                return this.suspiciousHandleName;
            }
            set
            {
                // Strings compare by value here, so assigning text equal to the current one calls
                // neither notifier; OnPropertyChanging runs while the old value is still stored
                // and OnPropertyChanged once the new one is, and every setter below follows this
                // order.
                if (value != this.suspiciousHandleName)
                {
                    this.OnPropertyChanging("SuspiciousHandleName");
                    this.suspiciousHandleName = value;
                    this.OnPropertyChanged("SuspiciousHandleName");
                }
            }
        }
        private string suspiciousHandleRegex;
        [XmlElement("SuspiciousHandleRegex")]
        public string SuspiciousHandleRegex
        {
            get
            {
                return this.suspiciousHandleRegex;
            }
            set
            {
                if (value != this.suspiciousHandleRegex)
                {
                    this.OnPropertyChanging("SuspiciousHandleRegex");
                    this.suspiciousHandleRegex = value;
                    this.OnPropertyChanged("SuspiciousHandleRegex");
                }
            }
        }

        private string suspiciousHandleType;
        [XmlElement("SuspiciousHandleType")]
        public string SuspiciousHandleType
        {
            get
            {
                return this.suspiciousHandleType;
            }
            set
            {
                if (value != this.suspiciousHandleType)
                {
                    this.OnPropertyChanging("SuspiciousHandleType");
                    this.suspiciousHandleType = value;
                    this.OnPropertyChanged("SuspiciousHandleType");
                }
            }
        }

        private string process;
        [XmlElement("Process")]
        public string Process
        {
            get
            {
                return this.process;
            }
            set
            {
                if (value != this.process)
                {
                    this.OnPropertyChanging("Process");
                    this.process = value;
                    this.OnPropertyChanged("Process");
                }
            }
        }

        #region Overrides
        /// <summary>
        /// The as-cast yields null both for a null argument and for an object of another type, so
        /// either case returns false before base.Equals is reached.
        /// </summary>
        public override bool Equals(object obj)
        {
            var compareMe = obj as SuspiciousHandleRule;
            if (compareMe == null) return false;
            // base.Equals runs first and && stops at the first false; the string comparisons are
            // ordinal and case-sensitive, and two nulls count as equal, so a rule with Process
            // null matches only another with Process null, not one with any text.
            return base.Equals(obj) 
                && (this.SuspiciousHandleName == compareMe.SuspiciousHandleName)
                && (this.SuspiciousHandleRegex == compareMe.SuspiciousHandleRegex)
                && (this.SuspiciousHandleType == compareMe.SuspiciousHandleType)
                && (this.Process == compareMe.Process);
        }

        /// <summary>
        /// Only the base hash is returned; the four properties compared in Equals are not mixed
        /// into it.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion

    }

    /// <summary>
    /// Holds a list of import names; Equals compares the lists as sets, so neither element order
    /// nor repeats affect equality.
    /// </summary>
    public class SuspiciousImportPackageRule : MriRule
    {
        /// <summary>
        /// Starts as an empty list, unlike the list fields of the plural process rules, which start
        /// null; reading XML that has no SuspiciousImports element leaves this empty list in place.
        /// </summary>
        private List<string> suspiciousImports = new List<string>();

        [XmlArray("SuspiciousImports")]
        [XmlArrayItem("SuspiciousImport")]
        public List<string> SuspiciousImports
        {
            get
            {
                return this.suspiciousImports;
            }
            set
            {
                // For a List, != compares references, so assigning a new list with the same items
                // still calls both notifiers, while adding to or removing from the list returned
                // by the getter calls neither.
                if (value != this.suspiciousImports)
                {
                    this.OnPropertyChanging("SuspiciousImports");
                    this.suspiciousImports = value;
                    this.OnPropertyChanged("SuspiciousImports");
                }
            }
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            var compareMe = obj as SuspiciousImportPackageRule;
            // A null list on the other rule makes the rules unequal before the loops read from it.
            if (compareMe == null || compareMe.SuspiciousImports == null) return false;
#pragma warning disable 219
            // The two loops check that every item of each list appears in the other, so
            // ["a","a","b"] equals ["b","a"], but ["a"] does not equal ["a","c"] because the
            // second loop finds "c" missing; Contains uses ordinal, case-sensitive equality and
            // scans the whole list each time, so the cost grows with the product of the two
            // lengths.
            foreach (var item in this.SuspiciousImports)
            {
                if (!compareMe.SuspiciousImports.Contains(item)) return false;
            }
            foreach (var item in compareMe.SuspiciousImports)
            {
                if (!this.SuspiciousImports.Contains(item)) return false;
            }
#pragma warning restore 219
            // base.Equals is consulted only after the list contents have matched.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion
    }

    /// <summary>
    /// Pairs one ProcessName with one ExpectedUser; two such rules are equal only when base.Equals
    /// holds and both strings match exactly.
    /// </summary>
    public class ExpectedUserForProcessRule : MriRule
    {
        private string processName;
        [XmlElement("ProcessName")]
        public string ProcessName
        {
            get
            {
                return this.processName;
            }
            set
            {
                if (value != this.processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    this.processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        private string expectedUser;
        [XmlElement("ExpectedUser")]
        public string ExpectedUser
        {
            get
            {
                return this.expectedUser;
            }
            set
            {
                if (value != this.expectedUser)
                {
                    this.OnPropertyChanging("ExpectedUser");
                    this.expectedUser = value;
                    this.OnPropertyChanged("ExpectedUser");
                }
            }
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            var compareMe = obj as ExpectedUserForProcessRule;
            if (compareMe == null) return false;
            return base.Equals(obj)
                && (this.ProcessName == compareMe.ProcessName)
                && (this.ExpectedUser == compareMe.ExpectedUser);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion
    }

    /// <summary>
    /// Same shape as ExpectedUserForProcessRule with ExpectedPath in place of the user; paths
    /// compare as plain ordinal strings, so a difference in case or in separator characters makes
    /// two rules unequal.
    /// </summary>
    public class ExpectedPathForProcessRule : MriRule
    {
        private string processName;
        [XmlElement("ProcessName")]
        public string ProcessName
        {
            get
            {
                return this.processName;
            }
            set
            {
                if (value != this.processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    this.processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        private string expectedPath;
        [XmlElement("ExpectedPath")]
        public string ExpectedPath
        {
            get
            {
                return this.expectedPath;
            }
            set
            {
                if (value != this.expectedPath)
                {
                    this.OnPropertyChanging("ExpectedPath");
                    this.expectedPath = value;
                    this.OnPropertyChanged("ExpectedPath");
                }
            }
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            var compareMe = obj as ExpectedPathForProcessRule;
            if (compareMe == null) return false;
            return base.Equals(obj)
                && (this.ProcessName == compareMe.ProcessName)
                && (this.ExpectedPath == compareMe.ExpectedPath);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion
    }

    /// <summary>
    /// Same shape again with a single ExpectedArgument string, which must match as a whole, case
    /// included, for equality.
    /// </summary>
    public class ExpectedArgumentForProcessRule : MriRule
    {
        private string processName;
        [XmlElement("ProcessName")]
        public string ProcessName
        {
            get
            {
                return this.processName;
            }
            set
            {
                if (value != this.processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    this.processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        private string expectedArgument;
        [XmlElement("ExpectedArgument")]
        public string ExpectedArgument
        {
            get
            {
                return this.expectedArgument;
            }
            set
            {
                if (value != this.expectedArgument)
                {
                    this.OnPropertyChanging("ExpectedArgument");
                    this.expectedArgument = value;
                    this.OnPropertyChanged("ExpectedArgument");
                }
            }
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            var compareMe = obj as ExpectedArgumentForProcessRule;
            if (compareMe == null) return false;
            return base.Equals(obj)
                && (this.ProcessName == compareMe.ProcessName)
                && (this.ExpectedArgument == compareMe.ExpectedArgument);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion
    }

    /// <summary>
    /// Carries one TrustedSigner string; equality needs base.Equals and an exact, case-sensitive
    /// match of that string.
    /// </summary>
    public class TrustedSignerRule : MriRule
    {
        private string trustedSigner;
        [XmlElement("TrustedSigner")]
        public string TrustedSigner
        {
            get
            {
                return this.trustedSigner;
            }
            set
            {
                if (value != this.trustedSigner)
                {
                    this.OnPropertyChanging("TrustedSigner");
                    this.trustedSigner = value;
                    this.OnPropertyChanged("TrustedSigner");
                }
            }
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            var compareMe = obj as TrustedSignerRule;
            if (compareMe == null) return false;
            return base.Equals(obj)
                && (this.TrustedSigner == compareMe.TrustedSigner);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion
    }

    /// <summary>
    /// Pairs the IgnoredSection text with an IsRegex flag; nothing in this class interprets the
    /// text, so whether it is read as a pattern depends on the code that consumes the rule.
    /// </summary>
    public class IgnoredSectionRule : MriRule
    {
        private bool isRegex;
        [XmlElement("IsRegex")]
        public bool IsRegex
        {
            get
            {
                return this.isRegex;
            }
            set
            {
                if (value != this.isRegex)
                {
                    this.OnPropertyChanging("IsRegex");
                    this.isRegex = value;
                    this.OnPropertyChanged("IsRegex");
                }
            }
        }

        private string ignoredSection;
        [XmlElement("IgnoredSection")]
        public string IgnoredSection
        {
            get
            {
                return this.ignoredSection;
            }
            set
            {
                if (value != this.ignoredSection)
                {
                    this.OnPropertyChanging("IgnoredSection");
                    this.ignoredSection = value;
                    this.OnPropertyChanged("IgnoredSection");
                }
            }
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            var compareMe = obj as IgnoredSectionRule;
            if (compareMe == null) return false;
            // Two rules with the same IgnoredSection text but different IsRegex values are
            // unequal.
            return base.Equals(obj)
                && (this.IsRegex == compareMe.IsRegex)
                && (this.IgnoredSection == compareMe.IgnoredSection);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion
    }

    /// <summary>
    /// Like ExpectedUserForProcessRule but with a list of users; Equals treats that list as a set
    /// and also requires equal ProcessName and base.Equals.
    /// </summary>
    public class ExpectedUsersForProcessRule : MriRule
    {
        private string processName;
        [XmlElement("ProcessName")]
        public string ProcessName
        {
            get
            {
                return this.processName;
            }
            set
            {
                if (value != this.processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    this.processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        /// <summary>
        /// Starts null, so a freshly constructed rule has no user list until one is assigned.
        /// </summary>
        private List<string> expectedUsers;
        /// <summary>
        /// Serialized as an ExpectedUsers element holding one ExpectedUser child per entry, in list
        /// order.
        /// </summary>
        [XmlArray("ExpectedUsers")]
        [XmlArrayItem("ExpectedUser")]
        public List<string> ExpectedUsers
        {
            get
            {
                return this.expectedUsers;
            }
            set
            {
                if (value != this.expectedUsers)
                {
                    this.OnPropertyChanging("ExpectedUsers");
                    this.expectedUsers = value;
                    this.OnPropertyChanged("ExpectedUsers");
                }
            }
        }



        #region Overrides
        public override bool Equals(object obj)
        {
            var compareMe = obj as ExpectedUsersForProcessRule;
            // Checked before the null tests so that a rule whose list is null still equals itself;
            // without it such a rule would be unequal to its own reference.
            if (ReferenceEquals(this, obj)) return true;
            // Otherwise, if either list is null the rules are unequal, even to a rule with identical content.
            // Two empty lists pass the loops and fall through to the name and base checks.
            if (compareMe == null || compareMe.ExpectedUsers == null || this.ExpectedUsers == null) return false;
#pragma warning disable 219
            // Mutual containment: ["u1","u2"] and ["u2","u1","u1"] match, while ["u1"] against
            // ["u1","u2"] fails in the second loop on "u2".
            foreach (var item in this.ExpectedUsers)
            {
                if (!compareMe.ExpectedUsers.Contains(item)) return false;
            }
            foreach (var item in compareMe.ExpectedUsers)
            {
                if (!this.ExpectedUsers.Contains(item)) return false;
            }
#pragma warning restore 219
            // ProcessName and base.Equals are checked only after the user sets match.
            return base.Equals(obj) && (this.ProcessName == compareMe.ProcessName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion
    }

    /// <summary>
    /// Like ExpectedUsersForProcessRule, but its list holds paths.
    /// </summary>
    public class ExpectedPathsForProcessRule : MriRule
    {
        private string processName;
        [XmlElement("ProcessName")]
        public string ProcessName
        {
            get
            {
                return this.processName;
            }
            set
            {
                if (value != this.processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    this.processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        /// <summary>
        /// This starts null. A rule must have a list assigned before it can equal another rule.
        /// </summary>
        private List<string> expectedPaths;
        /// <summary>
        /// Serialized as an ExpectedPaths element with one ExpectedPath child per entry.
        /// </summary>
        [XmlArray("ExpectedPaths")]
        [XmlArrayItem("ExpectedPath")]
        public List<string> ExpectedPaths
        {
            get
            {
                return this.expectedPaths;
            }
            set
            {
                if (value != this.expectedPaths)
                {
                    this.OnPropertyChanging("ExpectedPaths");
                    this.expectedPaths = value;
                    this.OnPropertyChanged("ExpectedPaths");
                }
            }
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            var compareMe = obj as ExpectedPathsForProcessRule;
            if (ReferenceEquals(this, obj)) return true;
            // Otherwise, if either list is null the rules are unequal. This keeps the loops from
            // dereferencing null.
            if (compareMe == null || compareMe.ExpectedPaths == null || this.ExpectedPaths == null) return false;
#pragma warning disable 219
            // Order and repeats are ignored, so ["p","q"] equals ["q","p","p"]; matching is
            // ordinal and case-sensitive, so "P" and "p" count as different entries.
            foreach (var item in this.ExpectedPaths)
            {
                if (!compareMe.ExpectedPaths.Contains(item)) return false;
            }
            foreach (var item in compareMe.ExpectedPaths)
            {
                if (!this.ExpectedPaths.Contains(item)) return false;
            }
#pragma warning restore 219
            // ProcessName is compared ordinally too, only after the path sets match.
            return base.Equals(obj) && (this.ProcessName == compareMe.ProcessName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion
    }

    /// <summary>
    /// Same structure with a list of argument strings; each entry is compared as a whole string,
    /// not split into tokens.
    /// </summary>
    public class ExpectedArgumentsForProcessRule : MriRule
    {
        private string processName;
        [XmlElement("ProcessName")]
        public string ProcessName
        {
            get
            {
                return this.processName;
            }
            set
            {
                if (value != this.processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    this.processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        private List<string> expectedArguments;
        /// <summary>
        /// Like the other plural rules' lists, this field starts null; it serializes as
        /// ExpectedArguments with one ExpectedArgument child per entry.
        /// </summary>
        [XmlArray("ExpectedArguments")]
        [XmlArrayItem("ExpectedArgument")]
        public List<string> ExpectedArguments
        {
            get
            {
                return this.expectedArguments;
            }
            set
            {
                if (value != this.expectedArguments)
                {
                    this.OnPropertyChanging("ExpectedArguments");
                    this.expectedArguments = value;
                    this.OnPropertyChanged("ExpectedArguments");
                }
            }
        }

        #region Overrides
        public override bool Equals(object obj)
        {
            var compareMe = obj as ExpectedArgumentsForProcessRule;
            // Checked first so a rule with a null ExpectedArguments list still equals itself.
            if (ReferenceEquals(this, obj)) return true;
            // Otherwise, if either list is null the rules are unequal.
            if (compareMe == null || compareMe.ExpectedArguments == null || this.ExpectedArguments == null) return false;
#pragma warning disable 219
            // Each entry counts once however often it appears: ["-a","-a"] equals ["-a"], and
            // ["-a","-b"] equals ["-b","-a"].
            foreach (var item in this.ExpectedArguments)
            {
                if (!compareMe.ExpectedArguments.Contains(item)) return false;
            }
            foreach (var item in compareMe.ExpectedArguments)
            {
                if (!this.ExpectedArguments.Contains(item)) return false;
            }
#pragma warning restore 219
            // base.Equals and ProcessName are reached only after both containment loops pass.
            return base.Equals(obj) && (this.ProcessName == compareMe.ProcessName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
        #endregion
    }
}
