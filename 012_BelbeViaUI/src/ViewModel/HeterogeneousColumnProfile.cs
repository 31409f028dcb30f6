/*
 * A column profile for a string column with the Heterogeneous logical type. Its cells summarize
 * rows of differing audit types. Its find filter matches a search term across several underlying
 * fields joined by OR. Its export text is built by TemplateBoundConverter, keyed on the row's
 * AuditType. GetTriggers reads a grid column's cell-template DataTriggers into a map from trigger
 * value to first-setter text, and adds each entry on the main window's dispatcher thread.
 */
namespace BelbeVia.UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows;
    using Xceed.Wpf.DataGrid;

    public class HeterogeneousColumnProfile : ColumnProfile
    {
        private delegate void GetResourceDict(FrameworkTemplate ft, ref int returnval);
        private delegate Dictionary<string,string> triggercollector(Column c);

        /// <summary>
        /// The key is each trigger's Value text and the value is the text of its first setter.
        /// Dispatcher.Invoke waits for each add to finish, so the map is complete when returned.
        /// Two triggers with the same value make Dictionary.Add throw.
        /// </summary>
        public Dictionary<string,string> GetTriggers(Column c)
        {
            Dictionary<string, string> templatemap = new Dictionary<string,string>();

            foreach (DataTrigger t in c.CellContentTemplate.Triggers)
            {
                Application.Current.MainWindow.Dispatcher.Invoke(
                    (System.Threading.ThreadStart)(() =>
                        {
                            templatemap.Add(t.Value.ToString(), t.Setters[0].ToString());
                        }
                        ), System.Windows.Threading.DispatcherPriority.Normal);
            }
            return templatemap;
        }


        public HeterogeneousColumnProfile()
        {
        }

        public HeterogeneousColumnProfile(string column)
            : this(column, column)
        {
        }

        public HeterogeneousColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            // Sorting is turned off and IsVirtual is set; searching goes through GetFindFilter
            // over the underlying fields instead of this column's own value.
            this.LogicalType = LogicalType.Heterogeneous;
            this.DataType = typeof(string);
            this.AllowSort = false;
            this.IsVirtual = true;
            this.Width = 150;
        }

        /// <summary>
        /// Builds twelve Like conditions (eight summary fields, the user name, two PID fields and
        /// the normalized path) joined by OR, so a match in any one of them selects the row. Only
        /// field and operator are set here.
        /// </summary>
        public override IFilterSpec GetFindFilter()
        {
            var filterComplex = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "Summary1", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "Summary2", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "Summary3", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "Summary4", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "Summary5", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "Summary6", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "Summary7", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "Summary8", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "UniqueUsername", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "UniquePID1", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "UniquePID2", FilterOperator = FilterOperator.Like });
            filterComplex.Filters.Add(new SimpleFilterSpec { FilterField = "NormalizedPath", FilterOperator = FilterOperator.Like });
            return filterComplex;
        }

        public static void GetResourceInDictionary(FrameworkTemplate template, ResourceDictionary returnval)
        {
            returnval = template.Resources as ResourceDictionary;
        }

        public override object ConvertValueToExportString(object value, object item)
        {
            object returnval = null;

            // Only DataRowView items get a template-based summary. Other items, or a null summary,
            // fall back to the raw value, which is returned without the base export conversion.
            var dataRow = item as DataRowView;
            if (dataRow != null)
            {
                // The row's AuditType column must hold the name of an AuditType member; Enum.Parse
                // throws on a null or unknown name.
                var auditType = (AuditType)Enum.Parse(typeof(AuditType), dataRow["AuditType"] as string);
                returnval = ValueConverters.TemplateBoundConverter.GetItemSummaryExportString(item, auditType);
            }

            if (returnval == null)
            {
                returnval = value;
            }

            return returnval;
        }
    }
}
