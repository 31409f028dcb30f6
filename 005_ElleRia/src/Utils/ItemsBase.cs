/*
 * Serializable base for work items: name and id are stored as XML attributes, and tags,
 * description, custom fields and comments as elements. Setting EntityState to a different instance
 * raises PropertyChanging, stores the value and then raises PropertyChanged. Before the
 * PropertyChanged event fires, the item copies the new state's Name into State, so handlers
 * already read the current State. CompletedIn and Url are computed on read and left out of
 * serialization, and Url returns whatever a derived class's GetURL gives back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    public class ItemsBase : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Event handlers
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// For "EntityState", State is refreshed before listeners are notified; State itself raises
        /// no change event of its own.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            if (property == "EntityState")
            {
                this.OnEntityStateChanged();
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }

        }

        public override string ToString()
        {
            // For example, Id "12" and Name "Login" give "#12 Login".
            return string.Format("#{0} {1}", this.Id, this.Name);
        }

        [XmlAttribute()]
        public string Name { get; set; }

        [XmlAttribute()]
        public string Id { get; set; }

        [XmlElement()]
        public string Tags { get; set; }

        [XmlElement()]
        public string Description { get; set; }

        #region EntityState

        [XmlElement()]
        private EntityState entityState = null;

        public EntityState EntityState
        {
            get
            {
                return this.entityState;
            }
            set
            {
                // The object casts force a reference comparison, bypassing any == overload on
                // EntityState; assigning the same instance raises no events, while an equal but
                // distinct instance does.
                if ((object)value != (object)this.entityState)
                {
                    this.OnPropertyChanging("EntityState");
                    this.entityState = value;
                    this.OnPropertyChanged("EntityState");
                }
            }
        }

        private void OnEntityStateChanged()
        {
            // A null state clears State instead of dereferencing Name.
            if (this.EntityState == null)
            {
                State = null;
                return;
            }

            State = this.EntityState.Name;
        }

        [XmlIgnore()]
        public string State { get; set; }

        #endregion

        #region CompletedIn

        [XmlIgnore()]
        public string CompletedIn
        {
            get
            {
                string completedIn = null;
                if (CustomFields != null)
                {
                    foreach (Field cf in CustomFields)
                    {
                        // The loop does not stop at the first match, so if several fields are
                        // named "Completed in Build", the last one with a non-null Value wins;
                        // with none, the result stays null.
                        if (cf != null && cf.Value != null && !string.IsNullOrEmpty(cf.Name) && cf.Name == "Completed in Build")
                        {
                            completedIn = cf.Value.Name;
                        }
                    }
                }
            
                return completedIn;
            }
        }
        #endregion

        [XmlArray("CustomFields")]
        [XmlArrayItem("Field")]
        public List<Field> CustomFields { get; set; }

        [XmlArray("Comments")]
        [XmlArrayItem("Comment")]
        public List<Comment> Comments { get; set; }

        #region Url

        [XmlIgnore()]
        public string Url
        {
            get
            {
                return this.GetURL();
            }
        }

       
        /// <summary>
        /// Derived classes override this to supply Url; the base returns null.
        /// </summary>
        public virtual string GetURL()
        {
            return null;
        }

        #endregion

    }
}
