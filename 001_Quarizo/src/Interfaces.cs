using System;
using System.Collections.Generic;

namespace Quarizo
{
    /// <summary>
    /// An audit item.
    /// </summary>
    public interface IItem
    {
        /// <summary>
        /// The unique id of the item.
        /// </summary>
        string ItemId { get; set; }

        /// <summary>
        /// When the collector generated the item.
        /// </summary>
        DateTime ItemGenerated { get; set; }
    }

    /// <summary>
    /// A record stored as a database row.
    /// </summary>
    public interface IRow
    {
        /// <summary>
        /// The id of the row.
        /// </summary>
        string RowId { get; set; }
    }

    /// <summary>
    /// A list of items, or a reference to one: the schema its items follow and what made it.
    /// </summary>
    public interface IItemList
    {
        /// <summary>
        /// The schema location of the items.
        /// </summary>
        string ItemSchemaLocation { get; set; }

        /// <summary>
        /// The module that made the list.
        /// </summary>
        string Generator { get; set; }

        /// <summary>
        /// The version of that module.
        /// </summary>
        string GeneratorVersion { get; set; }
    }

    /// <summary>
    /// An item that describes a file.
    /// </summary>
    public interface IFileItem : IItem
    {
    }

    /// <summary>
    /// Something that holds a list of addresses.
    /// </summary>
    public interface IAddressListSource
    {
        /// <summary>
        /// The addresses.
        /// </summary>
        List<string> AddressList { get; set; }

        /// <summary>
        /// Adds an address.
        /// </summary>
        void Add(string item);
    }
}
