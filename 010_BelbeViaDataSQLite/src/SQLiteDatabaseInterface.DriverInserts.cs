/*
 * Writes rows for driver and device records into the SQLite database. InsertDriverItem assigns the
 * next driver ID from CurrentDriverItemID, fills every named parameter of InsertDriverItemCommand,
 * executes it and returns that ID. The DeviceItems insert is built lazily: the first read of
 * InsertDeviceItemCommand calls InitializeInsertDeviceItemCommand, which caches the prepared
 * command in insertDeviceItemCommand for later reads. That build needs an open Connection, so the
 * property yields null until one exists.
 */
using System;
using System.Data.Common;

namespace BelbeVia.Data.SQLite {
	/// <summary>
	/// An implementation of the IDatabaseInterface for an SQLite database.
	/// </summary>
	public partial class SQLiteDatabaseInterface : IDatabaseInterface, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging, System.IDisposable {
		#region command factories
		/// <summary>
		/// Inserts a new item into the DriverItems table.
		/// </summary>
		public long InsertDriverItem( string rowid=null,
						string certificateissuer = null,
						string certificatesubject = null,
						string drivername=null,
						string md5sum=null, string sha1sum=null, string sha256sum=null,
						string signaturedescription=null, bool? signatureexists=null, bool? signatureverified=null,
						ulong? driverinit=null, ulong? driverobjectaddress=null, ulong? driverstartio=null, ulong? driverunload=null,
						ulong? imagebase=null, ulong? imagesize=null, ulong? irpmjcleanup=null, ulong? irpmjclose=null, ulong? irpmjcreate=null,
						ulong? irpmjcreatemailslot=null, ulong? irpmjcreatenamedpipe=null, ulong? irpmjdevicechange=null, ulong? irpmjdevicecontrol=null,
						ulong? irpmjdirectorycontrol=null, ulong? irpmjfilesystemcontrol=null, ulong? irpmjflushbuffers=null, ulong? irpmjinternaldevicecontrol=null,
						ulong? irpmjlockcontrol=null, ulong? irpmjpnp=null, ulong? irpmjpower=null, ulong? irpmjqueryinformation=null, ulong? irpmjqueryquota=null,
						ulong? irpmjquerysecurity=null, ulong? irpmjqueryvolumeinformation=null, ulong? irpmjread=null, ulong? irpmjsetea=null,
						ulong? irpmjsetinformation=null, ulong? irpmjsetquota=null, ulong? irpmjsetsecurity=null, ulong? irpmjsetvolumeinformation=null,
						ulong? irpmjshutdown=null, ulong? irpmjsystemcontrol=null, ulong? irpmjwrite=null, ulong? irpmjqueryea=null, long? auditresultid=null
						) {
			// The counter is advanced before the insert runs, so the new row and the return value
			// share one ID. For example, if CurrentDriverItemID is 41, the row is written with ID
			// 42, the counter stays at 42 and 42 is returned. If ExecuteNonQuery throws, the
			// counter has already moved and that ID is not handed out again.
			long currentdriveritemid = ++this.CurrentDriverItemID;

			// Each value is set on the parameter found by its name. Every argument left at its
			// default is bound as a null reference.
			InsertDriverItemCommand.Parameters["@id"          ].Value = currentdriveritemid;
			InsertDriverItemCommand.Parameters["@rowid"       ].Value = rowid;
            InsertDriverItemCommand.Parameters["@certificateissuer"].Value=certificateissuer;
            InsertDriverItemCommand.Parameters["@certificatesubject"].Value=certificatesubject;
			InsertDriverItemCommand.Parameters["@drivername"  ].Value = drivername;
			InsertDriverItemCommand.Parameters["@md5sum"      ].Value = md5sum;
			InsertDriverItemCommand.Parameters["@sha1sum"     ].Value = sha1sum;
			InsertDriverItemCommand.Parameters["@sha256sum"   ].Value = sha256sum;
            InsertDriverItemCommand.Parameters["@signaturedescription"].Value=signaturedescription;
            // A nullable bool with no value boxes to a null reference, so it is bound the same way
            // as an omitted string.
            InsertDriverItemCommand.Parameters["@signatureexists"].Value=signatureexists;
            InsertDriverItemCommand.Parameters["@signatureverified"].Value=signatureverified;
			// SQLite stores integers as signed 64-bit values, so each unsigned address is cast to
			// long before binding. In C#'s default unchecked context, values above long.MaxValue
			// wrap to negative numbers with the same bit pattern. For example, 0xFFFFF80000000000
			// is stored as -8796093022208, and casting it back to ulong restores the original
			// address. The explicit (long?)null gives both branches of the conditional a common
			// type; a null result binds as a null reference.
			InsertDriverItemCommand.Parameters["@driverinit"      ].Value = ( driverinit == null ) ? (long?)null : (long)driverinit;
            InsertDriverItemCommand.Parameters["@driverobjectaddress"].Value=( driverobjectaddress == null ) ? (long?)null : (long)driverobjectaddress;
			InsertDriverItemCommand.Parameters["@driverstartio"   ].Value = ( driverstartio == null ) ? (long?)null : (long)driverstartio;
			InsertDriverItemCommand.Parameters["@driverunload"    ].Value = ( driverunload == null ) ? (long?)null : (long)driverunload;
			InsertDriverItemCommand.Parameters["@imagebase"       ].Value = ( imagebase == null ) ? (long?)null : (long)imagebase;
			InsertDriverItemCommand.Parameters["@imagesize"       ].Value = ( imagesize == null ) ? (long?)null : (long)imagesize;
			InsertDriverItemCommand.Parameters["@irpmjcleanup"    ].Value = ( irpmjcleanup == null ) ? (long?)null : (long)irpmjcleanup;
			InsertDriverItemCommand.Parameters["@irpmjclose"      ].Value = ( irpmjclose == null ) ? (long?)null : (long)irpmjclose;
			InsertDriverItemCommand.Parameters["@irpmjcreate"     ].Value = ( irpmjcreate == null ) ? (long?)null : (long)irpmjcreate;
			InsertDriverItemCommand.Parameters["@irpmjcreatemailslot"].Value = ( irpmjcreatemailslot == null ) ? (long?)null : (long)irpmjcreatemailslot;
			InsertDriverItemCommand.Parameters["@irpmjcreatenamedpipe"].Value = ( irpmjcreatenamedpipe == null ) ? (long?)null : (long)irpmjcreatenamedpipe;
			InsertDriverItemCommand.Parameters["@irpmjdevicechange"].Value = ( irpmjdevicechange == null ) ? (long?)null : (long)irpmjdevicechange;
			InsertDriverItemCommand.Parameters["@irpmjdevicecontrol"].Value = ( irpmjdevicecontrol == null ) ? (long?)null : (long)irpmjdevicecontrol;
			InsertDriverItemCommand.Parameters["@irpmjdirectorycontrol"].Value = ( irpmjdirectorycontrol == null ) ? (long?)null : (long)irpmjdirectorycontrol;
			InsertDriverItemCommand.Parameters["@irpmjfilesystemcontrol"].Value = ( irpmjfilesystemcontrol == null ) ? (long?)null : (long)irpmjfilesystemcontrol;
			InsertDriverItemCommand.Parameters["@irpmjflushbuffers"].Value = ( irpmjflushbuffers == null ) ? (long?)null : (long)irpmjflushbuffers;
			InsertDriverItemCommand.Parameters["@irpmjinternaldevicecontrol"].Value = ( irpmjinternaldevicecontrol == null ) ? (long?)null : (long)irpmjinternaldevicecontrol;
			InsertDriverItemCommand.Parameters["@irpmjlockcontrol"].Value = ( irpmjlockcontrol == null ) ? (long?)null : (long)irpmjlockcontrol;
			InsertDriverItemCommand.Parameters["@irpmjpnp"        ].Value = ( irpmjpnp == null ) ? (long?)null : (long)irpmjpnp;
			InsertDriverItemCommand.Parameters["@irpmjpower"      ].Value = ( irpmjpower == null ) ? (long?)null : (long)irpmjpower;
			InsertDriverItemCommand.Parameters["@irpmjqueryinformation"].Value = ( irpmjqueryinformation == null ) ? (long?)null : (long)irpmjqueryinformation;
			InsertDriverItemCommand.Parameters["@irpmjqueryquota"].Value = ( irpmjqueryquota == null ) ? (long?)null : (long)irpmjqueryquota;
			InsertDriverItemCommand.Parameters["@irpmjquerysecurity"].Value = ( irpmjquerysecurity == null ) ? (long?)null : (long)irpmjquerysecurity;
			InsertDriverItemCommand.Parameters["@irpmjqueryvolumeinformation"].Value = ( irpmjqueryvolumeinformation == null ) ? (long?)null : (long)irpmjqueryvolumeinformation;
			InsertDriverItemCommand.Parameters["@irpmjread"       ].Value = ( irpmjread == null ) ? (long?)null : (long)irpmjread;
			InsertDriverItemCommand.Parameters["@irpmjsetea"      ].Value = ( irpmjsetea == null ) ? (long?)null : (long)irpmjsetea;
			InsertDriverItemCommand.Parameters["@irpmjsetinformation"].Value = ( irpmjsetinformation == null ) ? (long?)null : (long)irpmjsetinformation;
			InsertDriverItemCommand.Parameters["@irpmjsetquota"   ].Value = ( irpmjsetquota == null ) ? (long?)null : (long)irpmjsetquota;
			InsertDriverItemCommand.Parameters["@irpmjsetsecurity"].Value = ( irpmjsetsecurity == null ) ? (long?)null : (long)irpmjsetsecurity;
			InsertDriverItemCommand.Parameters["@irpmjsetvolumeinformation"].Value = ( irpmjsetvolumeinformation == null ) ? (long?)null : (long)irpmjsetvolumeinformation;
			InsertDriverItemCommand.Parameters["@irpmjshutdown"   ].Value = ( irpmjshutdown == null ) ? (long?)null : (long)irpmjshutdown;
			InsertDriverItemCommand.Parameters["@irpmjsystemcontrol"].Value = ( irpmjsystemcontrol == null ) ? (long?)null : (long)irpmjsystemcontrol;
			InsertDriverItemCommand.Parameters["@irpmjwrite"      ].Value = ( irpmjwrite == null ) ? (long?)null : (long)irpmjwrite;
			InsertDriverItemCommand.Parameters["@irpmjqueryea"    ].Value = ( irpmjqueryea == null ) ? (long?)null : (long)irpmjqueryea;
			// The audit result reference is already a signed nullable long, so it needs no
			// conversion.
			InsertDriverItemCommand.Parameters["@auditresultid"   ].Value = auditresultid;

			// The affected-row count is discarded. The ID returned to the caller is the one
			// generated locally above, not one read back from the database.
			InsertDriverItemCommand.ExecuteNonQuery();

			return currentdriveritemid;
		}
		#endregion

