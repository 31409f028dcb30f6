/*
 * Exports a list of indicators by serializing each one to XML and running an XSLT stylesheet over
 * it, writing every result to one shared StreamWriter. Callers set IocsToExport, XsltPath,
 * XsltParameters and OutputStream, and Settings if they use CheckRequirements, then call Run. Each
 * property setter raises PropertyChanged with the property's name when a handler is attached. Run
 * stores true or the caught exception in Result, which Exception exposes, and then raises
 * RunCompleted. The two events take lock-free add and remove, so handlers can be attached from
 * several threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using Quarizo.Model;

namespace Quarizo
{
    public class XsltIndicatorOfCompromiseExportCommand : IIocListExportCommand, ICommand, ElleRia.Utils.IRunnableCommand, INotifyPropertyChanged
    {
        /// <summary>
        /// The *MemberName statics cache each property's name for PropertyChanged. Each one is
        /// filled on the first set that has a subscriber and is shared by all instances.
        /// </summary>
        private static string _SettingsMemberName;
        private NameValueCollection _Settings;
        private static string _OutputStreamMemberName;
        private StreamWriter _OutputStream;
        private static string _IocsToExportMemberName;
        private IList<IndicatorOfCompromise> _IocsToExport;
        private PropertyChangedEventHandler propertyChangedHandler;
        private EventHandler runCompletedHandler;
        private static string _ResultMemberName;
        private object _Result;
        private static string _XsltPathMemberName;
        private string _XsltPath;
        private static string _XsltParametersMemberName;
        private string _XsltParameters;

        public virtual NameValueCollection Settings
        {
            get
            {
                return this._Settings;
            }
            set
            {
                this._Settings = value;
                // With no subscriber the setter stops right after storing the value, so the name
                // lookup below is skipped.
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                if (propertyChangedEventHandler == null)
                    return;
                if (XsltIndicatorOfCompromiseExportCommand._SettingsMemberName == null)
                    XsltIndicatorOfCompromiseExportCommand._SettingsMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(XsltIndicatorOfCompromiseExportCommand._SettingsMemberName);
                propertyChangedEventHandler(this, e);
            }
        }

        public virtual StreamWriter OutputStream
        {
            get
            {
                return this._OutputStream;
            }
            set
            {
                this._OutputStream = value;
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                if (propertyChangedEventHandler == null)
                    return;
                if (XsltIndicatorOfCompromiseExportCommand._OutputStreamMemberName == null)
                    XsltIndicatorOfCompromiseExportCommand._OutputStreamMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(XsltIndicatorOfCompromiseExportCommand._OutputStreamMemberName);
                propertyChangedEventHandler(this, e);
            }
        }

        public virtual IList<IndicatorOfCompromise> IocsToExport
        {
            get
            {
                return this._IocsToExport;
            }
            set
            {
                this._IocsToExport = value;
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                if (propertyChangedEventHandler == null)
                    return;
                if (XsltIndicatorOfCompromiseExportCommand._IocsToExportMemberName == null)
                    XsltIndicatorOfCompromiseExportCommand._IocsToExportMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(XsltIndicatorOfCompromiseExportCommand._IocsToExportMemberName);
                propertyChangedEventHandler(this, e);
            }
        }

        /// <summary>
        /// Each add or remove retries CompareExchange until no other thread has changed the
        /// delegate between the read and the swap, so concurrent subscriptions are not lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler current = this.propertyChangedHandler;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.propertyChangedHandler, (PropertyChangedEventHandler)Delegate.Combine(previous, value), previous);
                }
                while (current != previous);
            }
            remove
            {
                PropertyChangedEventHandler current = this.propertyChangedHandler;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.propertyChangedHandler, (PropertyChangedEventHandler)Delegate.Remove(previous, value), previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Only Settings is checked here. Run does not call this method, so a caller that wants the
        /// check must call it first.
        /// </summary>
        public void CheckRequirements()
        {
            if (this.Settings == null)
                throw new ArgumentNullException("Settings");
        }

        /// <summary>
        /// Raised once at the end of every Run, after Result is set, so handlers can read Result or
        /// Exception.
        /// </summary>
        public event EventHandler RunCompleted
        {
            add
            {
                EventHandler current = this.runCompletedHandler;
                EventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.runCompletedHandler, (EventHandler)Delegate.Combine(previous, value), previous);
                }
                while (current != previous);
            }
            remove
            {
                EventHandler current = this.runCompletedHandler;
                EventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.runCompletedHandler, (EventHandler)Delegate.Remove(previous, value), previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Returns null after a successful run, when Result holds true, and before any run, when
        /// Result is null.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return this.Result as Exception;
            }
        }

        /// <summary>
        /// Holds true after a Run that finished its loop, or the exception that stopped it; each
        /// Run overwrites the previous value.
        /// </summary>
        public virtual object Result
        {
            get
            {
                return this._Result;
            }
            set
            {
                this._Result = value;
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                if (propertyChangedEventHandler == null)
                    return;
                if (XsltIndicatorOfCompromiseExportCommand._ResultMemberName == null)
                    XsltIndicatorOfCompromiseExportCommand._ResultMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(XsltIndicatorOfCompromiseExportCommand._ResultMemberName);
                propertyChangedEventHandler(this, e);
            }
        }

        public virtual string XsltPath
        {
            get
            {
                return this._XsltPath;
            }
            set
            {
                this._XsltPath = value;
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                if (propertyChangedEventHandler == null)
                    return;
                if (XsltIndicatorOfCompromiseExportCommand._XsltPathMemberName == null)
                    XsltIndicatorOfCompromiseExportCommand._XsltPathMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(XsltIndicatorOfCompromiseExportCommand._XsltPathMemberName);
                propertyChangedEventHandler(this, e);
            }
        }

        public virtual string XsltParameters
        {
            get
            {
                return this._XsltParameters;
            }
            set
            {
                this._XsltParameters = value;
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                if (propertyChangedEventHandler == null)
                    return;
                if (XsltIndicatorOfCompromiseExportCommand._XsltParametersMemberName == null)
                    XsltIndicatorOfCompromiseExportCommand._XsltParametersMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(XsltIndicatorOfCompromiseExportCommand._XsltParametersMemberName);
                propertyChangedEventHandler(this, e);
            }
        }

        /// <summary>
        /// Processes the indicators in list order and stops at the first exception; output already
        /// written for earlier indicators stays in OutputStream. RunCompleted is raised on the
        /// calling thread whether the run succeeded or failed.
        /// </summary>
        public void Run()
        {
            try
            {
                foreach (IndicatorOfCompromise indicatorOfCompromise in this.IocsToExport)
                {
                    // Each indicator is serialized on its own and read back from a string, so the
                    // stylesheet sees one indicator document per call. Its output for each
                    // indicator goes to the same writer, one after another.
                    string input = Xml.SerializeToString((object)indicatorOfCompromise, new Type[0]);
                    XmlReader inputReader = XmlReader.Create((TextReader)new StringReader(input));
                    Xsl.Transform(this.XsltPath, inputReader, (TextWriter)this.OutputStream, this.XsltParameters);
                }
                this.Result = (object)true;
            }
            catch (Exception ex)
            {
                // Any failure, including a null IocsToExport that makes the foreach throw, is kept
                // in Result and is not passed on to the caller.
                this.Result = (object)ex;
            }
            // Read once into a local, as in the property setters, so a concurrent unsubscribe
            // cannot turn it null between the check and the call.
            EventHandler eventHandler = this.runCompletedHandler;
            if (eventHandler == null)
                return;
            eventHandler(this, EventArgs.Empty);
        }
    }
}
