/*
 * Writes parsed executable metadata and file records into a SQLite database through prepared
 * insert commands, one per table. Each command is built lazily. Its property getter calls the
 * matching Initialize method the first time it is read. That method creates the command on
 * Connection and declares its named parameters, and the same command object is reused for every
 * later insert. Each Insert method advances its own in-memory ID counter, sets the command's
 * parameters from its arguments, executes it and returns the new ID. Child rows take a peinfoId or
 * fileitemid argument that holds the ID column InsertPEInfo or InsertFileItem wrote for the parent
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseInterface : IDatabaseInterface
    {
        #region Properties

        /// <summary>
        /// Built on first read. If the backing field is null, the matching Initialize method runs,
        /// and then the field is returned. When Connection is null, that method returns early, the
        /// field stays null and this getter returns null. The next read tries again, so the command
        /// only gets created once a connection exists. Insert methods use the result directly, so a
        /// connection has to be in place before the first insert.
        /// </summary>
        private SQLiteCommand InsertEPSignatureCommand
        {
            get
            {
                if (insertEPSignatureCommand == null)
                    InitializeInsertEPSignatureCommand();
                return insertEPSignatureCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern as InsertEPSignatureCommand. It returns null while Connection is null
        /// and retries on each read until a command has been built.
        /// </summary>
        private SQLiteCommand InsertSectionCommand
        {
            get
            {
                if (insertSectionCommand == null)
                    InitializeInsertSectionCommand();
                return insertSectionCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern. After the first successful build, the single command object is kept
        /// and reused by every InsertVersionInfo call.
        /// </summary>
        private SQLiteCommand InsertVersionInfoCommand
        {
            get
            {
                if (insertVersionInfoCommand == null)
                    InitializeInsertVersionInfoCommand();
                return insertVersionInfoCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern, backing InsertResourceInfo. It stays null until a connection is
        /// available.
        /// </summary>
        private SQLiteCommand InsertResourceInfoCommand
        {
            get
            {
                if (insertResourceInfoCommand == null)
                    InitializeInsertResourceInfoCommand();
                return insertResourceInfoCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern, backing InsertModule.
        /// </summary>
        private SQLiteCommand InsertModuleCommand
        {
            get
            {
                if (insertModuleCommand == null)
                    InitializeInsertModuleCommand();
                return insertModuleCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern, backing InsertFileStream.
        /// </summary>
        private SQLiteCommand InsertFileStreamCommand
        {
            get
            {
                if (insertFileStreamCommand == null)
                    InitializeInsertFileStreamCommand();
                return insertFileStreamCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern, backing InsertFileItem, the widest insert in this group.
        /// </summary>
        private SQLiteCommand InsertFileItemCommand
        {
            get
            {
                if (insertFileItemCommand == null)
                    InitializeInsertFileItemCommand();
                return insertFileItemCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern for insertStringCommand, through InitializeInsertStringCommand.
        /// </summary>
        private SQLiteCommand InsertStringCommand
        {
            get
            {
                if (insertStringCommand == null)
                    InitializeInsertStringCommand();
                return insertStringCommand;
            }
        }
        #endregion

        #region Command Initialization Methods
        /// <summary>
        /// Creates the EPSignatures insert on the current connection with four named parameters and
        /// no values. InsertEPSignature fills the values on every call. Each name has to match in
        /// three places: the SQL text, the Add call here, and the name lookup in the Insert method.
        /// </summary>
        private void InitializeInsertEPSignatureCommand()
        {
            // No command can be created without a connection. Returning here leaves the field
            // null, so the property getter retries on a later read instead of keeping a half-built
            // state.
            if (Connection == null)
                return;

            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = "INSERT INTO EPSignatures( ID, Name, DetectedType, PEInfoId )VALUES ( @id, @name, @type, @peinfoid );";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@type"));
            command.Parameters.Add(new SQLiteParameter("@peinfoid"));
            // The field is assigned only after every parameter has been added, so the getter never
            // hands out a partly prepared command.
            insertEPSignatureCommand = command;
        }

        private void InitializeInsertSectionCommand()
        {
            // Same early return as the other initializers. The field stays null until a connection
            // exists.
            if (Connection == null)
                return;

            SQLiteCommand command = Connection.CreateCommand();
            // Column names and parameter names differ here: SectionType takes @type, SizeInBytes
            // takes @size, DetectedCharacteristics takes @characteristics and AverageEntropy takes
            // @entropy. A new column needs both a placeholder here and an Add call below.
            command.CommandText = "INSERT INTO Sections( ID, Name, SectionType, SizeInBytes, DetectedCharacteristics, AverageEntropy, PEInfoId )VALUES ( @id, @name, @type, @size, @characteristics, @entropy, @peinfoid);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@type"));
            command.Parameters.Add(new SQLiteParameter("@size"));
            command.Parameters.Add(new SQLiteParameter("@characteristics"));
            command.Parameters.Add(new SQLiteParameter("@entropy"));
            command.Parameters.Add(new SQLiteParameter("@peinfoid"));
            insertSectionCommand = command;
        }

        private void InitializeInsertVersionInfoCommand()
        {
            if (Connection == null)
                return;

            SQLiteCommand command = Connection.CreateCommand();
            // Columns and placeholders are in the same order, twelve of each. Adding a column
            // means adding it to both lists, to the Add calls below and to InsertVersionInfo.
            command.CommandText = "INSERT INTO VersionInfos( ID, Language, ProductName, ProductVersion, Comments, CompanyName, FileDescription, FileVersion, InternalName, LegalCopyright, OriginalFilename, PEInfoID )VALUES ( @id, @language, @productname, @productversion, @comments, @companyname, @filedescription, @fileversion, @internalname, @legalcopyright, @originalfilename, @peinfoid );";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@language"));
            command.Parameters.Add(new SQLiteParameter("@productname"));
            command.Parameters.Add(new SQLiteParameter("@productversion"));
            command.Parameters.Add(new SQLiteParameter("@comments"));
            command.Parameters.Add(new SQLiteParameter("@companyname"));
            command.Parameters.Add(new SQLiteParameter("@filedescription"));
            command.Parameters.Add(new SQLiteParameter("@fileversion"));
            command.Parameters.Add(new SQLiteParameter("@internalname"));
            command.Parameters.Add(new SQLiteParameter("@legalcopyright"));
            command.Parameters.Add(new SQLiteParameter("@originalfilename"));
            command.Parameters.Add(new SQLiteParameter("@peinfoid"));
            insertVersionInfoCommand = command;
        }

        private void InitializeInsertResourceInfoCommand()
        {
            if (Connection == null)
                return;

            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = "INSERT INTO ResourceInfos( ID, Name, ResourceType, SizeInBytes, Language, Data, PEInfoId )VALUES ( @id, @name, @type, @size, @language, @data, @peinfoid);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@type"));
            command.Parameters.Add(new SQLiteParameter("@size"));
            command.Parameters.Add(new SQLiteParameter("@language"));
            command.Parameters.Add(new SQLiteParameter("@data"));
            command.Parameters.Add(new SQLiteParameter("@peinfoid"));
            insertResourceInfoCommand = command;
        }

        private void InitializeInsertModuleCommand()
        {
            if (Connection == null)
                return;

            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = "INSERT INTO Modules( ID, Name, NumberOfFunctions, PEInfoId )VALUES ( @id, @name, @numoffunctions, @peinfoid );";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@numoffunctions"));
            command.Parameters.Add(new SQLiteParameter("@peinfoid"));
            insertModuleCommand = command;
        }

        private void InitializeInsertFileStreamCommand()
        {
            if (Connection == null)
                return;

            SQLiteCommand command = Connection.CreateCommand();
            // The three hash columns use the Hashes_ prefix, like FileItems, but the placeholders
            // are shortened to @md5, @sha1 and @sha256.
            command.CommandText = "INSERT INTO FileStreams( ID, SizeInBytes, Name, Hashes_Md5Sum, Hashes_Sha1Sum, Hashes_Sha256Sum, FileItemId )VALUES ( @id, @size, @name, @md5, @sha1, @sha256, @fileitemid );";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@size"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@md5"));
            command.Parameters.Add(new SQLiteParameter("@sha1"));
            command.Parameters.Add(new SQLiteParameter("@sha256"));
            command.Parameters.Add(new SQLiteParameter("@fileitemid"));
            insertFileStreamCommand = command;
        }

        /// <summary>
        /// Builds the FileItems insert with twenty-nine parameters, one for every column listed in
        /// the SQL. InsertFileItem sets each of them by name on every call.
        /// </summary>
        private void InitializeInsertFileItemCommand()
        {
            if (Connection == null)
                return;

            SQLiteCommand command = Connection.CreateCommand();
            // RowId is an ordinary column here and is bound from the string argument rowid. It is
            // separate from ID, which comes from the in-memory counter.
            command.CommandText = "INSERT INTO FileItems( ID, RowId, DevicePath, FullPath, Drive, FilePath, Filename, FileExtension, SizeInBytes, Created, Modified, Accessed, Changed, FilenameCreated, FilenameModified, FilenameAccessed, FilenameChanged, FileAttributes, Username, INode, PeakEntropy, PeakCodeEntropy, Sid, SidType, Hashes_Md5Sum, Hashes_Sha1Sum, Hashes_Sha256Sum, AuditResultId, PersistenceId)VALUES ( @id, @rowid, @devicepath, @fullpath, @drive, @filepath, @filename, @fileextension, @sizeinbytes, @created, @modified, @accessed, @changed, @filenamecreated, @filenamemodified, @filenameaccessed, @filenamechanged, @fileattributes, @username, @inode, @peakentropy, @peakcodeentropy, @sid, @sidtype, @hashes_md5sum, @hashes_sha1sum, @hashes_sha256sum, @auditresultid, @persistenceid );";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@rowid"));
            command.Parameters.Add(new SQLiteParameter("@devicepath"));
            command.Parameters.Add(new SQLiteParameter("@fullpath"));
            command.Parameters.Add(new SQLiteParameter("@drive"));
            command.Parameters.Add(new SQLiteParameter("@filepath"));
            command.Parameters.Add(new SQLiteParameter("@filename"));
            command.Parameters.Add(new SQLiteParameter("@fileextension"));
            command.Parameters.Add(new SQLiteParameter("@sizeinbytes"));
            command.Parameters.Add(new SQLiteParameter("@created"));
            command.Parameters.Add(new SQLiteParameter("@modified"));
            command.Parameters.Add(new SQLiteParameter("@accessed"));
            command.Parameters.Add(new SQLiteParameter("@changed"));
            command.Parameters.Add(new SQLiteParameter("@filenamecreated"));
            command.Parameters.Add(new SQLiteParameter("@filenamemodified"));
            command.Parameters.Add(new SQLiteParameter("@filenameaccessed"));
            command.Parameters.Add(new SQLiteParameter("@filenamechanged"));
            command.Parameters.Add(new SQLiteParameter("@fileattributes"));
            command.Parameters.Add(new SQLiteParameter("@username"));
            command.Parameters.Add(new SQLiteParameter("@inode"));
            command.Parameters.Add(new SQLiteParameter("@peakentropy"));
            command.Parameters.Add(new SQLiteParameter("@peakcodeentropy"));
            command.Parameters.Add(new SQLiteParameter("@sid"));
            command.Parameters.Add(new SQLiteParameter("@sidtype"));
            command.Parameters.Add(new SQLiteParameter("@hashes_md5sum"));
            command.Parameters.Add(new SQLiteParameter("@hashes_sha1sum"));
            command.Parameters.Add(new SQLiteParameter("@hashes_sha256sum"));
            command.Parameters.Add(new SQLiteParameter("@auditresultid"));
            command.Parameters.Add(new SQLiteParameter("@persistenceid"));
            insertFileItemCommand = command;
        }
        #endregion

        #region Insertion Methods
        /// <summary>
        /// Inserts one row through InsertPEInfoCommand and returns the ID it wrote. Every argument
        /// defaults to null, so callers name only the fields they have. FileId, MemorySectionId and
        /// DriverId are written with the row as references to whatever record the PE data was read
        /// from.
        /// </summary>
        public long InsertPEInfo(
            string peinfoType = null,
            string subsystem = null,
            ulong? baseaddress = null,
            DateTime? peTimeStamp = null,
            int? extraneousBytes = null,
            int? jumpcodedepth = null,
            string jumpcodeopcodes = null,
            long? checksumfileraw = null,
            long? checksumfileapi = null,
            long? checksumcalculatedapi= null,
            DateTime? exportTimestamp = null,
            long? exportedFunctionsCount = null,
            long? exportedFunctionNamesCount = null,
            string exportedDllName = null,
            bool? sigexists = null,
            bool? sigverified = null,
            string sigdescription = null,
            string sigissuer = null,
            string sigsubject = null,
            int? sectionsCount = null,
            int? sectionsActualCount = null, 
            long? FileId= null,
            long? MemorySectionId= null,
            long? DriverId = null)
        {
            // The ID comes from the in-memory counter, not from SQLite. It is advanced before the
            // command runs, so a failed ExecuteNonQuery still uses up the number. For example,
            // with the counter at 7, the row is written with ID 8, 8 is returned, and the next
            // call uses 9.
            CurrentPEInfoID++;
            InsertPEInfoCommand.Parameters["@id"].Value = CurrentPEInfoID;
            InsertPEInfoCommand.Parameters["@petype"].Value = peinfoType;
            InsertPEInfoCommand.Parameters["@subsystem"].Value = subsystem;
            // SQLite integers are signed 64-bit, so the ulong is cast to long. In an unchecked
            // context, values above long.MaxValue wrap to negatives: 18446744073709551615 is
            // stored as -1, while 4194304 stays 4194304. A null input stays null rather than
            // becoming 0 through GetValueOrDefault.
            InsertPEInfoCommand.Parameters["@baseaddress"].Value = (baseaddress == null) ? null :  (long?)(baseaddress.GetValueOrDefault());
            InsertPEInfoCommand.Parameters["@petimestamp"].Value = peTimeStamp;
            InsertPEInfoCommand.Parameters["@extraneousbytes"].Value = extraneousBytes;
            InsertPEInfoCommand.Parameters["@jumpcodeinfo_depth"].Value = jumpcodedepth;
            InsertPEInfoCommand.Parameters["@jumpcodeinfo_opcodes"].Value = jumpcodeopcodes;
            InsertPEInfoCommand.Parameters["@pechecksum_pefileraw"].Value = checksumfileraw;
            InsertPEInfoCommand.Parameters["@pechecksum_pefileapi"].Value = checksumfileapi;
            InsertPEInfoCommand.Parameters["@pechecksum_pecomputedapi"].Value = checksumcalculatedapi;
            InsertPEInfoCommand.Parameters["@exportinfo_exportstimestamp"].Value = exportTimestamp;
            InsertPEInfoCommand.Parameters["@exportinfo_numberoffunctions"].Value = exportedFunctionsCount;
            InsertPEInfoCommand.Parameters["@exportinfo_numberofnames"].Value = exportedFunctionNamesCount;
            InsertPEInfoCommand.Parameters["@exportinfo_dllname"].Value = exportedDllName;
            InsertPEInfoCommand.Parameters["@digsiginfo_signatureexists"].Value = sigexists;
            InsertPEInfoCommand.Parameters["@digsiginfo_signatureverified"].Value = sigverified;
            InsertPEInfoCommand.Parameters["@digsiginfo_description"].Value = sigdescription;
            InsertPEInfoCommand.Parameters["@digsiginfo_certificateissuer"].Value = sigissuer;
            InsertPEInfoCommand.Parameters["@digsiginfo_certificatesubject"].Value = sigsubject;
            InsertPEInfoCommand.Parameters["@sectionsinfo_count"].Value = sectionsCount;
            InsertPEInfoCommand.Parameters["@sectionsinfo_actualcount"].Value = sectionsActualCount;
            InsertPEInfoCommand.Parameters["@fileid"].Value = FileId;
            InsertPEInfoCommand.Parameters["@memorysectionid"].Value = MemorySectionId;
            InsertPEInfoCommand.Parameters["@driverid"].Value = DriverId;
            // Runs the shared command with the values just set. Because the command object is
            // reused, these values stay in its parameters until the next call overwrites them.
            InsertPEInfoCommand.ExecuteNonQuery();

            // The returned value is the ID column just written. Child inserts below take it as
            // their peinfoId.
            return CurrentPEInfoID;
        }

        /// <summary>
        /// Inserts one EPSignatures row and returns its ID. The peinfoId argument ties the
        /// signature to a PE info row but is not checked here, so passing null writes a row without
        /// that link.
        /// </summary>
        public long InsertEPSignature(
            string name = null,
            string detectedtype = null,
            long? peinfoId = null)
        {
            // Separate counter from the other tables, so an EP signature and a section inserted
            // together can share the same ID number.
            CurrentEPSignatureID++;
            InsertEPSignatureCommand.Parameters["@id"].Value = CurrentEPSignatureID;
            InsertEPSignatureCommand.Parameters["@name"].Value = name;
            InsertEPSignatureCommand.Parameters["@type"].Value = detectedtype;
            InsertEPSignatureCommand.Parameters["@peinfoid"].Value = peinfoId;
            // All four parameters were just set, so no value carries over from the previous
            // signature.
            InsertEPSignatureCommand.ExecuteNonQuery();

            return CurrentEPSignatureID;
        }

        /// <summary>
        /// Inserts one Sections row and returns its ID. Each call overwrites all seven parameters,
        /// so a null argument replaces the previous section's value rather than keeping it.
        /// </summary>
        public long InsertSection(
            string name = null,
            string sectionType = null,
            long? size = null,
            string characteristics = null,
            float? entropy = null,
            long? peinfoID = null)
        {
            // Advanced before execution, like every counter in this class. A failed insert leaves
            // a gap in Sections IDs.
            CurrentSectionID++;
            InsertSectionCommand.Parameters["@id"].Value = CurrentSectionID;
            InsertSectionCommand.Parameters["@name"].Value = name;
            InsertSectionCommand.Parameters["@type"].Value = sectionType;
            InsertSectionCommand.Parameters["@size"].Value = size;
            InsertSectionCommand.Parameters["@characteristics"].Value = characteristics;
            // The entropy arrives as a float and is bound as given. Its precision is whatever a
            // float holds before it reaches the database.
            InsertSectionCommand.Parameters["@entropy"].Value = entropy;
            InsertSectionCommand.Parameters["@peinfoid"].Value = peinfoID;
            InsertSectionCommand.ExecuteNonQuery();

            return CurrentSectionID;
        }
        /// <summary>
        /// Inserts one VersionInfos row and returns its ID. All arguments are optional strings
        /// apart from peinfoId, so a caller can write only the version fields it managed to read.
        /// </summary>
        public long InsertVersionInfo(
            string language = null,
            string productname = null,
             string productversion = null,
             string comments = null,
             string companyname = null,
             string filedescription = null,
             string fileversion = null,
             string internalname = null,
             string legalcopyright = null,
             string originalfilename = null,
             long? peinfoId = null)
        {
            // Own counter for VersionInfos. Starting from 0, the first call writes ID 1 and
            // returns 1.
            CurrentVersionInfoID++;
            InsertVersionInfoCommand.Parameters["@id"].Value = CurrentVersionInfoID;
            InsertVersionInfoCommand.Parameters["@language"].Value = language;
            InsertVersionInfoCommand.Parameters["@productname"].Value = productname;
            InsertVersionInfoCommand.Parameters["@productversion"].Value = productversion;
            InsertVersionInfoCommand.Parameters["@comments"].Value = comments;
            InsertVersionInfoCommand.Parameters["@companyname"].Value = companyname;
            InsertVersionInfoCommand.Parameters["@filedescription"].Value = filedescription;
            InsertVersionInfoCommand.Parameters["@fileversion"].Value = fileversion;
            InsertVersionInfoCommand.Parameters["@internalname"].Value = internalname;
            InsertVersionInfoCommand.Parameters["@legalcopyright"].Value = legalcopyright;
            InsertVersionInfoCommand.Parameters["@originalfilename"].Value = originalfilename;
            InsertVersionInfoCommand.Parameters["@peinfoid"].Value = peinfoId;
            // All twelve parameters were reassigned above, so every column reflects this call
            // only.
            InsertVersionInfoCommand.ExecuteNonQuery();

            return CurrentVersionInfoID;
        }
        /// <summary>
        /// Inserts one ResourceInfos row, including the raw bytes in blob, and returns its ID. The
        /// size argument is bound separately and is not derived from blob.Length, so the two values
        /// can differ.
        /// </summary>
        public long InsertResourceInfo(
            string name = null,
            string resourceType = null,
            long? size = null,
            string language = null,
            Byte[] blob = null,
            long? peinfoId = null)
        {
            // Advanced before execution, so a failure while writing a large blob still uses up
            // this ID.
            CurrentResourceInfoID++;
            InsertResourceInfoCommand.Parameters["@id"].Value = CurrentResourceInfoID;
            InsertResourceInfoCommand.Parameters["@name"].Value = name;
            InsertResourceInfoCommand.Parameters["@type"].Value = resourceType;
            InsertResourceInfoCommand.Parameters["@size"].Value = size;
            InsertResourceInfoCommand.Parameters["@language"].Value = language;
            // The byte array is handed to the parameter as is. Since the command is reused, the
            // array stays referenced by @data until the next call replaces it.
            InsertResourceInfoCommand.Parameters["@data"].Value = blob;
            InsertResourceInfoCommand.Parameters["@peinfoid"].Value = peinfoId;
            InsertResourceInfoCommand.ExecuteNonQuery();

            return CurrentResourceInfoID;
        }

        /// <summary>
        /// Inserts one Modules row with a name and function count and returns its ID.
        /// numOfFunctions is an int, while the PE info export counts are longs.
        /// </summary>
        public long InsertModule(
            string name = null,
            int? numOfFunctions = null,
            long? peinfoId = null)
        {
            // Own counter for Modules, advanced before the insert like the others.
            CurrentModuleID++;
            InsertModuleCommand.Parameters["@id"].Value = CurrentModuleID;
            InsertModuleCommand.Parameters["@name"].Value = name;
            InsertModuleCommand.Parameters["@numoffunctions"].Value = numOfFunctions;
            InsertModuleCommand.Parameters["@peinfoid"].Value = peinfoId;
            InsertModuleCommand.ExecuteNonQuery();

            return CurrentModuleID;
        }

        /// <summary>
        /// Inserts one FileStreams row and returns its ID. fileitemid is the link to a FileItems
        /// row written earlier by InsertFileItem.
        /// </summary>
        public long InsertFileStream(
            long? size = null,
            string name = null,
            string md5 = null,
            string sha1 = null,
            string sha256 = null,
            long? fileitemid = null)
        {
            // Counter advanced first. With CurrentFileStreamID at 0, this stream is written as 1
            // and 1 is returned.
            CurrentFileStreamID++;
            InsertFileStreamCommand.Parameters["@id"].Value = CurrentFileStreamID;
            InsertFileStreamCommand.Parameters["@size"].Value = size;
            InsertFileStreamCommand.Parameters["@name"].Value = name;
            InsertFileStreamCommand.Parameters["@md5"].Value = md5;
            InsertFileStreamCommand.Parameters["@sha1"].Value = sha1;
            InsertFileStreamCommand.Parameters["@sha256"].Value = sha256;
            // The parent link is bound last, but order does not matter because each parameter is
            // addressed by name.
            InsertFileStreamCommand.Parameters["@fileitemid"].Value = fileitemid;

            InsertFileStreamCommand.ExecuteNonQuery();

            return CurrentFileStreamID;
        }

        /// <summary>
        /// Inserts one FileItems row covering paths, timestamps, ownership, entropy and hashes, and
        /// returns its ID. That ID is what InsertFileStream expects as fileitemid. Every argument
        /// defaults to null, so a partial record can be written.
        /// </summary>
        public long InsertFileItem(
            string rowid = null,
            string devicepath = null,
            string fullpath = null,
            string drive = null,
            string filepath = null,
            string filename = null,
            string fileextension = null,
            long? sizeinbytes = null,
            DateTime? created = null,
            DateTime? modified = null,
            DateTime? accessed = null,
            DateTime? changed = null,
            DateTime? filenamecreated = null,
            DateTime? filenamemodified = null,
            DateTime? filenameaccessed = null,
            DateTime? filenamechanged = null,
            string fileattributes = null,
            string username = null,
            ulong? inode = null,
            double? peakentropy = null,
            double? peakcodeentropy = null,
            string sid = null,
            string sidtype = null,
            string hashes_md5sum = null,
            string hashes_sha1sum = null,
            string hashes_sha256sum = null,
            long? auditresultid = null,
            long? persistenceid = null)
        {
            // In-memory counter, advanced before execution. The value returned is the one written
            // to the ID column, not the rowid argument.
            CurrentFileItemID++;
            InsertFileItemCommand.Parameters["@id"].Value = CurrentFileItemID;
            InsertFileItemCommand.Parameters["@rowid"].Value = rowid;
            InsertFileItemCommand.Parameters["@devicepath"].Value = devicepath;
            InsertFileItemCommand.Parameters["@fullpath"].Value = fullpath;
            InsertFileItemCommand.Parameters["@drive"].Value = drive;
            InsertFileItemCommand.Parameters["@filepath"].Value = filepath;
            InsertFileItemCommand.Parameters["@filename"].Value = filename;
            InsertFileItemCommand.Parameters["@fileextension"].Value = fileextension;
            InsertFileItemCommand.Parameters["@sizeinbytes"].Value = sizeinbytes;
            InsertFileItemCommand.Parameters["@created"].Value = created;
            InsertFileItemCommand.Parameters["@modified"].Value = modified;
            InsertFileItemCommand.Parameters["@accessed"].Value = accessed;
            InsertFileItemCommand.Parameters["@changed"].Value = changed;
            InsertFileItemCommand.Parameters["@filenamecreated"].Value = filenamecreated;
            InsertFileItemCommand.Parameters["@filenamemodified"].Value = filenamemodified;
            InsertFileItemCommand.Parameters["@filenameaccessed"].Value = filenameaccessed;
            InsertFileItemCommand.Parameters["@filenamechanged"].Value = filenamechanged;
            InsertFileItemCommand.Parameters["@fileattributes"].Value = fileattributes;
            InsertFileItemCommand.Parameters["@username"].Value = username;
            // Same ulong-to-long cast as the base address in InsertPEInfo. Inode numbers above
            // long.MaxValue wrap to negatives in an unchecked context, and a null inode stays
            // null.
            InsertFileItemCommand.Parameters["@inode"].Value = (inode == null) ? null : (long?)(inode.GetValueOrDefault());
            InsertFileItemCommand.Parameters["@peakentropy"].Value = peakentropy;
            InsertFileItemCommand.Parameters["@peakcodeentropy"].Value = peakcodeentropy;
            InsertFileItemCommand.Parameters["@sid"].Value = sid;
            InsertFileItemCommand.Parameters["@sidtype"].Value = sidtype;
            InsertFileItemCommand.Parameters["@hashes_md5sum"].Value = hashes_md5sum;
            InsertFileItemCommand.Parameters["@hashes_sha1sum"].Value = hashes_sha1sum;
            InsertFileItemCommand.Parameters["@hashes_sha256sum"].Value = hashes_sha256sum;
            InsertFileItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            InsertFileItemCommand.Parameters["@persistenceid"].Value = persistenceid;
            // All twenty-nine parameters are set on every call, so nothing from the previous file
            // item leaks into this row.
            InsertFileItemCommand.ExecuteNonQuery();

            // The caller uses this ID to attach streams to the file item through InsertFileStream.
            return CurrentFileItemID;
        }

        #endregion

    }
}
