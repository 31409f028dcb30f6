/*
 * Builds the advanced filter view model for a grid column by switching on the column profile's
 * LogicalType. Each case first creates a parent filter, which is either a plain
 * AdvancedColumnFilterViewModel (for tag and checkbox-list filters) or an
 * AdvancedColumnFilterMultipleViewModel (for text, number, date, duration and hash filters). It
 * then assigns a type-specific ColumnFilterViewModel built from that parent's Field and the parent
 * itself. Checkbox-style filters get their option lists built here, from enum values, from the tag
 * manager's tags, or from fixed entries. A logical type with no matching case returns null, so
 * callers must handle a null result.
 */
using BelbeVia.Data;
using ElleRia.Utils;
using System;
using log4net;
using System.Collections.ObjectModel;
using System.Reflection;
using BelbeVia.UI.ValueConverters;
namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Handles the creation of the proper advanced filter, based on a column profile
    /// </summary>
    public class AdvancedColumnFilterFactory
    {
        /// <summary>
        /// Static logger shared by all calls, named after this class through reflection on the
        /// current method's declaring type.
        /// </summary>
        private static log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Public Methods

        /// <summary>
        /// Gets the appropriate advanced filter type based on the supplied column profile
        /// </summary>
        /// <param name="columnProfile">ColumnProfile corresponding to an advanced filter type</param>
        /// <returns>An instance of AdvancedColumnFilterViewModel describing the requested advanced filter</returns>
        public static AdvancedColumnFilterViewModel GetAdvancedFilter(ColumnProfile columnProfile)
        {
            // Stays null when LogicalType matches none of the cases below, and that null is what
            // the method returns.
            AdvancedColumnFilterViewModel advancedFilter = null;

            // columnProfile is dereferenced here, so a null profile throws NullReferenceException
            // before any filter is built.
            switch (columnProfile.LogicalType)
            {
                case LogicalType.DateTime:
                    {
                        // DateTime uses the Multiple parent variant, as do the other free-entry
                        // types further down, while checkbox and tag types use the plain parent.
                        advancedFilter = new AdvancedColumnFilterMultipleViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.DateTime);
                        // The parent must be constructed first because the child view model takes
                        // the parent's Field and a reference back to the parent.
                        advancedFilter.ColumnFilterViewModel = new DateTimeFilterViewModel(advancedFilter.Field, advancedFilter);

                        break;
                    }
                case LogicalType.CommentTag:
                    {
                        // Tag columns use the Tag filter type and combine two option sets, tags
                        // and comment state, in one child view model.
                        advancedFilter = new AdvancedColumnFilterViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.Tag);

                        // construct a bunch of tag filter options
                        ObservableCollection<TagFilterOption> tagOptions = new ObservableCollection<TagFilterOption>();
                        // Each option records a tag's position in the tag manager's Tags list
                        // rather than its text, and every option starts unselected.
                        foreach (string tag in UserViewModel.ApplicationManager.TagManager.Tags)
                        {
                            // IndexOf returns the first match, so if Tags held the same string
                            // twice, both options would get the index of the first occurrence.
                            int index = UserViewModel.ApplicationManager.TagManager.Tags.IndexOf(tag);
                            tagOptions.Add(new TagFilterOption(index, false));
                        }

                        // construct a bunch of comment filter options
                        ObservableCollection<CheckboxSelection> commentSelections = new ObservableCollection<CheckboxSelection>();
                        // The two comment options take ids 0 and 1, fixed display text, and the
                        // CommentState member name from Enum.GetName as the filter value.
                        CheckboxSelection comment = new CheckboxSelection(0, "Commented", Enum.GetName(typeof(CommentState), CommentState.Commented), columnProfile.AuditType);
                        commentSelections.Add(comment);
                        CheckboxSelection noComment = new CheckboxSelection(1, "Not Commented", Enum.GetName(typeof(CommentState), CommentState.NotCommented), columnProfile.AuditType);
                        commentSelections.Add(noComment);

                        // Both collections go to the child, which owns the tag and comment choices
                        // from here on.
                        advancedFilter.ColumnFilterViewModel = new TagAndCommentsFilterViewModel(advancedFilter.Field, advancedFilter, tagOptions, commentSelections);
                        break;
                    }
                case LogicalType.TrustStatus:
                    {
                        // Trust status columns get a checkbox list whose options depend on the
                        // audit type of the column.
                        advancedFilter = new AdvancedColumnFilterViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.CheckboxList);
                        ObservableCollection<CheckboxSelection> trustSelections = null;
                        trustSelections = new ObservableCollection<CheckboxSelection>();

                        // Files offers eight fixed statuses, Services two, Tasks three, and any
                        // other audit type every TrustStatus value in the order Enum.GetValues
                        // returns them.
                        switch (columnProfile.AuditType)
                        {
                            case AuditType.Files:
                                {
                                    // Each option pairs a consecutive index from 0 with display
                                    // text from EnumUtils.GetEnumStringValue and the enum member
                                    // name as the filter value.
                                    CheckboxSelection trustSelection = new CheckboxSelection(0, EnumUtils.GetEnumStringValue(TrustStatus.KNOWN_BAD), TrustStatus.KNOWN_BAD.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(1, EnumUtils.GetEnumStringValue(TrustStatus.KNOWN_GOOD), TrustStatus.KNOWN_GOOD.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(2, EnumUtils.GetEnumStringValue(TrustStatus.UNKNOWN_BAD), TrustStatus.UNKNOWN_BAD.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(3, EnumUtils.GetEnumStringValue(TrustStatus.UNKNOWN_GOOD), TrustStatus.UNKNOWN_GOOD.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(4, EnumUtils.GetEnumStringValue(TrustStatus.WHITELIST_BAD), TrustStatus.WHITELIST_BAD.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(5, EnumUtils.GetEnumStringValue(TrustStatus.WHITELIST_GOOD), TrustStatus.WHITELIST_GOOD.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(6, EnumUtils.GetEnumStringValue(TrustStatus.WHITELIST_UNKNOWN), TrustStatus.WHITELIST_UNKNOWN.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(7, EnumUtils.GetEnumStringValue(TrustStatus.REPUTATION), TrustStatus.REPUTATION.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    break;
                                }
                            case AuditType.Services:
                                {
                                    // Services restarts numbering at 0, so an index identifies an
                                    // option only within one audit type's list.
                                    CheckboxSelection trustSelection = new CheckboxSelection(0, EnumUtils.GetEnumStringValue(TrustStatus.KNOWN_GOOD), TrustStatus.KNOWN_GOOD.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(1, EnumUtils.GetEnumStringValue(TrustStatus.SUSPICIOUS), TrustStatus.SUSPICIOUS.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    break;
                                }
                            case AuditType.Tasks:
                                {
                                    // Tasks includes TrustStatus.Unknown, which the Files and
                                    // Services lists leave out.
                                    CheckboxSelection trustSelection = new CheckboxSelection(0, EnumUtils.GetEnumStringValue(TrustStatus.KNOWN_GOOD), TrustStatus.KNOWN_GOOD.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(1, EnumUtils.GetEnumStringValue(TrustStatus.UNKNOWN_GOOD), TrustStatus.UNKNOWN_GOOD.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    trustSelection = new CheckboxSelection(2, EnumUtils.GetEnumStringValue(TrustStatus.Unknown), TrustStatus.Unknown.ToString(), columnProfile.AuditType);
                                    trustSelections.Add(trustSelection);
                                    break;
                                }
                            default:
                                {
                                    // i counts from 0 independently of the enum's underlying
                                    // values, so indexes stay consecutive even if those values
                                    // have gaps.
                                    int i = 0;
                                    foreach (TrustStatus status in Enum.GetValues(typeof(TrustStatus)))
                                    {
                                        CheckboxSelection trustSelection = new CheckboxSelection(i, EnumUtils.GetEnumStringValue(status), status.ToString(), columnProfile.AuditType);
                                        trustSelections.Add(trustSelection);
                                        i++;
                                    }
                                    break;
                                }
                        }// end switch

                        // Undetermined is always appended last with index equal to the current
                        // count, which keeps the numbering gap-free: 8 for Files, 2 for Services,
                        // 3 for Tasks. Its display text and filter value are both the literal
                        // "Undetermined".
                        CheckboxSelection undeterminedSelection = new CheckboxSelection(trustSelections.Count, "Undetermined", "Undetermined", columnProfile.AuditType);
                        trustSelections.Add(undeterminedSelection);
                        // The child receives the finished list, including Undetermined, so items
                        // must all be added before this point.
                        advancedFilter.ColumnFilterViewModel = new TrustStatusFilterViewModel(advancedFilter.Field, advancedFilter, trustSelections);

                        break;
                    }
                case LogicalType.Bool:
                    {
                        advancedFilter = new AdvancedColumnFilterViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.CheckboxList);
                        ObservableCollection<CheckboxSelection> boolSelections = null;
                        boolSelections = new ObservableCollection<CheckboxSelection>();
                        CheckboxSelection boolSelection;

                        // Boolean columns get exactly two options with filter values "1" and "0".
                        // The display text prefixes the column's DisplayName, so a column named
                        // Enabled shows "Enabled is selected".
                        boolSelection = new CheckboxSelection(0, columnProfile.DisplayName + " is selected", "1", columnProfile.AuditType);
                        boolSelections.Add(boolSelection);
                        boolSelection = new CheckboxSelection(1, columnProfile.DisplayName + " is not selected", "0", columnProfile.AuditType);
                        boolSelections.Add(boolSelection);
                        advancedFilter.ColumnFilterViewModel = new CheckboxListFilterViewModel(advancedFilter.Field, advancedFilter, boolSelections);

                        break;
                    }
                case LogicalType.MRIBadge:
                    {
                        advancedFilter = new AdvancedColumnFilterViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.CheckboxList);
                        ObservableCollection<CheckboxSelection> mriSelections = null;
                        mriSelections = new ObservableCollection<CheckboxSelection>();
                        // Unlike the trust list, each badge's index is its underlying enum value
                        // cast to int, so any gaps in BadgeType values carry through to the
                        // indexes.
                        foreach (MRIBadgeFilterViewModel.BadgeType badge in Enum.GetValues(typeof(MRIBadgeFilterViewModel.BadgeType)))
                        {
                            // The display text comes from
                            // EnumToFriendlyNameConverter.GetEnumDescription cast to string, and
                            // the member name serves as the filter value.
                            CheckboxSelection mriSelection = new CheckboxSelection((int) badge, (string)EnumToFriendlyNameConverter.GetEnumDescription(badge), badge.ToString(), columnProfile.AuditType);
                            mriSelections.Add(mriSelection);
                        }
                        advancedFilter.ColumnFilterViewModel = new MRIBadgeFilterViewModel(advancedFilter.Field, advancedFilter, mriSelections);
                        break;
                    }
                // All of these text-like types share the same String filter type and plain string
                // child view model.
                case LogicalType.String:
                case LogicalType.Directory:
                case LogicalType.File:
                case LogicalType.ProcessImage:
                case LogicalType.Service:
                case LogicalType.Task:
                case LogicalType.RegKey:
                case LogicalType.RegValueName:
                case LogicalType.RegValueData:
                case LogicalType.FirewallRuleName:
                case LogicalType.Description:
                case LogicalType.TaskEventTriggerCollection:
                    {
                        advancedFilter = new AdvancedColumnFilterMultipleViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.String);
                        advancedFilter.ColumnFilterViewModel = new StringFilterViewModel(advancedFilter.Field, advancedFilter);

                        break;
                    }
                case LogicalType.HeterogeneousStringList:
                    {
                        // Uses the same String filter type as plain text but a heterogeneous child
                        // view model for columns holding mixed string lists.
                        advancedFilter = new AdvancedColumnFilterMultipleViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.String);
                        advancedFilter.ColumnFilterViewModel = new HeterogeneousFilterViewModel(advancedFilter.Field, advancedFilter);

                        break;
                    }
                // Ports and the firewall rule default action are filtered as single numbers, the
                // same way as plain numeric columns.
                case LogicalType.Numeric:
                case LogicalType.Port:
                case LogicalType.FirewallRuleDefaultAction:
                    {
                        advancedFilter = new AdvancedColumnFilterMultipleViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.SingleNumber);
                        advancedFilter.ColumnFilterViewModel = new SingleNumberFilterViewModel(advancedFilter.Field, advancedFilter);

                        break;
                    }
                case LogicalType.IntegerRange:
                    {
                        // Integer ranges use a dedicated NumberRange type, and the variant with
                        // units below uses its own filter type and child.
                        advancedFilter = new AdvancedColumnFilterMultipleViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.NumberRange);
                        advancedFilter.ColumnFilterViewModel = new NumberRangeFilterViewModel(advancedFilter.Field, advancedFilter);

                        break;
                    }
                case LogicalType.IntegerRangeWithUnits:
                    {
                        advancedFilter = new AdvancedColumnFilterMultipleViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.NumberRangeWithUnits);
                        advancedFilter.ColumnFilterViewModel = new NumberRangeWithUnitsFilterViewModel(advancedFilter.Field, advancedFilter);

                        break;
                    }
                case LogicalType.ByteArray:
                    {
                        // Byte arrays share the String filter type but get a hex-entry child view
                        // model.
                        advancedFilter = new AdvancedColumnFilterMultipleViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.String);
                        advancedFilter.ColumnFilterViewModel = new HexFilterViewModel(advancedFilter.Field, advancedFilter);

                        break;
                    }
                case LogicalType.Duration:
                    {
                        // Durations have their own filter type and child view model.
                        advancedFilter = new AdvancedColumnFilterMultipleViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.Duration);
                        advancedFilter.ColumnFilterViewModel = new DurationFilterViewModel(advancedFilter.Field, advancedFilter);

                        break;
                    }
                // All three hash types share one hash child view model under the String filter
                // type.
                case LogicalType.MD5:
                case LogicalType.SHA1:
                case LogicalType.SHA256:
                    {
                        advancedFilter = new AdvancedColumnFilterMultipleViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.String);
                        advancedFilter.ColumnFilterViewModel = new HashFilterViewModel(advancedFilter.Field, advancedFilter);

                        break;
                    }
                case LogicalType.Alert:
                    {
                        //picking out checkboxes.
                        advancedFilter = new AdvancedColumnFilterViewModel(columnProfile, AdvancedColumnFilterViewModel.ColumnFilterType.CheckboxList);
                        ObservableCollection<CheckboxSelection> trustSelections = null;
                        trustSelections = new ObservableCollection<CheckboxSelection>();

                        foreach (AlertFilterViewModel.AlertCheckboxes alertCheckboxSelection in Enum.GetValues(typeof(AlertFilterViewModel.AlertCheckboxes)))
                        {
                            // The index is the AlertCheckboxes underlying value, and the display
                            // text comes from the enum description.
                            CheckboxSelection trustSelection = new CheckboxSelection((int)alertCheckboxSelection, (string)EnumToFriendlyNameConverter.GetEnumDescription(alertCheckboxSelection), alertCheckboxSelection.ToString(), columnProfile.AuditType);
                            trustSelections.Add(trustSelection);
                        }
                        advancedFilter.ColumnFilterViewModel = new AlertFilterViewModel(advancedFilter.Field, advancedFilter, trustSelections);

                        break;
                    }
            }

            // At this point the result is null or a parent whose ColumnFilterViewModel has already
            // been assigned.
            return advancedFilter;
        }

        #endregion
    }
}
