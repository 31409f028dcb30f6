/*
 * Describes one timeline field: a field path, the AuditType it belongs to and an on/off flag. Each
 * property raises PropertyChanging before and PropertyChanged after a real change. Instances sort
 * by FieldName, and ShallowCopy lets a caller take an independent copy of a field.
 */
using System;
using System.ComponentModel;

namespace BelbeVia
{
    public class TimelineField : IComparable<TimelineField>, INotifyPropertyChanged, INotifyPropertyChanging
    {
        public TimelineField()
        {
        }
        /// <summary>
        /// The setters run here too, but no handler can be attached yet, so nothing is notified.
        /// </summary>
        public TimelineField( string fieldName, AuditType auditType, bool fieldValue )
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
            FieldType = auditType;
        }

        /// <summary>
        /// MemberwiseClone copies every field, including the backing delegates of both events, so
        /// the copy starts with the same handlers the original had at that moment. The name, flag
        /// and type are a string, a bool and an enum, so later changes to the copy's properties do
        /// not affect the original.
        /// </summary>
        public TimelineField ShallowCopy()
        {
            return (TimelineField)this.MemberwiseClone();
        }
        /// <summary>
        /// Uses the culture-sensitive string.CompareTo. Both this FieldName and that must be
        /// non-null, or a NullReferenceException is thrown.
        /// </summary>
        public int CompareTo( TimelineField that )
        {
            return FieldName.CompareTo( that.FieldName );
        }

        private string fieldName;

        public string FieldName
        {
            get { return fieldName; }
            // Strings compare by value here, so assigning an equal string raises no events.
            set
            {
                if( value != fieldName ) {
                    this.OnPropertyChanging( "FieldName" );
                    fieldName = value;
                    this.OnPropertyChanged( "FieldName" );
                }
            }
        }

        private bool fieldValue;

        public bool FieldValue
        {
            get { return fieldValue; }
            set
            {
                if( value != fieldValue ) {
                    this.OnPropertyChanging( "FieldValue" );
                    fieldValue = value;
                    this.OnPropertyChanged( "FieldValue" );
                }
            }
        }

        private AuditType fieldType;

        public AuditType FieldType
        {
            get { return fieldType; }
            set
            {
                if( value != fieldType) {
                    this.OnPropertyChanging( "FieldType" );
                    fieldType = value;
                    this.OnPropertyChanged( "FieldType" );
                }
            }
        }

        #region INotifyPropertyChanging
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging( string property )
        {
            if( this.PropertyChanging != null ) {
                this.PropertyChanging( this, new PropertyChangingEventArgs( property ) );
            }
        }
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged( string property )
        {
            if( this.PropertyChanged != null ) {
                this.PropertyChanged( this, new PropertyChangedEventArgs( property ) );
            }
        }
        #endregion
    }
}
