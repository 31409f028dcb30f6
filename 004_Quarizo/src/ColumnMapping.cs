/*
 * Describes how one source column is turned into output: the action to take, the column and target
 * term, format strings, an optional condition and content type, and the columns that feed a
 * comment. Two mappings are equal when all of these settings match, with the comment column lists
 * compared through CollectionUtils.CollectionsEqual.
 */
using System;
using System.Collections.Generic;

namespace Quarizo
{
    public class ColumnMapping
    {
        /// <summary>
        /// Skip is the first member, so it is the value of Action on a newly created mapping until
        /// something sets it.
        /// </summary>
        public enum MappingAction
        {
            Skip,
            CreateIndicatorItem,
            CreateAndIndicator,
            CreateOrIndicator,
            SetComment,
        }

        public MappingAction Action { get; set; }
        
        /// <summary>
        /// Gets or sets the source column name.
        /// </summary>
        /// <value>The name of the source column.</value>
        public string SourceColumnName { get; set; }
        
        /// <summary>
        /// Gets or sets the target term text.
        /// </summary>
        /// <value>The target term.</value>
        public string TargetTermText { get; set; }

        public string StringFormat { get; set; }

        public List<string> CommentColumnNames { get; set; }
        public string CommentStringFormat { get; set; }

        public string Condition { get; set; }
        public string ContentType { get; set; }

        /// <summary>
        /// String settings compare by value with ==, so two null values count as a match.
        /// </summary>
        public override bool Equals(object obj)
        {
            ColumnMapping other = obj as ColumnMapping;
            if (other == null) { return false; }

            return
                Action == other.Action &&
                CommentStringFormat == other.CommentStringFormat &&
                Condition == other.Condition &&
                ContentType == other.ContentType &&
                SourceColumnName == other.SourceColumnName &&
                StringFormat == other.StringFormat &&
                TargetTermText == other.TargetTermText &&
                CollectionUtils.CollectionsEqual(CommentColumnNames, other.CommentColumnNames);
        }
    }
}
