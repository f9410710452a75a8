/*
 * Resolves global address list entries into GalItem objects and supplies the constant metadata
 * that GAL wrappers report. GetItem looks an entry up by its URI through the Outlook namespace and
 * fails if nothing is found. It then passes the AddressEntry to GetItemFromNetOfficeItem, which
 * picks GalDistributionList, GalUser or GalAddressEntry by the entry's user type. Every created
 * item is tied to the session's default store ID. InternalGalItemWrapper holds no state, and both
 * wrapper classes read their dates, message class, size and similar fields from it.
 */
using System;
using Priritia.Common.Library.Exception;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items.GalItems
{
    /// <summary>
    /// Holds the fixed values that GAL wrappers return for mail-item metadata. Nothing is stored,
    /// and each getter returns a constant.
    /// </summary>
    public static class InternalGalItemWrapper
    {
     public static DateTime LastModificationTime
    {
        // Both date properties return Item.NullDateTime, so a GAL entry never reports a real
        // creation or modification time.
        get { return Item.NullDateTime; }
        }

    public static DateTime CreationTime
    {
        get { return Item.NullDateTime; }
        }

    public static string MessageClass
    {
        // Every wrapper that reads this reports the same message class, so lists and users are not
        // told apart by it.
        get { return "IPM.Gal"; }
    }

    public static OlDownloadState DownloadState
    {
        get
        {
            return OlDownloadState.olFullItem;
        }
    }

    public static int Size
    {
        get
        {
            // Size is the constant -1, not 0, for every GAL entry, so code reading it must not
            // take it as a byte count.
            return -1;
        }
    }

    public static string Categories
    {
        get
        {
            return string.Empty;
        }
    }

    public static OlSensitivity Sensitivity
    {
        get
        {
            return OlSensitivity.olNormal;
        }
    }

    public static OlImportance Importance
    {
        get
        {
            return OlImportance.olImportanceNormal;
        }
    }
    }

    /// <summary>
    /// Factory to create Gal objects based on uris or COM object.
    /// </summary>
    internal static class GalItemFactory
    {
        #region Public methods.

        internal static GalItem GetItem(GalItemUri galItemUri, Session session)
        {
            AddressEntry item = GetOutlookBaseItem(galItemUri, session);

            // A null lookup result becomes OutlookObjectNotFoundException carrying the URI's
            // logging properties. A found entry of an unsupported type is not an error here and
            // comes back as null from the factory below.
            if (item == null)
            {
                throw new OutlookObjectNotFoundException("Item not found for URI.", null).Describe(galItemUri.LoggingProperties);
            }

            return GetItemFromNetOfficeItem(item, session);
        }

        /// <summary>
        /// Creates child objects.
        /// </summary>
        internal static GalItem GetItemFromNetOfficeItem(AddressEntry addressEntry, Session session)
        {
            if (addressEntry == null)
            {
                throw new ArgumentNullException("addressEntry");
            }

            // The default store is read on every call, even when the switch ends in the default
            // case. Its StoreId is given to every created item, regardless of which address list
            // held the entry.
            Mapi.Sources.Store store = session.GetDefaultStore();

            // A distribution list entry becomes a GalDistributionList built from
            // GetExchangeDistributionList(). Local and remote Exchange users share the GalUser
            // path. Public folders and agents get the generic GalAddressEntry with no typed
            // Exchange object.
            switch (addressEntry.AddressEntryUserType)
            {
                case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                    return new GalDistributionList(
                        addressEntry,
                        addressEntry.GetExchangeDistributionList(),
                        session,
                        store.StoreId);
                case OlAddressEntryUserType.olExchangeUserAddressEntry:
                case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                    return new GalUser(
                        addressEntry,
                        addressEntry.GetExchangeUser(),
                        session,
                        store.StoreId);
                case OlAddressEntryUserType.olExchangePublicFolderAddressEntry:
                case OlAddressEntryUserType.olExchangeAgentAddressEntry:
                    return new GalAddressEntry(
                               addressEntry,
                               session,
                               store.StoreId);
                default:
                    // Other user types, for example Outlook contact or SMTP entries, return null,
                    // so callers must check the result.
                    return null;
            }
        }

        #endregion

        #region Private methods.

        private static AddressEntry GetOutlookBaseItem(GalItemUri galItemUri, Session session)
        {
            // The URI's string form is passed straight to GetAddressEntryFromID, so
            // GalItemUri.ToString must produce an entry ID that the Outlook namespace accepts.
            return session.OutlookNamespace.GetAddressEntryFromID(galItemUri.ToString());
        }

        #endregion
    }
}
