/*
 * A view model for one trust category of modules. It holds a fraction in Value and derives from it
 * a whole-number Percentage, a Title, a Description and, for three factor categories, a colour
 * string. Setting Value raises OnPropertyChanged("Value"), which the override sends to
 * OnValueChanged. OnValueChanged clamps the percentage and then calls ConfigureFields to rebuild
 * the text. Changing TrustStatus alone does not rebuild anything. Brush is parsed from BrushString
 * each time it is read.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using ElleRia.Converters;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    public class ModuleCategoryViewModel : UserViewModel
    {
        /// <summary>
        /// Order matters here: Value's change handler calls ConfigureFields, which reads
        /// TrustStatus. Passing -1 (the field's starting value) raises no change, so Title and
        /// Description stay null.
        /// </summary>
        public ModuleCategoryViewModel(TrustStatus trust, double value)
        {
            TrustStatus = trust;
            Value = value;
        }

        /// <summary>
        /// Each status gets a title and a description that starts with the formatted Value
        /// left-aligned in four characters. A status not listed leaves the fields untouched. Only
        /// Ignored, PositiveFactor and NegativeFactor set BrushString; the others keep whatever it
        /// already held.
        /// </summary>
        private void ConfigureFields()
        {
            BrushConverter brushConvert = new BrushConverter();

            var converter = new PercentageConverter();

            if (TrustStatus == TrustStatus.ImplicitlyTrusted)
            {
                Title = "Implicitly Trusted";
                // The threshold is read from the Malware Rating Index configuration on every call
                // and is formatted by the same PercentageConverter as Value.
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), string.Format("Trusted because they were found in {0} of all processes", converter.Convert(BelbeVia.Data.MalwareRatingIndexRulesConfiguration.OpenMalwareRatingIndexConfiguration().ImplicitTrustThreshold, null, null, null)));
                return;
            }
            else if (TrustStatus == TrustStatus.DigitallySignedAndVerified)
            {
                Title = "Digitally Signed and Verified";
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), "Trusted because Digital Signatures existed and were verified");
                return;
            }
            else if (TrustStatus == TrustStatus.UserTrusted)
            {
                Title = "User Trusted";
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), "Trusted on request of the user");
                return;
            }
            else if (TrustStatus == TrustStatus.Untrusted)
            {
                Title = "Untrusted";
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), string.Format("Untrusted Because they were not signed, verified, or found in {0} of all processes", converter.Convert(BelbeVia.Data.MalwareRatingIndexRulesConfiguration.OpenMalwareRatingIndexConfiguration().ImplicitTrustThreshold, null, null, null)));
                return;
            }
            else if (TrustStatus == TrustStatus.UserUnTrusted)
            {
                Title = "User Untrusted";
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), "Untrusted on request of the user");
                return;
            }
            else if (TrustStatus == TrustStatus.Ignored)
            {
                Title = "Ignored Factors";
                BrushString = "#223342";
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), "Ignored due to Malware Risk Index configuration settings");
                return;
            }
            else if (TrustStatus == TrustStatus.PositiveFactor)
            {
                Title = "Positive Factors";
                BrushString = "#00548b";
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), "Factors that positively affected the MRI Score");
                return;
            }
            else if (TrustStatus == TrustStatus.NegativeFactor)
            {
                Title = "Negative Factors";
                BrushString = "#d30600";
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), "Factors that negatively affected the MRI Score");
                return;
            }
            else if (TrustStatus == TrustStatus.Injected)
            {
                Title = "Injected";
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), "Identified as being injected");
                return;
            }
            else if (TrustStatus == TrustStatus.Unknown)
            {
                Title = "Unknown";
                Description = string.Format("{0,-4}{1}", converter.Convert(Value, null, null, null), "Modules that did not affect the score");
                return;
            }
        }

        #region Data Properties

        private TrustStatus trustStatus;
        public TrustStatus TrustStatus
        {
            get
            {
                return this.trustStatus;
            }
            set
            {
                // Like the other setters in this class, this raises Changing and Changed only when
                // the value differs, so assigning the same status again does nothing.
                if (value != trustStatus)
                {
                    this.OnPropertyChanging("TrustStatus");
                    this.trustStatus = value;
                    this.OnPropertyChanged("TrustStatus");
                }
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if (value != description)
                {
                    this.OnPropertyChanging("Description");
                    this.description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }

        private string title;
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                if (value != title)
                {
                    this.OnPropertyChanging("Title");
                    this.title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Written by OnValueChanged; setting it directly does not update Value or the text.
        /// </summary>
        private int percentage;
        public int Percentage
        {
            get
            {
                return this.percentage;
            }
            set
            {
                if (value != percentage)
                {
                    this.OnPropertyChanging("Percentage");
                    this.percentage = value;
                    this.OnPropertyChanged("Percentage");
                }
            }
        }

        /// <summary>
        /// Starts at -1, so the constructor's assignment of any other value counts as a change and
        /// builds the text.
        /// </summary>
        private double val = -1;
        public double Value
        {
            get
            {
                return this.val;
            }
            set
            {
                // Uses exact double comparison, so only a value that differs triggers
                // OnValueChanged through the override below.
                if (value != val)
                {
                    this.OnPropertyChanging("Value");
                    this.val = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Treats Value as a fraction. At or below 0 it gives 0 and above 1 it gives 100; in
        /// between, Value is scaled and rounded with Math.Round's round-half-to-even default. For
        /// example, 0.456 becomes 45.6 and then 46, while 0.125 becomes 12.5 and then 12.
        /// </summary>
        public void OnValueChanged()
        {
            if (Value <= 0)
            {
                Percentage = 0;
            }
            else if (Value > 1)
            {
                Percentage = 100;
            }
            else
            {
                Percentage = (int)Math.Round(Value*100);
            }

            // ConfigureFields formats Value itself, not the rounded Percentage.
            this.ConfigureFields();
        }

        private string brushString;
        public string BrushString
        {
            get
            {
                return this.brushString;
            }
            set
            {
                if (value != brushString)
                {
                    this.OnPropertyChanging("BrushString");
                    this.brushString = value;
                    this.OnPropertyChanged("BrushString");
                }
            }
        }
        
        private Brush brush;
        public Brush Brush
        {
            get
            {
                if (string.IsNullOrEmpty(BrushString))
                {
                    return null;
                }

                // Creates a new brush on every read and raises no change notification of its own.
                // An empty or null string gives null, and a string BrushConverter cannot parse
                // makes it throw.
                return (Brush)new System.Windows.Media.BrushConverter().ConvertFrom(BrushString);
            }
        }

        private bool isSelected = false;
        /// <summary>
        /// A plain selection flag that no other member of this class reads.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (value != isSelected)
                {
                    this.OnPropertyChanging("IsSelected");
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion

        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Value":
                    // Runs before the base notification, so anything listening for Value sees
                    // Percentage and the text already updated.
                    this.OnValueChanged();
                    break;
            }
            base.OnPropertyChanged(property);
        }
    }
}