		#region command factories
		/// <summary>
		/// Builds the DeviceItems insert command on first use and then serves the cached instance.
		/// While Connection is null, initialization leaves the field null, so this returns null and
		/// retries on each later access.
		/// </summary>
		private System.Data.SQLite.SQLiteCommand InsertDeviceItemCommand {
			get {
				if( insertDeviceItemCommand == null ) {
					InitializeInsertDeviceItemCommand();
				}
				return insertDeviceItemCommand;
			}
		}
		#endregion

		#region factory methods
		/// <summary>
		/// Initializes the insertDeviceItemCommand.
		/// </summary>
		private void InitializeInsertDeviceItemCommand() {
			// Without a connection no command can be created, so the field stays null and the
			// getter tries again next time.
			if( Connection == null ) {
				return;
			}

			// The command is bound to whatever Connection holds at this moment. Later reads reuse
			// the cached command without checking Connection again.
			System.Data.SQLite.SQLiteCommand command = Connection.CreateCommand();

			// Lists thirteen columns with one named placeholder each, in the same order. Every
			// placeholder here must have a parameter with the identical name added below.
			command.CommandText = 
			"INSERT INTO DeviceItems( ID, AttachedDeviceName, DriverName, AttachedDriverName, DeviceName, AttachedToDeviceName, AttachedToDriverName, AttachedToDriverObject, DeviceObject, AttachedDeviceObject, AttachedDriverObject, AttachedToDeviceObject, DriverID)VALUES ( @id, @attacheddevicename, @drivername, @attacheddrivername, @devicename, @attachedtodevicename, @attachedtodrivername, @attachedtodriverobject, @deviceobject, @attacheddeviceobject, @attacheddriverobject, @attachedtodeviceobject, @driverid);";

			// Parameters are created with only a name. Their types and values come from whatever
			// the caller assigns before each execution, so one prepared command serves every
			// device row.
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@id" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@attacheddevicename" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@drivername" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@attacheddrivername" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@devicename" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@attachedtodevicename" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@attachedtodrivername" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@attachedtodriverobject" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@deviceobject" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@attacheddeviceobject" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@attacheddriverobject" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@attachedtodeviceobject" ) );
			command.Parameters.Add( new System.Data.SQLite.SQLiteParameter( "@driverid" ) );

			// The field is set only after the text and all parameters are in place, so on a single
			// thread the getter never returns a partly built command.
			insertDeviceItemCommand = command;
		}
		#endregion
	}
}
