using System;
using System.Collections.Generic;
using System.Security;
#if WINDOWS_BUILD
using Microsoft.Win32;
#endif
using log4net;
using BelbeVia.Data;
using BelbeVia;
using System.Data.SQLite;
using System.Security.Cryptography;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : IDatabaseInterface
    {
        #region InsertDriverfunctions
        public long InsertDriver(string drivername = null,
            string md5sum = null,
            string sha1sum = null,
            string sha256sum = null,
            bool? signatureexists = null,
            bool? signatureverified = null,
            string signaturedescription = null,
            string certificateissuer = null,
            string certificatesubject = null,
            long? driverinit = null,
            long? driverobjectaddress = null,
            long? driverstartio = null,
            long? driverunload = null,
            long? imagebase = null,
            long? imagesize = null,
            long? irpmjcleanup = null,
            long? irpmjclose = null,
            long? irpmjcreate = null,
            long? irpmjcreatemailslot = null,
            long? irpmjcreatenamedpipe = null,
            long? irpmjdevicechange = null,
            long? irpmjdevicecontrol = null,
            long? irpmjdirectorycontrol = null,
            long? irpmjfilesystemcontrol = null,
            long? irpmjflushbuffers = null,
            long? irpmjinternaldevicecontrol = null,
            long? irpmjlockcontrol = null,
            long? irpmjpnp = null,
            long? irpmjpower = null,
            long? irpmjqueryinformation = null,
            long? irpmjqueryquota = null,
            long? irpmjquerysecurity = null,
            long? irpmjqueryvolumeinformation = null,
            long? irpmjread = null,
            long? irpmjsetea = null,
            long? irpmjsetinformation = null,
            long? irpmjsetquota = null,
            long? irpmjsetsecurity = null,
            long? irpmjsetvolumeinformation = null,
            long? irpmjshutdown = null,
            long? irpmjsystemcontrol = null,
            long? irpmjwrite = null,
            long? irpmjqueryea = null,
            string driverinitdisplay = null,
            string driverobjectaddressdisplay = null,
            string driverstartiodisplay = null,
            string driverunloaddisplay = null,
            string imagebasedisplay = null,
            string imagesizedisplay = null,
            string irpmjcleanupdisplay = null,
            string irpmjclosedisplay = null,
            string irpmjcreatedisplay = null,
            string irpmjcreatemailslotdisplay = null,
            string irpmjcreatenamedpipedisplay = null,
            string irpmjdevicechangedisplay = null,
            string irpmjdevicecontroldisplay = null,
            string irpmjdirectorycontroldisplay = null,
            string irpmjfilesystemcontroldisplay = null,
            string irpmjflushbuffersdisplay = null,
            string irpmjinternaldevicecontroldisplay = null,
            string irpmjlockcontroldisplay = null,
            string irpmjpnpdisplay = null,
            string irpmjpowerdisplay = null,
            string irpmjqueryinformationdisplay = null,
            string irpmjqueryquotadisplay = null,
            string irpmjquerysecuritydisplay = null,
            string irpmjqueryvolumeinformationdisplay = null,
            string irpmjreaddisplay = null,
            string irpmjseteadisplay = null,
            string irpmjsetinformationdisplay = null,
            string irpmjsetquotadisplay = null,
            string irpmjsetsecuritydisplay = null,
            string irpmjsetvolumeinformationdisplay = null,
            string irpmjshutdowndisplay = null,
            string irpmjsystemcontroldisplay = null,
            string irpmjwritedisplay = null,
            string irpmjqueryeadisplay = null)
        {

            InsertDriversCommand.Parameters["@id"].Value = ++CurrentDriversID;
            InsertDriversCommand.Parameters["@drivername"].Value = drivername;
            InsertDriversCommand.Parameters["@md5"].Value = md5sum;
            InsertDriversCommand.Parameters["@sha1"].Value = sha1sum;
            InsertDriversCommand.Parameters["@sha256"].Value = sha256sum;
            InsertDriversCommand.Parameters["@ismd5inwhitelist"].Value = false; // So the default value for this one.
            InsertDriversCommand.Parameters["@signatureexists"].Value = signatureexists;
            InsertDriversCommand.Parameters["@signatureverified"].Value = signatureverified;
            InsertDriversCommand.Parameters["@signaturedescription"].Value = signaturedescription;
            InsertDriversCommand.Parameters["@certificateissuer"].Value = certificateissuer;
            InsertDriversCommand.Parameters["@certificatesubject"].Value = certificatesubject;
            InsertDriversCommand.Parameters["@driverinit"].Value = driverinit;
            InsertDriversCommand.Parameters["@driverobjectaddress"].Value = driverobjectaddress;
            InsertDriversCommand.Parameters["@driverstartio"].Value = driverstartio;
            InsertDriversCommand.Parameters["@driverunload"].Value = driverunload;
            InsertDriversCommand.Parameters["@imagebase"].Value = imagebase;
            InsertDriversCommand.Parameters["@imagesize"].Value = imagesize;
            InsertDriversCommand.Parameters["@irpmjcleanup"].Value = irpmjcleanup;
            InsertDriversCommand.Parameters["@irpmjclose"].Value = irpmjclose;
            InsertDriversCommand.Parameters["@irpmjcreate"].Value = irpmjcreate;
            InsertDriversCommand.Parameters["@irpmjcreatemailslot"].Value = irpmjcreatemailslot;
            InsertDriversCommand.Parameters["@irpmjcreatenamedpipe"].Value = irpmjcreatenamedpipe;
            InsertDriversCommand.Parameters["@irpmjdevicechange"].Value = irpmjdevicechange;
            InsertDriversCommand.Parameters["@irpmjdevicecontrol"].Value = irpmjdevicecontrol;
            InsertDriversCommand.Parameters["@irpmjdirectorycontrol"].Value = irpmjdirectorycontrol;
            InsertDriversCommand.Parameters["@irpmjfilesystemcontrol"].Value = irpmjfilesystemcontrol;
            InsertDriversCommand.Parameters["@irpmjflushbuffers"].Value = irpmjflushbuffers;
            InsertDriversCommand.Parameters["@irpmjinternaldevicecontrol"].Value = irpmjinternaldevicecontrol;
            InsertDriversCommand.Parameters["@irpmjlockcontrol"].Value = irpmjlockcontrol;
            InsertDriversCommand.Parameters["@irpmjpnp"].Value = irpmjpnp;
            InsertDriversCommand.Parameters["@irpmjpower"].Value = irpmjpower;
            InsertDriversCommand.Parameters["@irpmjqueryinformation"].Value = irpmjqueryinformation;
            InsertDriversCommand.Parameters["@irpmjqueryquota"].Value = irpmjqueryquota;
            InsertDriversCommand.Parameters["@irpmjquerysecurity"].Value = irpmjquerysecurity;
            InsertDriversCommand.Parameters["@irpmjqueryvolumeinformation"].Value = irpmjqueryvolumeinformation;
            InsertDriversCommand.Parameters["@irpmjread"].Value = irpmjread;
            InsertDriversCommand.Parameters["@irpmjsetea"].Value = irpmjsetea;
            InsertDriversCommand.Parameters["@irpmjsetinformation"].Value = irpmjsetinformation;
            InsertDriversCommand.Parameters["@irpmjsetquota"].Value = irpmjsetquota;
            InsertDriversCommand.Parameters["@irpmjsetsecurity"].Value = irpmjsetsecurity;
            InsertDriversCommand.Parameters["@irpmjsetvolumeinformation"].Value = irpmjsetvolumeinformation;
            InsertDriversCommand.Parameters["@irpmjshutdown"].Value = irpmjshutdown;
            InsertDriversCommand.Parameters["@irpmjsystemcontrol"].Value = irpmjsystemcontrol;
            InsertDriversCommand.Parameters["@irpmjwrite"].Value = irpmjwrite;
            InsertDriversCommand.Parameters["@irpmjqueryea"].Value = irpmjqueryea;
            InsertDriversCommand.Parameters["@driverinitasdisplayed"].Value = driverinitdisplay;
            InsertDriversCommand.Parameters["@driverobjectaddressasdisplayed"].Value = driverobjectaddressdisplay;
            InsertDriversCommand.Parameters["@driverstartioasdisplayed"].Value = driverstartiodisplay;
            InsertDriversCommand.Parameters["@driverunloadasdisplayed"].Value = driverunloaddisplay;
            InsertDriversCommand.Parameters["@imagebaseasdisplayed"].Value = imagebasedisplay;
            InsertDriversCommand.Parameters["@imagesizeasdisplayed"].Value = imagesizedisplay;
            InsertDriversCommand.Parameters["@irpmjcleanupasdisplayed"].Value = irpmjcleanupdisplay;
            InsertDriversCommand.Parameters["@irpmjcloseasdisplayed"].Value = irpmjclosedisplay;
            InsertDriversCommand.Parameters["@irpmjcreateasdisplayed"].Value = irpmjcreatedisplay;
            InsertDriversCommand.Parameters["@irpmjcreatemailslotasdisplayed"].Value = irpmjcreatemailslotdisplay;
            InsertDriversCommand.Parameters["@irpmjcreatenamedpipeasdisplayed"].Value = irpmjcreatenamedpipedisplay;
            InsertDriversCommand.Parameters["@irpmjdevicechangeasdisplayed"].Value = irpmjdevicechangedisplay;
            InsertDriversCommand.Parameters["@irpmjdevicecontrolasdisplayed"].Value = irpmjdevicecontroldisplay;
            InsertDriversCommand.Parameters["@irpmjdirectorycontrolasdisplayed"].Value = irpmjdirectorycontroldisplay;
            InsertDriversCommand.Parameters["@irpmjfilesystemcontrolasdisplayed"].Value = irpmjfilesystemcontroldisplay;
            InsertDriversCommand.Parameters["@irpmjflushbuffersasdisplayed"].Value = irpmjflushbuffersdisplay;
            InsertDriversCommand.Parameters["@irpmjinternaldevicecontrolasdisplayed"].Value = irpmjinternaldevicecontroldisplay;
            InsertDriversCommand.Parameters["@irpmjlockcontrolasdisplayed"].Value = irpmjlockcontroldisplay;
            InsertDriversCommand.Parameters["@irpmjpnpasdisplayed"].Value = irpmjpnpdisplay;
            InsertDriversCommand.Parameters["@irpmjpowerasdisplayed"].Value = irpmjpowerdisplay;
            InsertDriversCommand.Parameters["@irpmjqueryinformationasdisplayed"].Value = irpmjqueryinformationdisplay;
            InsertDriversCommand.Parameters["@irpmjqueryquotaasdisplayed"].Value = irpmjqueryquotadisplay;
            InsertDriversCommand.Parameters["@irpmjquerysecurityasdisplayed"].Value = irpmjquerysecuritydisplay;
            InsertDriversCommand.Parameters["@irpmjqueryvolumeinformationasdisplayed"].Value = irpmjqueryvolumeinformationdisplay;
            InsertDriversCommand.Parameters["@irpmjreadasdisplayed"].Value = irpmjreaddisplay;
            InsertDriversCommand.Parameters["@irpmjseteaasdisplayed"].Value = irpmjseteadisplay;
            InsertDriversCommand.Parameters["@irpmjsetinformationasdisplayed"].Value = irpmjsetinformationdisplay;
            InsertDriversCommand.Parameters["@irpmjsetquotaasdisplayed"].Value = irpmjsetquotadisplay;
            InsertDriversCommand.Parameters["@irpmjsetsecurityasdisplayed"].Value = irpmjsetsecuritydisplay;
            InsertDriversCommand.Parameters["@irpmjsetvolumeinformationasdisplayed"].Value = irpmjsetvolumeinformationdisplay;
            InsertDriversCommand.Parameters["@irpmjshutdownasdisplayed"].Value = irpmjshutdowndisplay;
            InsertDriversCommand.Parameters["@irpmjsystemcontrolasdisplayed"].Value = irpmjsystemcontroldisplay;
            InsertDriversCommand.Parameters["@irpmjwriteasdisplayed"].Value = irpmjwritedisplay;
            InsertDriversCommand.Parameters["@irpmjqueryeaasdisplayed"].Value = irpmjqueryeadisplay;
            CurrentDriversID = StrategyLookup["InsertDriversStrat"].MergeWithMasterID(CurrentDriversID, InsertDriversCommand, MasterList, Connection);
            return CurrentDriversID;
        }
        #endregion

        #region InsertDriverDeviceFunctions
        private SQLiteCommand InsertDriverDevicesCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertDriverDevicesCommand"))
                {
                    InitializeInsertDriverDeviceCommand();
                }
                return CommandLookup["InsertDriverDevicesCommand"];
            }
        }
        private void InitializeInsertDriverDeviceCommand()
        {
            if (Connection == null) return;
            SQLiteCommand cmd = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            #region SQL String
            strat.TargetTable = @"DriverDevices";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            string insertDriverDeviceCommandString = @"ID, DeviceDriverName, DeviceName, DeviceObject, DeviceObjectAsDisplayed, AttachedDriverName, AttachedDriverObject, AttachedDriverObjectAsDisplayed, AttachedDeviceName, AttachedDeviceObject, AttachedDeviceObjectAsDisplayed, AttachedToDriverName, AttachedToDriverObject, AttachedToDriverObjectAsDisplayed, AttachedToDeviceName, AttachedToDeviceObject, AttachedToDeviceObjectAsDisplayed, DriverId";
            cmd.CommandText = strat.MakeInsertCommandText(insertDriverDeviceCommandString);
            strat.addParams(cmd);
            strat.Init(null);
            CommandLookup.Add("InsertDriverDevicesCommand", cmd);
            StrategyLookup.Add("InsertDriverDevicesStat", strat);
            #endregion
        }
        public long InsertDriverDevice(
            string drivername = null,
            string devicename = null,
            long? deviceobject = null,
            string deviceobjectdisplay = null,
            string attacheddrivername = null,
            long? attacheddriverobject = null,
            string attacheddriverobjectdisplay = null,
            string attacheddevicename = null,
            long? attacheddeviceobject = null,
            string attacheddeviceobjectdisplay = null,
            string attachedtodrivername = null,
            long? attachedtodriverobject = null,
            string attachedtodriverobjectdisplay = null,
            string attachedtodevicename = null,
            long? attachedtodeviceobject = null,
            string attachedtodeviceobjectdisplay = null,
            long? driverid = null
            )
        {
            long newDriverDeviceId = ++CurrentDriverDevicesID;
            InsertDriverDevicesCommand.Parameters["@id"].Value = newDriverDeviceId;
            InsertDriverDevicesCommand.Parameters["@devicedrivername"].Value = drivername;
            InsertDriverDevicesCommand.Parameters["@devicename"].Value = devicename;
            InsertDriverDevicesCommand.Parameters["@deviceobject"].Value = deviceobject;
            InsertDriverDevicesCommand.Parameters["@deviceobjectasdisplayed"].Value = deviceobjectdisplay;
            InsertDriverDevicesCommand.Parameters["@attacheddrivername"].Value = attacheddrivername;
            InsertDriverDevicesCommand.Parameters["@attacheddriverobject"].Value = attacheddriverobject;
            InsertDriverDevicesCommand.Parameters["@attacheddriverobjectasdisplayed"].Value = attacheddriverobjectdisplay;
            InsertDriverDevicesCommand.Parameters["@attacheddevicename"].Value = attacheddevicename;
            InsertDriverDevicesCommand.Parameters["@attacheddeviceobject"].Value = attacheddeviceobject;
            InsertDriverDevicesCommand.Parameters["@attacheddeviceobjectasdisplayed"].Value = attacheddeviceobjectdisplay;
            InsertDriverDevicesCommand.Parameters["@attachedtodrivername"].Value = attachedtodrivername;
            InsertDriverDevicesCommand.Parameters["@attachedtodriverobject"].Value = attachedtodriverobject;
            InsertDriverDevicesCommand.Parameters["@attachedtodriverobjectasdisplayed"].Value = attachedtodriverobjectdisplay;
            InsertDriverDevicesCommand.Parameters["@attachedtodevicename"].Value = attachedtodevicename;
            InsertDriverDevicesCommand.Parameters["@attachedtodeviceobject"].Value = attachedtodeviceobject;
            InsertDriverDevicesCommand.Parameters["@attachedtodeviceobjectasdisplayed"].Value = attachedtodeviceobjectdisplay;
            InsertDriverDevicesCommand.Parameters["@driverid"].Value = driverid;
            InsertDriverDevicesCommand.ExecuteNonQuery();
            return newDriverDeviceId;
        }// Insert Driver Device function
        #endregion

        #region InsertDriverStringfunctions
        private SQLiteCommand InsertDriverStringCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertDriverStringCommand"))
                {
                    InitializeInsertDriverStringCommand();
                }
                return CommandLookup["InsertDriverStringCommand"];
            }
        }
        private void InitializeInsertDriverStringCommand()
        {
            if (Connection == null) return;
            SQLiteCommand cmd = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            #region SQL String
            strat.TargetTable = @"DriverStrings";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            string insertDriverStringCommandString = @"ID, String, DriverID ";
            cmd.CommandText = strat.MakeInsertCommandText(insertDriverStringCommandString);
            strat.addParams(cmd);
            strat.Init(null);
            CommandLookup.Add("InsertDriverStringCommand", cmd);
            StrategyLookup.Add("InsertDriverStringStrat", strat);
            #endregion
        }

        public long InsertDriverString(string stringvalue = null,
            long? driverid = null
            )
        {
            long newDriverStringId = ++CurrentDriverStringID;
            InsertDriverStringCommand.Parameters["@id"].Value = newDriverStringId;
            InsertDriverStringCommand.Parameters["@string"].Value = stringvalue;
            InsertDriverStringCommand.Parameters["@driverid"].Value = driverid;
            InsertDriverStringCommand.ExecuteNonQuery();
            return newDriverStringId;
        }// InsertDriverStrings
        #endregion

        #region Insert Hook functions
        private SQLiteCommand InsertHooksCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertHooksCommand"))
                {
                    InitializeInsertHookCommand();
                }
                return CommandLookup["InsertHooksCommand"];
            }
        }
        private void InitializeInsertHookCommand()
        {
            if (Connection == null) return;
            SQLiteCommand cmd = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            #region SQL string
            strat.TargetTable = @"Hooks";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            string insertHookCommandString = @"ID, HookDescription, HookedFunction, HookedModule, HookingModule, HookingAddress, HookingAddressAsDisplayed, HookedSignatureExists, HookedSignatureVerified, HookedSignatureDescription, HookedCertificateIssuer, HookedCertificateSubject, HookingSignatureExists, HookingSignatureVerified, HookingSignatureDescription, HookingCertificateIssuer, HookingCertificateSubject, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(insertHookCommandString);
            strat.addParams(cmd);
            strat.MergeComparisons.Add(new EqualityMergeRule(@"HookingModule", false));
            strat.MergeComparisons.Add(new EqualityMergeRule(@"HookedModule", false));
            strat.MergeComparisons.Add(new EqualityMergeRule(@"HookedFunction", false));
            strat.MergeComparisons.Add(new EqualityMergeRule(@"HookDescription", false));
            strat.Init(null);
            CommandLookup.Add("InsertHooksCommand", cmd);
            StrategyLookup.Add("InsertHooksStrat", strat);
            #endregion
        }

        /// <summary>
        /// Insert a new hook into this instance's database.
        /// </summary>
        /// <param name="summary">Item summary.</param>
        /// <param name="hookdescription">Hook description.</param>
        /// <param name="hookedfunction">Hooked function.</param>
        /// <param name="hookedmodule">Hooked module.</param>
        /// <param name="hookingmodule">Hooking module.</param>
        /// <param name="hookingaddress">Hooking address.</param>
        /// <param name="hookingaddressasdisplayed">Hooking address in text.</param>
        /// <param name="hookedSigExists">Hook signature exists.</param>
        /// <param name="hookedSigVerified">hooked signature verified.</param>
        /// <param name="hookedSigDescription">Hooked signature description.</param>
        /// <param name="hookedCertIssuer">Hooked certificate issuer.</param>
        /// <param name="hookedCertSubject">Hooked certificate subject.</param>
        /// <param name="hookingSigExists">Hooking signature exists.</param>
        /// <param name="hookingSigVerified">Hooking signature verified.</param>
        /// <param name="hookingSigDescription">Hooking signature description.</param>
        /// <param name="hookingCertIssuer">Hooking certificate issuer.</param>
        /// <param name="hookingCertSubject">Hooking certificate subject.</param>
        public long InsertHook(
            ItemSummary summary,
            string hookdescription = null,
            string hookedfunction = null,
            string hookedmodule = null,
            string hookingmodule = null,
            long? hookingaddress = null,
            string hookingaddressasdisplayed = null,
            bool? hookedSigExists = null,
            bool? hookedSigVerified = null,
            string hookedSigDescription = null,
            string hookedCertIssuer = null,
            string hookedCertSubject = null,
            bool? hookingSigExists = null,
            bool? hookingSigVerified = null,
            string hookingSigDescription = null,
            string hookingCertIssuer = null,
            string hookingCertSubject = null
            )
        {
            CurrentHooksID++;
            long itemsummaryid = 0;
            InsertHooksCommand.Parameters["@hookdescription"].Value = hookdescription;
            InsertHooksCommand.Parameters["@hookedfunction"].Value = hookedfunction;
            InsertHooksCommand.Parameters["@hookedmodule"].Value = hookedmodule;
            InsertHooksCommand.Parameters["@hookingmodule"].Value = hookingmodule;
            InsertHooksCommand.Parameters["@hookingaddress"].Value = hookingaddress;
            InsertHooksCommand.Parameters["@hookingaddressasdisplayed"].Value = hookingaddressasdisplayed;
            InsertHooksCommand.Parameters["@hookedsignatureexists"].Value = hookedSigExists;
            InsertHooksCommand.Parameters["@hookedsignatureverified"].Value = hookedSigVerified;
            InsertHooksCommand.Parameters["@hookedsignaturedescription"].Value = hookedSigDescription;
            InsertHooksCommand.Parameters["@hookedcertificateissuer"].Value = hookedCertIssuer;
            InsertHooksCommand.Parameters["@hookedcertificatesubject"].Value = hookedCertSubject;
            InsertHooksCommand.Parameters["@hookingsignatureexists"].Value = hookingSigExists;
            InsertHooksCommand.Parameters["@hookingsignatureverified"].Value = hookingSigVerified;
            InsertHooksCommand.Parameters["@hookingsignaturedescription"].Value = hookingSigDescription;
            InsertHooksCommand.Parameters["@hookingcertificateissuer"].Value = hookingCertIssuer;
            InsertHooksCommand.Parameters["@hookingcertificatesubject"].Value = hookingCertSubject;
            InsertHooksCommand.Parameters["@itemsummaryid"].Value = itemsummaryid;
            CurrentHooksID = StrategyLookup["InsertHooksStrat"].InsertWithBloomFilter(CurrentHooksID, InsertHooksCommand, InsertItemSummary, summary, out itemsummaryid, this);
            return CurrentHooksID;
        }// Insert hook function


        #endregion

        #region DNSEntryItem Functions
        private SQLiteCommand InsertDNSEntryItemCommand { get { if (!CommandLookup.ContainsKey("InsertDNSEntryItemCommand")) { InitializeInsertDNSEntryItemCommand(); };return CommandLookup["InsertDNSEntryItemCommand"]; } }
        private void InitializeInsertDNSEntryItemCommand()
        {
            if (Connection == null) {return;}
            SQLiteCommand cmd = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            #region SQL String
            strat.TargetTable = @"DNSEntries";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            string insertDNSItem = @"ID, DataLength, DataLengthAsDisplayed, Flags, Hostname, RecordName, RecordType, TimeToLive, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(insertDNSItem);
            strat.addParams(cmd);
            strat.Init(null);
            CommandLookup.Add("InsertDNSEntryItemCommand", cmd);
            StrategyLookup.Add("InsertDNSEntryItemStrat", strat);
            #endregion
        }
        public long InsertDnsEntryItem(
    ItemSummary summary,
    long? datalength = null,
    string datalengthdisplay = null,
    string flags = null,
    string host = null,
    string recordname = null,
    string recordtype = null,
    TimeSpan? timetolive = null,
    long? auditresultid = null
    )
        {
            long myDNSEntryItemId = ++CurrentDNSEntryItemID;
            // The strategy inserts the item summary itself and binds its ID to @itemsummaryid.
            long newsummaryId = 0;
            InsertDNSEntryItemCommand.Parameters["@id"].Value = myDNSEntryItemId;
            InsertDNSEntryItemCommand.Parameters["@datalength"].Value = datalength;
            InsertDNSEntryItemCommand.Parameters["@datalengthasdisplayed"].Value = datalengthdisplay;
            InsertDNSEntryItemCommand.Parameters["@flags"].Value = flags;
            InsertDNSEntryItemCommand.Parameters["@hostname"].Value = host;
            InsertDNSEntryItemCommand.Parameters["@recordname"].Value = recordname;
            InsertDNSEntryItemCommand.Parameters["@recordtype"].Value = recordtype;
            InsertDNSEntryItemCommand.Parameters["@timetolive"].Value = timetolive;
            InsertDNSEntryItemCommand.Parameters["@itemsummaryid"].Value = newsummaryId;
            myDNSEntryItemId = CurrentDNSEntryItemID = StrategyLookup["InsertDNSEntryItemStrat"].InsertWithBloomFilter(CurrentDNSEntryItemID, InsertDNSEntryItemCommand, InsertItemSummary, summary, out newsummaryId, this);
            return myDNSEntryItemId;
        }// End InsertDnsEntryItem



        #endregion
        #region DNSEntryRecordData Functions
        private SQLiteCommand InsertDNSEntryRecordDataCommand { get { if (!CommandLookup.ContainsKey("InsertDNSEntryRecordDataCommand")) { InitializeInsertDNSEntryRecordDataCommand(); };return CommandLookup["InsertDNSEntryRecordDataCommand"]; } }
        #endregion
    } // SQLiteDatabase
} // namespace
