/*
 * Represents a bug item that holds the build it was found in, along with two derived build names.
 * FoundIn is recomputed from Build whenever the Build property changes, and FixedIn is read on
 * demand from the custom fields. GetURL formats the item Id into a shared URL pattern.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    public class Bug : ItemsBase
    {
        /// <summary>
        /// Public and mutable, so it can be replaced at runtime; {0} receives the Id.
        /// </summary>
        public static string TargetProcessUrlFormat = "https://tp.example/TargetProcess2/Project/QA/Bug/View.aspx?BugID={0}";
        // build
        [XmlElement]
        private Build build;

        public Build Build
        {
            get { return build; }
            set
            {
                // Events fire only when a different Build instance is assigned; assigning the same
                // one does nothing.
                if (value != build)
                {
                   OnPropertyChanging("Build");
                   build = value;
                   OnPropertyChanged("Build");
                }
            }
        }

        /// <summary>
        /// Keeps FoundIn in step with Build: a null Build clears it, otherwise the build name is
        /// copied.
        /// </summary>
        public void OnBuildChanged()
        {
            if (Build == null)
            {
                this.FoundIn = null;
                return;
            }
            this.FoundIn = Build.Name;
        }

        // found in build
        [XmlIgnore]
        public string FoundIn { get; set; }

        // fixed in build read from custom fields
        [XmlIgnore]
        public string FixedIn
        {
            // Scans every custom field without stopping, so if several are named "Fixed in Build"
            // the last one with a value wins, e.g. values "1.2" then "1.3" give "1.3". Returns
            // null when CustomFields is null or no field matches.
            get
            {
                String fixedIn = null;
                if (CustomFields != null)
                {
                    foreach (Field field in CustomFields)
                    {
                        if (field != null && field.Value != null &&
                            !String.IsNullOrEmpty(field.Name) && field.Name == "Fixed in Build")
                        {
                            fixedIn = field.Value.Name;
                        }
                    }
                }
                return fixedIn;
            }
        }

        public override string GetURL()
        {
            // A null or empty Id yields no URL.
            if (String.IsNullOrEmpty(Id))
                return null;
            return String.Format(TargetProcessUrlFormat, Id);
        }

        /// <summary>
        /// FoundIn is updated before the base class notifies listeners, so handlers for "Build"
        /// already see the new value.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Build":
                    OnBuildChanged();
                    break;
            }
            base.OnPropertyChanged(property);
        }
    }
}
