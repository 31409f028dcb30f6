using System;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// The audit script shown and edited in the load-configuration wizard (read-only in the
    /// session information). For an IOC collection BaseScript holds the script the indicators
    /// need; the edited Script is checked again whenever it changes.
    /// </summary>
    public class ScriptEditorViewModel : UserViewModel
    {
        #region Private Data Members

        private IScriptAdapter script;
        private IScriptAdapter baseScript;
        private bool useIocs;
        private bool isReadOnly;

        #endregion

        #region Properties

        /// <summary>
        /// The script being edited.
        /// </summary>
        public IScriptAdapter Script
        {
            get { return script; }
            set
            {
                if (value != script)
                {
                    OnPropertyChanging("Script");
                    if (script != null)
                    {
                        script.Modified -= Script_Modified;
                    }
                    script = value;
                    if (script != null)
                    {
                        script.Modified += Script_Modified;
                        script.ValidateScript();
                    }
                    OnPropertyChanged("Script");
                }
            }
        }

        /// <summary>
        /// The script the chosen IOCs need; null without IOCs.
        /// </summary>
        public IScriptAdapter BaseScript
        {
            get { return baseScript; }
            set
            {
                if (value != baseScript)
                {
                    OnPropertyChanging("BaseScript");
                    baseScript = value;
                    OnPropertyChanged("BaseScript");
                }
            }
        }

        /// <summary>
        /// Whether the script was made from IOCs.
        /// </summary>
        public bool UseIocs
        {
            get { return useIocs; }
            set
            {
                if (value != useIocs)
                {
                    OnPropertyChanging("UseIocs");
                    useIocs = value;
                    OnPropertyChanged("UseIocs");
                }
            }
        }

        /// <summary>
        /// Whether the script can only be viewed.
        /// </summary>
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                if (value != isReadOnly)
                {
                    OnPropertyChanging("IsReadOnly");
                    isReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        #endregion

        #region Event Handlers

        private void Script_Modified(object sender, EventArgs e)
        {
            IScriptAdapter modified = sender as IScriptAdapter;
            if (modified != null)
            {
                modified.ValidateScript();
            }
            OnPropertyChanged("Script");
        }

        #endregion
    }
}
