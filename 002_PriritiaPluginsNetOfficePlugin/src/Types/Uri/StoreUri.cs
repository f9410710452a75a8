/*
 * An Outlook URI for a whole store, keeping the store id as a property for subclasses and logging.
 * DebugUri resolves the id to the store's display location through an existing session only. Parse
 * narrows a generic parse result to this type.
 */
using System;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Common.Library.Exception;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
    public class StoreUri : OutlookUri, ISubSourceUri
    {
        /// <summary>
        /// Copies only the store id, so the copy is a plain store URI even if the argument carried
        /// more parts.
        /// </summary>
        public StoreUri(StoreUri storeUri) :
            base(storeUri.StoreId)
        {
            StoreId = storeUri.StoreId;
        }

        public StoreUri(StoreId storeId) :
            base(storeId)
        {
            StoreId = storeId;
        }

        public StoreUri(StoreId storeId,
                        FolderId[] folderIds = null, ItemId itemId = null, SubDocumentId subDocumentId = null) :
            base(storeId, folderIds, itemId, subDocumentId)
        {
            StoreId = storeId;
        }

        public StoreId StoreId { get; private set; }

        public override string DebugUri
        {
            get
            {
                if (m_debugUri != null)
                {
                    return m_debugUri;
                }
                // DoNotCreate means no session is started just to describe a URI; without a
                // session, the text "No session" is returned.
                Session session = Session.GetSession(Session.CreationOption.DoNotCreate, null);
                if (session == null)
                {
                    return "No session";
                }
                try
                {
                    // The location is cached only when the store is found; a missing store returns
                    // the still-unset cache, which is null.
                    using (Store store = session.GetStoreFromId(StoreId))
                    {
                        if (store != null)
                        {
                            m_debugUri = store.DisplayLocation;
                        }
                    }
                    return m_debugUri;
                }
                catch (Exception)
                {
                    // Any failure gives "Error" and leaves the cache unset, so the lookup is tried
                    // again on the next read.
                    return "Error";
                }
                finally
                {
                    session.Dispose();
                }
            }
        }

        public override LoggingProperties LoggingProperties
        {
            get
            {
                LoggingProperties properties = base.LoggingProperties;
                // Extends the fresh base set with the store id, so log entries carry it alongside
                // the URI text.
                properties.Add("StoreId", StoreId);
                return properties;
            }
        }

        public static StoreUri Parse(SysUri uri, bool throwOnError = true)
        {
            var outlookUri = OutlookUri.Parse(uri);
            // StoreUri itself and any subclass of it pass this check.
            var storeUri = outlookUri as StoreUri;
            if (storeUri != null)
            {
                return storeUri;
            }
            if (throwOnError)
            {
                throw new OutlookInvalidUriException("Could not parse store URI.").
                    Describe(outlookUri.LoggingProperties, false);
            }
            return null;
        }
    }
}
