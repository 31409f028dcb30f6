/*
 * Sets up grids for scheduled tasks and for the triggers and actions that belong to each task. The
 * task factory's details list adds one SubDetails grid for triggers and one for actions. Their
 * factories read the TaskTriggers and TaskActions tables and left-join the parent Tasks row
 * through TaskID to pull its Name. The task grid and the action grid both register MD5
 * whitelisting as an analysis dependency and reload when it completes. Each of them also has an
 * MD5 column bound to an IsMD5InWhitelist field. The trigger and action grids turn off details and
 * tag menus.
 */
using System;
using System.Collections.Generic;
using BelbeVia.Data;
using BelbeVia.Core;
using Data = BelbeVia.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.DataGrid;
using System.ComponentModel;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class TaskAuditTypeFactory : AuditTypeFactoryBase
    {
        public TaskAuditTypeFactory()
        {
            AuditType = AuditType.Tasks;
            MasterTableName = "Tasks";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/TaskAuditTypeTemplates.xaml";

            // Name is the field used for the time wrinkle description. No full-description field
            // is set here, unlike in the prefetch factory.
            TimeWrinkleDescriptionField = "Name";
        }

        /// <summary>
        /// The MD5 column binds to IsMD5InWhitelist rather than to a raw hash field. The hash,
        /// signature and certificate fields follow the schedule and run-time columns.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var columns = new ColumnProfiles(AuditType, auditContext);
            columns.AddColumn(new TagColumnProfile("Tag"));
            columns.AddColumn(new ColumnProfile("Name", "Name"));
            columns.AddColumn(new ColumnProfile("TaskComment", "Comment"));
            columns.AddColumn(new ColumnProfile("TaskStatus", "Status") { Width = 100 });
            columns.AddColumn(new ColumnProfile("TaskPriority", "Priority") { Width = 100 });
            columns.AddColumn(new NumericColumnProfile("ExitCode", "Exit Code") { Width = 40 });
            columns.AddColumn(new UsernameColumnProfile("Creator", "Creator"));
            columns.AddColumn(new UsernameColumnProfile("AccountName", "Account Name"));
            columns.AddColumn(new FilePathColumnProfile("VirtualPath", "Virtual Path"));
            columns.AddColumn(new ColumnProfile("AccountRunLevel", "Account Run Level") { Width = 100 });
            columns.AddColumn(new ColumnProfile("AccountLogonType", "Account Logon Type") { Width = 100 });
            columns.AddColumn(new ColumnProfile("Flags", "Flags"));
            columns.AddColumn(new ColumnProfile("ApplicationName", "Application Name"));
            columns.AddColumn(new ColumnProfile("TaskParameters", "Parameters"));
            columns.AddColumn(new FilePathColumnProfile("WorkingDirectory", "Working Directory"));
            columns.AddColumn(new ColumnProfile("WorkItemData", "Work Item Data"));
            columns.AddColumn(new DateTimeColumnProfile("CreationDate", "Created", "Task/CreationDate"));
            columns.AddColumn(new DateTimeColumnProfile("MostRecentRunTime", "Most Recent Run Time", "Task/MostRecentRunTime"));
            columns.AddColumn(new DateTimeColumnProfile("NextRunTime", "Next Run Time", "Task/NextRunTime"));
            columns.AddColumn(new DurationColumnProfile("MaxRunTime", "Max Run Time"));
            // The action factory below sets MD5ColumnAlias on this same profile type, while this
            // one leaves it at its default.
            columns.AddColumn(new MD5ColumnProfile("IsMD5InWhitelist", "MD5"));
            columns.AddColumn(new SHA1ColumnProfile("SHA1", "SHA1"));
            columns.AddColumn(new SHA256ColumnProfile("SHA256", "SHA256"));
            columns.AddColumn(new BooleanColumnProfile("SignatureExists", "Signature Exists"));
            columns.AddColumn(new BooleanColumnProfile("SignatureVerified", "Signature Verified"));
            columns.AddColumn(new ColumnProfile("SignatureDescription", "Signature Description"));
            columns.AddColumn(new ColumnProfile("CertificateIssuer", "Certificate Issuer"));
            columns.AddColumn(new ColumnProfile("CertificateSubject", "Certificate Subject"));
            return columns;
        }

        /// <summary>
        /// Base details come first, then the Triggers and Actions grids in the SubDetails context.
        /// In that context both child factories leave out their Task Name column, because every row
        /// then belongs to the one task being shown.
        /// </summary>
        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            List<IAuditItemViewModel> additionalDetails = base.GetAdditionalDetailsViewModels(auditContext, true);

            var triggersVM = new VirtualizedGridAuditItemViewModel { Name = "Triggers", AuditType = AuditType.TaskTriggers };
            triggersVM.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(triggersVM.AuditType, AuditTypeContext.SubDetails);
            additionalDetails.Add(triggersVM);

            var actionsVM = new VirtualizedGridAuditItemViewModel { Name = "Actions", AuditType = AuditType.TaskActions };
            actionsVM.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(actionsVM.AuditType, AuditTypeContext.SubDetails);
            additionalDetails.Add(actionsVM);

            return additionalDetails;
        }

        /// <summary>
        /// Uses WhitelistCachedVirtualizedGridViewModel rather than the plain cached model used by
        /// the trigger and action grids.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var gridVM = new WhitelistCachedVirtualizedGridViewModel();

            // disable ID filtering on diffs
            if (auditContext == AuditTypeContext.Comparison)
            {
                gridVM.IDFilterEnabled = false;
                gridVM.ConstituentsFiltered = false;
            }

            gridVM.BaseQuery = GetGenericBaseQuery();
            gridVM.PageQuery = GetGenericPageQuery();
            gridVM.ScrollToolTipBindingPath = "[Name]";
            // The dependency is added first so that the CheckAnalysisDependencies call that
            // follows has it in the list. RefreshOnAnalysisCompletion then reloads the grid once
            // the whitelisting analysis finishes.
            gridVM.AnalysisDependencies.Add(BelbeVia.Data.AnalysisType.MD5Whitelisting);
            gridVM.CheckAnalysisDependencies();
            gridVM.RefreshOnAnalysisCompletion = true;
            return gridVM;
        }
    }

    /// <summary>
    /// Virtual only audit type displaying triggers underlying a 
    /// specific task.
    /// </summary>
    public class TaskTriggerAuditTypeFactory : AuditTypeFactoryBase
    {
        public TaskTriggerAuditTypeFactory()
        {
            AuditType = AuditType.TaskTriggers;
            MasterTableName = "TaskTriggers";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/TaskAuditTypeTemplates.xaml";
        }

        /// <summary>
        /// The Task Name column takes its value from the parent Tasks row's Name, which the page
        /// query selects. It is added only outside SubDetails.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var columns = new ColumnProfiles(AuditType, auditContext);
            columns.AddColumn(new ColumnProfile("SessionChangeType", "Session Change Type") { Width = 100 });
            columns.AddColumn(new BooleanColumnProfile("TaskEnabled", "Enabled"));
            columns.AddColumn(new DateTimeColumnProfile("TaskBegin", "Begin"));
            columns.AddColumn(new DateTimeColumnProfile("TaskEnd", "End"));
            columns.AddColumn(new ColumnProfile("Frequency", "Frequency"));
            columns.AddColumn(new DurationColumnProfile("MaxRunTime", "Max Run Time"));
            columns.AddColumn(new DurationColumnProfile("TaskDelay", "Delay"));
            columns.AddColumn(new ColumnProfile("Subscription", "Subscription"));
            columns.AddColumn(new UsernameColumnProfile("Username", "Username"));
            columns.AddColumn(new ColumnProfile("ValueQueries", "Value Queries"));

            if (auditContext != AuditTypeContext.SubDetails)
            {
                columns.AddColumn(new ColumnProfile("Name", "Task Name"));
            }

            return columns;
        }

        /// <summary>
        /// Details, tag menu and constituent filtering are off in every context. Unlike the task
        /// grid, there is no Comparison branch, so the ID filter keeps its default.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var gridVM = new CachedVirtualizedGridViewModel();

            gridVM.ConstituentsFiltered = false;
            gridVM.IsDetailsEnabled = false;
            gridVM.IsTagMenuEnabled = false;

            // The left join on master.TaskID keeps triggers whose task row is missing, with a null
            // ParentID. Only {0} is formatted; the percent-delimited tokens stay in the string as
            // written.
            gridVM.BaseQuery = string.Format(
                "SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM {0} master LEFT OUTER JOIN Tasks parent " +
                "ON parent.ID = master.TaskID %WHERE CLAUSE% %SORT CLAUSE%;",
                MasterTableName);

            // The page query joins the cached rows back to TaskTriggers on c.MasterID, the
            // MasterID alias from the base query, and adds parent.Name.
            gridVM.PageQuery = string.Format(
                "SELECT DISTINCT(c.rowid) as cachID, master.*, parent.Name FROM %CACHEDTABLENAME% c " +
                "INNER JOIN {0} master ON master.ID = c.MasterID LEFT OUTER JOIN Tasks parent " +
                "ON parent.ID = master.TaskID %PAGING CLAUSE%",
                MasterTableName);

            // In SubDetails the Name column is not added, but the page query still selects
            // parent.Name, so the tooltip keeps a value.
            gridVM.ScrollToolTipBindingPath = "[Name]";

            return gridVM;
        }
    }

    /// <summary>
    /// Virtual only audit type displaying actions underlying a 
    /// specific task.
    /// </summary>
    public class TaskActionAuditTypeFactory : AuditTypeFactoryBase
    {
        public TaskActionAuditTypeFactory()
        {
            AuditType = AuditType.TaskActions;
            MasterTableName = "TaskActions";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/TaskAuditTypeTemplates.xaml";
        }

        /// <summary>
        /// Executable, email, message and COM fields share one grid. The hash and signature columns
        /// use action-prefixed names that exist only as aliases in the queries below, so renaming
        /// an alias means changing it here and in both queries.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var columns = new ColumnProfiles(AuditType, auditContext);
            columns.AddColumn(new ColumnProfile("ActionType", "Type") { Width = 100 });
            columns.AddColumn(new FilePathColumnProfile("ExecProgramPath", "Executable Path"));
            columns.AddColumn(new ColumnProfile("ExecArguments", "Executable Arguments"));
            columns.AddColumn(new FilePathColumnProfile("ExecWorkingDirectory", "Working Directory"));
            columns.AddColumn(new ColumnProfile("EmailFrom", "Email From"));
            columns.AddColumn(new ColumnProfile("EmailTo", "Email To"));
            columns.AddColumn(new ColumnProfile("EmailCC", "Email CC"));
            columns.AddColumn(new ColumnProfile("EmailBCC", "Email BCC"));
            columns.AddColumn(new ColumnProfile("EmailSubject", "Email Subject"));
            columns.AddColumn(new ColumnProfile("EmailBody", "Email Body"));
            columns.AddColumn(new ColumnProfile("EmailAttachments", "Email Attachments"));
            columns.AddColumn(new ColumnProfile("EmailReplyTo", "Email Reply To"));
            columns.AddColumn(new ColumnProfile("EmailServer", "Email Server"));
            columns.AddColumn(new BooleanColumnProfile("ShowMessageBody", "Show Message Body"));
            columns.AddColumn(new BooleanColumnProfile("ShowMessageTitle", "Show Message Title"));
            columns.AddColumn(new ColumnProfile("COMClassID", "COM Class ID"));
            columns.AddColumn(new ColumnProfile("COMData", "COM Data"));
            // MD5ColumnAlias names actionMD5, the alias both queries give to master.MD5. The bound
            // field is the separate alias actionIsMD5InWhitelist.
            columns.AddColumn(new MD5ColumnProfile("actionIsMD5InWhitelist", "MD5") { MD5ColumnAlias = "actionMD5" });
            columns.AddColumn(new SHA1ColumnProfile("actionSHA1", "SHA1"));
            columns.AddColumn(new SHA256ColumnProfile("actionSHA256", "SHA256"));
            columns.AddColumn(new BooleanColumnProfile("actionSignatureExists", "Signature Exists"));
            columns.AddColumn(new BooleanColumnProfile("actionSignatureVerified", "Signature Verified"));
            columns.AddColumn(new ColumnProfile("actionSignatureDescription", "Signature Description"));
            columns.AddColumn(new ColumnProfile("actionCertificateIssuer", "Certificate Issuer"));
            columns.AddColumn(new ColumnProfile("actionCertificateSubject", "Certificate Subject"));

            if (auditContext != AuditTypeContext.SubDetails)
            {
                columns.AddColumn(new ColumnProfile("Name", "Task Name"));
            }

            return columns;
        }

        /// <summary>
        /// This grid uses the same fixed flags as the trigger grid, with no Comparison branch.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var gridVM = new CachedVirtualizedGridViewModel();

            gridVM.ConstituentsFiltered = false;
            gridVM.IsDetailsEnabled = false;
            gridVM.IsTagMenuEnabled = false;

            // Besides MasterID and ParentID, the base query selects the hash and signature fields
            // under their action-prefixed aliases. This is the same set of aliases the page query
            // exposes.
            gridVM.BaseQuery = string.Format(
                "SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID, master.MD5 as actionMD5, master.SHA1 as actionSHA1, " +
                "master.SHA256 as actionSHA256, master.IsMD5InWhitelist as actionIsMD5InWhitelist, master.SignatureExists as actionSignatureExists, " +
                "master.SignatureVerified as actionSignatureVerified, master.SignatureDescription as actionSignatureDescription, master.CertificateIssuer as actionCertificateIssuer, " +
                "master.CertificateSubject as actionCertificateSubject FROM {0} master LEFT OUTER JOIN Tasks parent " +
                "ON parent.ID = master.TaskID %WHERE CLAUSE% %SORT CLAUSE%;",
                MasterTableName);

            // master.* already returns the unprefixed hash and signature fields. The aliased
            // copies are added after it, along with parent.Name.
            gridVM.PageQuery = string.Format(
                "SELECT DISTINCT(c.rowid) as cachID, master.*, parent.Name, master.MD5 as actionMD5, master.SHA1 as actionSHA1, " +
                "master.SHA256 as actionSHA256, master.IsMD5InWhitelist as actionIsMD5InWhitelist, master.SignatureExists as actionSignatureExists, " +
                "master.SignatureVerified as actionSignatureVerified, master.SignatureDescription as actionSignatureDescription, master.CertificateIssuer as actionCertificateIssuer, " +
                "master.CertificateSubject as actionCertificateSubject FROM %CACHEDTABLENAME% c " +
                "INNER JOIN {0} master ON master.ID = c.MasterID LEFT OUTER JOIN Tasks parent " +
                "ON parent.ID = master.TaskID %PAGING CLAUSE%",
                MasterTableName);

            gridVM.ScrollToolTipBindingPath = "[Name]";
            // As with the task grid, the whitelisting dependency is registered before the check,
            // and the grid reloads when that analysis completes.
            gridVM.AnalysisDependencies.Add(BelbeVia.Data.AnalysisType.MD5Whitelisting);
            gridVM.CheckAnalysisDependencies();
            gridVM.RefreshOnAnalysisCompletion = true;
            return gridVM;
        }
    }
}
