using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// SelectDataKind filters by local versus non-local data for counts, accounts, groups and
    /// contacts alike, so pass the same kind to each call for consistent results.
    /// </summary>
    public interface IContactDB : IDisposable
    {
        bool Exists { get; }
        bool AccountExists { get; }
        int GetContactCount(SelectDataKind kind);
        IEnumerable<DBContactAccount> GetAccounts(SelectDataKind kind);
        IEnumerable<DBContactGroupItem> GetGroups(SelectDataKind kind);
        IEnumerable<DBContactItem> GetContacts(SelectDataKind kind);
        IEnumerable<DBContactGroupPropertyItem> GetGroupProperties(DBContactItem contactItem);
        /// <summary>
        /// PropertyKind selects which property rows are read for the given contact.
        /// </summary>
        IEnumerable<DBContactNormalPropertyItem> GetNormalProperties(DBContactItem contactItem, PropertyKind kind);
        IEnumerable<DBContactDatePropertyItem> GetDateProperties(DBContactItem contactItem, PropertyKind kind);
        IEnumerable<DBContactIMPropertyItem> GetIMProperties(DBContactItem contactItem, PropertyKind kind);
        IEnumerable<DBContactAddressPropertyItem> GetAddressProperties(DBContactItem contactItem, PropertyKind kind);
    }

}
