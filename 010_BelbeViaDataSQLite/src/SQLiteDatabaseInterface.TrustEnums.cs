/*
 * Nested enums of the database interface class: a three-state trust status for hooks, one for
 * drivers, and a private device-type enum. Each trust enum declares Unknown first, so it has value
 * 0 and is what an unset field holds.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Data.Common;
using log4net;

using BelbeVia.Core;
using BelbeVia.Core.Utilities;
using System.Windows;

namespace BelbeVia.Data.SQLite
{
    #region SQLiteDatabaseInterface

    public partial class SQLiteDatabaseInterface : IDatabaseInterface, INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        #region Enums

        public enum HookTrustStatus
        {
            Unknown,
            DigitallySignedAndVerified,
            Untrusted
        }
        
        public enum DriverTrustStatus
        {
            Unknown,
            DigitallySignedAndVerified,
            Untrusted
        }

        enum DeviceType
        {
            UNK,
            DEV,
            DRV,
            ATT
        }
        #endregion
    }

    #endregion
}
