/*
 * A string filter for hash columns that drops three pattern operators. When the column profile is
 * an MD5ColumnProfile, it filters on that profile's MD5ColumnAlias instead of the default field.
 */
using System;
using System.Collections.Generic;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    public class HashFilterViewModel : StringFilterViewModel
    {
        public HashFilterViewModel(string alias, AdvancedColumnFilterViewModel parent)
            : base(alias, parent)
        {
            AllowedOperators.Remove(FilterOperator.Like);
            AllowedOperators.Remove(FilterOperator.NotLike);
            AllowedOperators.Remove(FilterOperator.StartsWith);

            FilterAs = FilterOperator.Like;

            if (ParentViewModel.Profile is MD5ColumnProfile)
            {
                Field = ((MD5ColumnProfile)(ParentViewModel.Profile)).MD5ColumnAlias;
            }
        }
    }
}
