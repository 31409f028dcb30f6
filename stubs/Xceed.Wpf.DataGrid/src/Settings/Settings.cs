// Stand-in for the outside Xceed WPF DataGrid library: saved user settings of grid columns.
namespace Xceed.Wpf.DataGrid.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// Which user settings are loaded or saved.
    /// </summary>
    [Flags]
    public enum UserSettings
    {
        None = 0,
        All = 1
    }

    /// <summary>
    /// A width with its unit.
    /// </summary>
    public struct XmlColumnWidth
    {
        /// <summary>The width.</summary>
        public double Value { get; set; }

        /// <summary>Its unit.</summary>
        public ColumnWidthUnitType UnitType { get; set; }
    }

    /// <summary>
    /// Base of the saved settings of one grid element.
    /// </summary>
    public abstract class SettingsBase
    {
    }

    /// <summary>
    /// The saved settings of one column, keyed "/FieldName".
    /// </summary>
    public class ColumnSettings : SettingsBase
    {
        /// <summary>The key ("/FieldName").</summary>
        public string SettingsKey { get; set; }

        /// <summary>Whether the column is shown.</summary>
        public bool? Visible { get; set; }

        /// <summary>Its display position.</summary>
        public int? VisiblePosition { get; set; }

        /// <summary>Its width.</summary>
        public XmlColumnWidth? Width { get; set; }
    }

    /// <summary>
    /// A set of saved settings by key; XML-serializable as ColumnSettings elements.
    /// </summary>
    public class SettingsRepository : IXmlSerializable
    {
        /// <summary>
        /// Creates an empty repository.
        /// </summary>
        public SettingsRepository()
        {
            this.Settings = new Dictionary<string, SettingsBase>();
        }

        /// <summary>The settings by key.</summary>
        public Dictionary<string, SettingsBase> Settings { get; private set; }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }

            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == "ColumnSettings")
                {
                    var settings = new ColumnSettings { SettingsKey = reader.GetAttribute("Key") };
                    string value = reader.GetAttribute("Visible");
                    settings.Visible = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
                    value = reader.GetAttribute("VisiblePosition");
                    settings.VisiblePosition = value == null ? (int?)null : XmlConvert.ToInt32(value);
                    value = reader.GetAttribute("Width");
                    if (value != null)
                    {
                        ColumnWidthUnitType unit;
                        Enum.TryParse(reader.GetAttribute("UnitType"), out unit);
                        settings.Width = new XmlColumnWidth { Value = XmlConvert.ToDouble(value), UnitType = unit };
                    }

                    this.Settings[settings.SettingsKey ?? string.Empty] = settings;
                }

                reader.Skip();
            }

            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<string, SettingsBase> pair in this.Settings)
            {
                ColumnSettings settings = pair.Value as ColumnSettings;
                if (settings == null)
                {
                    continue;
                }

                writer.WriteStartElement("ColumnSettings");
                writer.WriteAttributeString("Key", settings.SettingsKey ?? pair.Key);
                if (settings.Visible.HasValue)
                {
                    writer.WriteAttributeString("Visible", XmlConvert.ToString(settings.Visible.Value));
                }

                if (settings.VisiblePosition.HasValue)
                {
                    writer.WriteAttributeString("VisiblePosition", XmlConvert.ToString(settings.VisiblePosition.Value));
                }

                if (settings.Width.HasValue)
                {
                    writer.WriteAttributeString("Width", XmlConvert.ToString(settings.Width.Value.Value));
                    writer.WriteAttributeString("UnitType", settings.Width.Value.UnitType.ToString());
                }

                writer.WriteEndElement();
            }
        }
    }
}
