using System;

namespace BelbeVia.Data.SQLite
{
    /// <summary>
    /// Moves an old audit database onto the ItemSummaries/TimelineItems schema, one record family
    /// at a time. Each method runs a fixed sequence of statements through Database, and the steps
    /// depend on each other's order.
    /// </summary>
    public partial class SQLiteDatabaseTransitionHelper
    {
        public SQLiteDatabase Database { get; set; }

        /// <summary>
        /// The helper keeps the given database and opens no connection of its own. All statements
        /// run against whatever state that database is in.
        /// </summary>
        public SQLiteDatabaseTransitionHelper( SQLiteDatabase db )
        {
            Database = db;
        }

        /*
         * When this method is run it does the following:
         * a) Creates a "RegistryKeys_Temp" temporary table that is the same as RegistryKeys but without the foreign key to the RowId column
         * b) Moves all registry parent data into ItemSummaries with the same IDs (avoids a join).
         * c) Moves all parent data into RegistryKeys_Temp
         * d) Moves time relations into TimelineItems
         * e) Alters the RegistryKeys_Temp table name to RegistryKeys using SQLite rename.
         * f) Drops the old RegistryItems table.
         * g) Creates a RegistryKeyTextValues_Temp table that is the same as RegistryKeyTextValues, but without the foreign key
         * h) Moves all RegistryKeyTextValues data from RegistryItemStrings to RegistryKeyTextValues_Temp
         * i) Alter the temp table RegistryKeyTextValues_Temp rename it to RegistryKeyTextValues
         * j) Drops the RegistryItemStrings  table.
         * k) Drops the RegistryTree table
         * l) Creates a "Hives" table with a foreign key to the ItemSummaries ID column
         * m) Moves all registry parent data into ItemSummaries with the same IDs (avoids a join).
         * n) Moves all parent data into Hives
         * o) Drops the old RegistryHives table.
         */
        public void TransitionRegistry()
        {
            // The new key table keeps the old ID as its primary key, so rows in other tables that
            // point to a registry key ID still line up after the copy.
            Database.ExecuteNonQuery( @"CREATE TABLE RegistryKeys_Temp
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						Hive TEXT NULL,
						KeyPath TEXT NULL,
						Modified TIMESTAMP NULL,
						SubKeyCount INTEGER NULL,
						SubKeyCountAsDisplayed TEXT NULL,
						ValuesCount INTEGER NULL,
						ValuesCountAsDisplayed TEXT NULL,
						Path TEXT NULL,
						ReportedLength INTEGER NULL,
						ReportedLengthAsDisplayed TEXT NULL,
						RegistryType TEXT NULL,
						Username TEXT NULL,
						SID TEXT NULL,
						ValueName TEXT NULL,	
						Value BLOB NULL,
						TextValue TEXT NULL,
						FromPersistence BOOLEAN NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
					);" );

            // This must run before the copy into RegistryKeys_Temp and before the timeline copy,
            // because both of those find their summary by joining on ItemSummaries. A record with
            // no TagRelations row still gets a summary through the outer join, which leaves out
            // tag rows with a TimelineId. A record with two tag rows that both have a NULL
            // TimelineId gets two summaries.
            Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, NormalizedPath, UniqueUsername )
					SELECT 
					reg.ID, @auditType, reg.RowId, tag.Tag, tag.Comment, reg.KeyPath, reg.RegistryType, reg.TextValue, reg.Username , GETNORMALIZEDPATHIFVALID(TextValue), reg.Username
					FROM RegistryItems reg
					LEFT OUTER JOIN TagRelations tag ON reg.ID = tag.RegistryId 
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.Registry.ToString() ) );

            // ItemSummaries is joined on ItemID alone, and IDs from different source tables can
            // overlap. The AuditType filter is what keeps a registry key from picking up a hive's
            // or a URL's summary. Because that filter is in WHERE, only keys that have a matching
            // summary are copied. FromPersistence is 1 when the key has at least one
            // PersistenceRelations row and 0 otherwise. GROUP BY keeps one row for a key that
            // several persistence relations or summaries would repeat.
            Database.ExecuteNonQuery( @"INSERT INTO RegistryKeys_Temp
					( ID,  Hive, KeyPath, Modified, SubKeyCount, SubKeyCountAsDisplayed, ValuesCount, ValuesCountAsDisplayed, Path, ReportedLength, ReportedLengthAsDisplayed, RegistryType, Username, SID, ValueName, Value, TextValue, FromPersistence, ItemSummaryID )
					SELECT 
					DISTINCT(reg.ID), reg.Hive, reg.KeyPath, reg.Modified, reg.NumSubKey, TONUMERIC(reg.NumSubKey), reg.NumValues, TONUMERIC(reg.NumValues), reg.Path, reg.ReportedLength, TOBYTES(reg.ReportedLength), reg.RegistryType, reg.Username, reg.SecurityID, reg.ValueName, reg.Value, reg.TextValue, per.RegistryId NOT NULL, sum.ID
					FROM RegistryItems reg
					LEFT OUTER JOIN PersistenceRelations per ON per.RegistryId = reg.ID
					LEFT OUTER JOIN ItemSummaries sum ON reg.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType GROUP BY reg.ID;", new QueryParameter( "@auditType", AuditType.Registry.ToString() ) );

            // Only TimeRelations rows whose RegistryId matches a registry summary are carried
            // over. EventType keeps the old RelatedColumn text unchanged.
            Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.RegistryId = sum.ItemID 
					WHERE sum.AuditType = @auditType;", new QueryParameter( "@auditType", AuditType.Registry.ToString() ) );

            // Here the new name differs from the old table's name, so the rename can come before
            // the drop. RegistryKeys must exist under its final name before the text-value table
            // that references it is created.
            Database.ExecuteNonQuery( "ALTER TABLE RegistryKeys_Temp RENAME TO RegistryKeys;" );
            // Any registry rows that got no summary above are lost with this drop.
            Database.ExecuteNonQuery( "DROP TABLE RegistryItems;" );

            // The foreign key names RegistryKeys, so this table is created only after the rename
            // above.
            Database.ExecuteNonQuery( @"CREATE TABLE RegistryKeyTextValues_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						TextValue TEXT NOT NULL,	
						RegistryKeyId INTEGER NULL,
						FOREIGN KEY (RegistryKeyId) REFERENCES RegistryKeys(ID) ON DELETE SET NULL
					);" );

            // ID is not listed, so the copied text values get new row IDs. Only the link to the
            // key comes from RegistryItemTextValueId.
            Database.ExecuteNonQuery( @"INSERT INTO RegistryKeyTextValues_Temp
					( TextValue, RegistryKeyId )
					SELECT 
					StringValue, RegistryItemTextValueId
					FROM RegistryItemStrings;", new QueryParameter( "@auditType", AuditType.Registry.ToString() ) );

            Database.ExecuteNonQuery( "ALTER TABLE RegistryKeyTextValues_Temp RENAME TO RegistryKeyTextValues;" );
            Database.ExecuteNonQuery( "DROP TABLE RegistryItemStrings;" );

            // IF EXISTS lets this step pass on databases where RegistryTree was never created.
            Database.ExecuteNonQuery( "DROP TABLE IF EXISTS RegistryTree;" );

            // Hive IDs are kept, as with registry keys, so existing references to a hive ID stay
            // valid.
            Database.ExecuteNonQuery( @"CREATE TABLE Hives
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						HiveName TEXT NULL,
						HiveKey TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);" );

            // This uses the RegistryHive audit type, so hive summaries stay apart from
            // registry-key summaries that may have the same ItemID. No timeline rows are written
            // for hives.
            Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2)
					SELECT 
					hive.ID, @auditType, hive.RowId, tag.Tag, tag.Comment, hive.HiveName, hive.HiveKey
					FROM RegistryHives hive
					LEFT OUTER JOIN TagRelations tag ON hive.ID = tag.RegistryHiveId 
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.Hives.ToString() ) );


            // This depends on the hive summaries inserted just above. Hives without a summary are
            // not copied.
            Database.ExecuteNonQuery( @"INSERT INTO Hives
					( ID,  HiveName, HiveKey, ItemSummaryID)
					SELECT 
					DISTINCT(hive.ID), hive.HiveName, hive.HiveKey, sum.ID
					FROM RegistryHives hive
					LEFT OUTER JOIN ItemSummaries sum ON hive.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType GROUP BY hive.ID;", new QueryParameter( "@auditType", AuditType.Hives.ToString() ) );

            // Hive data that was not copied into Hives is lost here.
            Database.ExecuteNonQuery( "DROP TABLE RegistryHives;" );
        }

        /*
         * When this method is run it does the following:
         * 1. Creates a "URLHistory_Temp" temporary table that is the same as URLHistory but without the foreign key to the RowId column
         * 2. Moves all URLHistory parent data into ItemSummaries with the same IDs (avoids a join).
         * 3. Moves time relations into TimelineItems 
         * 4. Moves all parent data into URLHistory_Temp
         * 5. Drops the old URLHISTORY table.
         * 6. Alters the URLHistory_Temp table name to URLHistory using SQLite rename.
         * 7. Updates the URLHistory event types in TimelineItems.
         * 8. Creates a "CookieHistory_Temp" temporary table that is the same as CookieHistory but without the foreign key to the RowId column
         * 9. Moves all CookieHistory parent data into ItemSummaries with the same IDs (avoids a join).
         * 10. Moves time relations into TimelineItems 
         * 11. Moves all parent data into CookieHistory_Temp 
         * 12. Drops the old CookieHistory table.
         * 13. Alters the CookieHistory_Temp table name to CookieHistory using SQLite rename.
         * 14. Creates a "FormHistory_Temp" temporary table that is the same as FormHistory but without the foreign key to the RowId column
         * 15. Moves all FormHistory parent data into ItemSummaries with the same IDs (avoids a join).
         * 16. Moves time relations into TimelineItems.
         * 17. Moves all parent data into FormHistory_Temp.
         * 18. Drops the old FormHistory table.
         * 19. Alters the FormHistory_Temp table name to FormHistory using SQLite rename.
         * 20. Creates a "FileDownloadHistory_Temp" temporary table that is the same as FileDownloadHistory but without the foreign key to the RowId column
         * 21. Moves all FileDownloadHistory parent data into ItemSummaries with the same IDs (avoids a join).
         * 22. Moves time relations into TimelineItems.
         * 23. Moves all parent data into FileDownloadHistory_Temp.
         * 24. Drops the old FileDownloadHistory table.
         * 25. Alters the FileDownloadHistory_Temp table name to FileDownloadHistory using SQLite rename.
         */
        public void TransitionBrowserHistory()
        {
            // URL rows keep their old ID as the primary key.
            Database.ExecuteNonQuery( @"CREATE TABLE URLHistory_Temp
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						BrowserName TEXT NULL,
						BrowserVersion TEXT NULL,				
						FirstBookmarkDate TIMESTAMP NULL,
						FirstVisitDate TIMESTAMP NULL,
						Hidden BOOLEAN NULL,
						Hostname TEXT NULL,
						IndexedContent TEXT NULL,
						LastVisitDate TIMESTAMP NULL,
						LastVisitDateLocal TIMESTAMP NULL,
						PageTitle TEXT NULL,
						Profile TEXT NULL,
						Thumbnail TEXT NULL,
						Typed BOOLEAN NULL,
						URL TEXT NULL,
						Username TEXT NULL,
						VisitCount INTEGER NULL,
						VisitCountAsDisplayed TEXT NULL,
						VisitFrom TEXT NULL,
						VisitType TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
					);" );

            // Summary1 to Summary5 hold URL, title, visit type, browser name and browser version,
            // in that order. Tag rows that carry a TimelineId are left out of the join.
            Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5, UniqueUsername)
					SELECT 
					url.ID, @auditType, url.RowId, tag.Tag, tag.Comment, url.URL, url.PageTitle, url.VisitType, url.BrowserName, url.BrowserVersion, url.Username
					FROM URLHistory url
					LEFT OUTER JOIN TagRelations tag ON url.ID = tag.UrlHistoryId 
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.URLHistory.ToString() ) );

            // The UrlHistory audit type separates URL summaries from other families that share the
            // same ItemID values.
            Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum on time.UrlHistoryId = sum.ItemID
					WHERE sum.AuditType = @auditType;", new QueryParameter( "@auditType", AuditType.URLHistory.ToString() ) );

            // The WHERE filter on the summary's AuditType makes this an inner match, so only URLs
            // with a summary survive. VisitCount is stored both raw and as TONUMERIC text.
            Database.ExecuteNonQuery( @"INSERT INTO URLHistory_Temp( ID, BrowserName, BrowserVersion, FirstBookmarkDate, FirstVisitDate, Hidden, Hostname, IndexedContent, LastVisitDate, LastVisitDateLocal, PageTitle, Profile, Thumbnail, Typed, URL, Username, VisitCount, VisitCountAsDisplayed, VisitFrom, VisitType, ItemSummaryID)
					SELECT 
					DISTINCT(url.ID), url.BrowserName, url.BrowserVersion, url.FirstBookmarkDate, url.FirstVisitDate, url.Hidden, url.Hostname, url.IndexedContent, url.LastVisitDate, url.LastVisitDateLocal, url.PageTitle, url.Profile, url.Thumbnail, url.Typed, url.URL, url.Username, url.VisitCount, TONUMERIC(url.VisitCount), url.VisitFrom, url.VisitType, sum.ID
					FROM URLHistory url
					LEFT OUTER JOIN ItemSummaries sum ON url.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType GROUP BY url.ID;", new QueryParameter( "@auditType", AuditType.URLHistory.ToString() ) );

            // The temp table is going to take the old table's name, so the old table must be
            // dropped first, or the rename would fail on the name clash.
            Database.ExecuteNonQuery( "DROP TABLE URLHistory;" );
            Database.ExecuteNonQuery( "ALTER TABLE URLHistory_Temp RENAME TO URLHistory;" );

            /* update timeline specific config */
            Database.ExecuteNonQuery( "Update TimelineItems SET EventType = @newconfig WHERE EventType = 'UrlHistory/FirstBookmarkDate'", new QueryParameter( "@newconfig", "URLHistory/FirstBookmarkDate" ) );
            // These run after the timeline rows are inserted, because they rewrite the copied
            // RelatedColumn values. For example, "UrlHistory/LastVisitDate" becomes
            // "URLHistory/LastVisitDate". The match is on the exact string, so any other spelling
            // stays as it is.
            Database.ExecuteNonQuery( "Update TimelineItems SET EventType = @newconfig WHERE EventType = 'UrlHistory/FirstVisitDate'", new QueryParameter( "@newconfig", "URLHistory/FirstVisitDate" ) );
            Database.ExecuteNonQuery( "Update TimelineItems SET EventType = @newconfig WHERE EventType = 'UrlHistory/LastVisitDate'", new QueryParameter( "@newconfig", "URLHistory/LastVisitDate" ) );
            Database.ExecuteNonQuery( "Update TimelineItems SET EventType = @newconfig WHERE EventType = 'UrlHistory/LastVisitDateLocal'", new QueryParameter( "@newconfig", "URLHistory/LastVisitDateLocal" ) );

            // Cookie rows keep their old ID as the primary key.
            Database.ExecuteNonQuery( @"CREATE TABLE CookieHistory_Temp
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						BrowserName TEXT NULL,
						BrowserVersion TEXT NULL,
						CookieFlags TEXT NULL,
						CookieName TEXT NULL,
						CookiePath TEXT NULL,
						CookieValue TEXT NULL,
						CreationDate TIMESTAMP NULL,			
						ExpirationDate TIMESTAMP NULL,
						FileName TEXT NULL,
						FilePath TEXT NULL,
						Hostname TEXT NULL,
						IsHTTPOnly BOOLEAN NULL,
						IsSecure BOOLEAN NULL,
						LastAccessedDate TIMESTAMP NULL,
						LastModifiedDate TIMESTAMP NULL,
						Profile TEXT NULL,
						Username TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL		
					);" );

            // Summary1 to Summary5 hold cookie name, value, path, browser name and browser
            // version.
            Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
				( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5, UniqueUsername)
				SELECT 
				cookie.ID, @auditType, cookie.RowId, tag.Tag, tag.Comment, cookie.CookieName, cookie.CookieValue, cookie.CookiePath, cookie.BrowserName, cookie.BrowserVersion, cookie.Username
				FROM CookieHistory cookie
				LEFT OUTER JOIN TagRelations tag ON cookie.ID = tag.CookieHistoryId 
				AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.CookieHistory.ToString() ) );

            // This needs the cookie summaries above. The CookieHistory audit type keeps cookie IDs
            // from matching summaries of other families.
            Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON  time.CookieHistoryId = sum.ItemID 
					WHERE sum.AuditType = @auditType;", new QueryParameter( "@auditType", AuditType.CookieHistory.ToString() ) );

            // Only cookies with a CookieHistory summary are copied.
            Database.ExecuteNonQuery( @"INSERT INTO CookieHistory_Temp( ID, BrowserName, BrowserVersion, CookieFlags, CookieName, CookiePath, CookieValue, CreationDate, ExpirationDate, FileName, FilePath, Hostname, IsHTTPOnly, IsSecure, LastAccessedDate, LastModifiedDate, Profile, Username, ItemSummaryID)
				SELECT 
				DISTINCT(cookie.ID), cookie.BrowserName, cookie.BrowserVersion, cookie.CookieFlags, cookie.CookieName, cookie.CookiePath, cookie.CookieValue, cookie.CreationDate, cookie.ExpirationDate, cookie.FileName, cookie.FilePath, cookie.Hostname, cookie.IsHTTPOnly, cookie.IsSecure, cookie.LastAccessedDate, cookie.LastModifiedDate, cookie.Profile, cookie.Username, sum.ID
				FROM CookieHistory cookie
				LEFT OUTER JOIN ItemSummaries sum ON cookie.ID = sum.ItemID 
				WHERE sum.AuditType = @auditType GROUP BY cookie.ID;", new QueryParameter( "@auditType", AuditType.CookieHistory.ToString() ) );

            // The old table is dropped before the rename for the same name-clash reason as
            // URLHistory.
            Database.ExecuteNonQuery( "DROP TABLE CookieHistory;" );
            Database.ExecuteNonQuery( "ALTER TABLE CookieHistory_Temp RENAME TO CookieHistory;" );

            // Form rows keep their ID. The old Guid column is copied into EncryptionGUID.
            Database.ExecuteNonQuery( @"CREATE TABLE FormHistory_Temp
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						BrowserName TEXT NULL,
						BrowserVersion TEXT NULL,
						CreationDate TIMESTAMP NULL,				
						EncryptedPassword TEXT NULL,
						EncryptionType TEXT NULL,
						FirstUsedDate TIMESTAMP NULL,
						FormFieldName TEXT NULL,
						FormFieldValue TEXT NULL,
						FormSubmitURL TEXT NULL,
						FormType TEXT NULL,
						EncryptionGUID TEXT NULL,
						Hostname TEXT NULL,
						HTTPRealm TEXT NULL,
						LastUsedDate TIMESTAMP NULL,
						PasswordFieldName TEXT NULL,
						Profile TEXT NULL,
						TimesUsed INTEGER NULL,
						TimesUsedAsDisplayed TEXT NULL,
						Username TEXT NULL,
						UsernameFieldName TEXT NULL,
						UsernameFieldValue TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
					);" );

            // Summary1 to Summary5 hold field name, field value, form type, browser name and
            // browser version.
            Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5, UniqueUsername)
					SELECT 
					form.ID, @auditType, form.RowId, tag.Tag, tag.Comment, form.FormFieldName, form.FormFieldValue, form.FormType, form.BrowserName, form.BrowserVersion, form.Username
					FROM FormHistory form
					LEFT OUTER JOIN TagRelations tag ON form.ID = tag.FormHistoryId 
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.FormHistory.ToString() ) );

            // This needs the form summaries above, and it is filtered to the FormHistory audit
            // type.
            Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum on time.FormHistoryId = sum.ItemID 
					WHERE sum.AuditType = @auditType;", new QueryParameter( "@auditType", AuditType.FormHistory.ToString() ) );

            // TimesUsed is stored both raw and as TONUMERIC text. Only forms with a summary are
            // copied.
            Database.ExecuteNonQuery( @"INSERT INTO FormHistory_Temp( ID, BrowserName, BrowserVersion, CreationDate, EncryptedPassword, EncryptionType, FirstUsedDate, FormFieldName, FormFieldValue, FormSubmitURL, FormType, EncryptionGUID, Hostname, HTTPRealm, LastUsedDate, PasswordFieldName, Profile, TimesUsed, TimesUsedAsDisplayed, Username, UsernameFieldName, UsernameFieldValue, ItemSummaryID)
					SELECT 
					DISTINCT(form.ID), form.BrowserName, form.BrowserVersion, form.CreationDate, form.EncryptedPassword, form.EncryptionType, form.FirstUsedDate, form.FormFieldName, form.FormFieldValue, form.FormSubmitURL, form.FormType, form.Guid, form.Hostname, form.HTTPRealm, form.LastUsedDate, form.PasswordFieldName, form.Profile, form.TimesUsed, TONUMERIC(form.TimesUsed), form.Username, form.UsernameFieldName, form.UsernameFieldValue, sum.ID
					FROM FormHistory form
					LEFT OUTER JOIN ItemSummaries sum ON form.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType GROUP BY form.ID;", new QueryParameter( "@auditType", AuditType.FormHistory.ToString() ) );

            // The old table is dropped before the rename because the temp table takes this name.
            Database.ExecuteNonQuery( "DROP TABLE FormHistory;" );
            Database.ExecuteNonQuery( "ALTER TABLE FormHistory_Temp RENAME TO FormHistory;" );

            // Download rows keep their ID. The old State column is copied into DownloadState.
            Database.ExecuteNonQuery( @"CREATE TABLE FileDownloadHistory_Temp
				(	
					ID INTEGER NOT NULL PRIMARY KEY,
					AutoResume BOOLEAN NULL,
					BrowserName TEXT NULL,
					BrowserVersion TEXT NULL,
					BytesDownloaded INTEGER NULL,
					BytesDownloadedAsDisplayed TEXT NULL,
					CacheFlags TEXT NULL,
					CacheHitCount INTEGER NULL,				
					CacheHitCountAsDisplayed TEXT NULL,				
					DownloadType TEXT NULL,
					EndDate TIMESTAMP NULL,	
					FileName TEXT NULL,
					FullHTTPHeader TEXT NULL,
					LastAccessedDate TIMESTAMP NULL,	
					LastCacheSynchDate TIMESTAMP NULL,	
					LastCheckedDate TIMESTAMP NULL,	
					LastModifiedDate TIMESTAMP NULL,	
					MaxBytes INTEGER NULL,
					MaxBytesAsDisplayed TEXT NULL,
					MIMEType TEXT NULL,
					Profile TEXT NULL,
					Referrer TEXT NULL,
					SourceURL TEXT NULL,
					StartDate TIMESTAMP NULL,	
					DownloadState TEXT NULL,
					TargetDirectory TEXT NULL,
					TemporaryPath TEXT NULL,
					Username TEXT NULL,
					ItemSummaryID INTEGER NULL,
					FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
				);" );

            // Summary1 to Summary5 hold source URL, target directory, download type, browser name
            // and browser version.
            Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5, UniqueUsername)
					SELECT 
					download.ID, @auditType, download.RowId, tag.Tag, tag.Comment, download.SourceURL, download.TargetDirectory, download.DownloadType, download.BrowserName, download.BrowserVersion,  download.Username
					FROM FileDownloadHistory download
					LEFT OUTER JOIN TagRelations tag ON download.ID = tag.FileDownloadId 
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.FileDownloadHistory.ToString() ) );

            // This needs the download summaries above, and it is filtered to the
            // FileDownloadHistory audit type.
            Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum on time.FileDownloadId = sum.ItemID 
					WHERE sum.AuditType = @auditType;", new QueryParameter( "@auditType", AuditType.FileDownloadHistory.ToString() ) );

            // BytesDownloaded and MaxBytes also get TOBYTES display text, and CacheHitCount gets
            // TONUMERIC text. Only downloads with a summary are copied.
            Database.ExecuteNonQuery( @"INSERT INTO FileDownloadHistory_Temp( ID, AutoResume, BrowserName, BrowserVersion, BytesDownloaded, BytesDownloadedAsDisplayed, CacheFlags, CacheHitCount, CacheHitCountAsDisplayed, DownloadType, EndDate,	FileName, FullHTTPHeader, LastAccessedDate,	LastCacheSynchDate,	LastCheckedDate, LastModifiedDate,	MaxBytes, MaxBytesAsDisplayed, MIMEType, Profile, Referrer, SourceURL, StartDate, DownloadState, TargetDirectory, TemporaryPath, Username, ItemSummaryID)
					SELECT 
					DISTINCT(download.ID), download.AutoResume, download.BrowserName, download.BrowserVersion, download.BytesDownloaded, TOBYTES(download.BytesDownloaded), download.CacheFlags, download.CacheHitCount, TONUMERIC(download.CacheHitCount), download.DownloadType, download.EndDate, download.FileName, download.FullHTTPHeader, download.LastAccessedDate, download.LastCacheSynchDate,	download.LastCheckedDate, download.LastModifiedDate,	download.MaxBytes, TOBYTES(download.MaxBytes), download.MIMEType, download.Profile, download.Referrer, download.SourceURL, download.StartDate, download.State, download.TargetDirectory, download.TemporaryPath, download.Username, sum.ID
					FROM FileDownloadHistory download
					LEFT OUTER JOIN ItemSummaries sum ON download.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType GROUP BY download.ID;", new QueryParameter( "@auditType", AuditType.FileDownloadHistory.ToString() ) );

            // The old table is dropped before the rename because the temp table takes this name.
            Database.ExecuteNonQuery( "DROP TABLE FileDownloadHistory;" );
            Database.ExecuteNonQuery( "ALTER TABLE FileDownloadHistory_Temp RENAME TO FileDownloadHistory;" );
        }
    }
}
