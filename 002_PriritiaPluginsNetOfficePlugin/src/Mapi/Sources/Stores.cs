/*
 * Builds, at construction, the list of Store wrappers for an Outlook session and exposes it for
 * enumeration. The default store comes first, followed by the other stores in Outlook's order.
 * Stores that fail to load are logged and skipped, so the list can be shorter than Outlook's store
 * count, or empty. Dispose releases the wrappers and the COM collection objects this class holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using NetOffice.OutlookApi;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Sources
{
    public class Stores : IEnumerable<Store>, IDisposable
    {
        private readonly Session m_parentSession;
        private readonly _NameSpace m_outlookNamespace;

        /// <summary>
        /// Raw COM default store. Its StoreID is compared with each enumerated store so that the
        /// default store is not added twice.
        /// </summary>
        private global::NetOffice.OutlookApi.Store m_defaultStore;

        private global::NetOffice.OutlookApi.Stores m_stores;
        /// <summary>
        /// Holds the default store at index 0 when it could be read, and the remaining stores after
        /// it.
        /// </summary>
        private readonly IList<Store> m_sortedStores = new List<Store>();

        public Stores(Session parentSession, _NameSpace outlookNamespace)
        {
            m_parentSession = parentSession;
            m_outlookNamespace = outlookNamespace;
            InitializeList();
        }

        public Store DefaultStore { get; private set; }

        public bool Available
        {
            get
            {
                // An empty list gives false. Otherwise the result is true only when no store
                // reports IsDisposed, and each of those checks makes a COM call.
                if (m_sortedStores.Any())
                    return m_sortedStores.All(sortedStore => !sortedStore.IsDisposed);
                return false;
            }
        }

        public IEnumerator<Store> GetEnumerator()
        {
            return m_sortedStores.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Store store in m_sortedStores)
                {
                    store.Dispose();
                }
                // DefaultStore is also in the list and was already disposed above, and
                // Store.Dispose skips a wrapper that is already released. m_defaultStore is
                // cleared here, so the next try releases it only when no DefaultStore wrapper was
                // built.
                if (DefaultStore != null)
                {
                    DefaultStore.Dispose();
                    DefaultStore = null;
                    m_defaultStore = null;
                }
                try
                {
                    if (m_defaultStore != null) m_defaultStore.Dispose();
                }
                catch (Exception)
                {
                    // Ignored
                }

                try
                {
                    if (m_stores != null) m_stores.Dispose();
                }
                catch (Exception)
                {
                    // Ignored
                }
            }
        }

        private void InitializeList()
        {
            try
            {
                // Before Outlook 2007, the store list is left empty. A failed version query is ignored
                // and loading goes ahead.
                if (OutlookPlugin.GetOutlookVersion() < OutlookPlugin.Version.Version2007)
                {
                    m_defaultStore = null;
                    m_stores = null;
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                m_defaultStore = m_outlookNamespace.DefaultStore;
                DefaultStore = new Store(m_parentSession, m_defaultStore);
                m_sortedStores.Add(DefaultStore);
            }
            catch (Exception)
            {
            }

            try
            {
                m_stores = m_outlookNamespace.Stores;

                // The COM collection is 1-based.
                for (int i = 1; i <= m_stores.Count; i++)
                {
                    try
                    {
                        //get clean store
                        _Store store = m_stores[i];

                        // A store is added only when m_defaultStore was read and its StoreID
                        // differs, so the default store appears exactly once.
                        if (null != m_defaultStore && store.StoreID != m_defaultStore.StoreID)
                        {
                            m_sortedStores.Add(new Store(m_parentSession, store));
                        }
                    }
                    catch (Exception e)
                    {
                        // A per-store failure is logged at Information level and the loop moves on
                        // to the next store.
                        e.Handle(Logger.Level.Information,
                                 "Unable to load information for a specific Outlook store. Skip it.");
                    }
                }
            }
            catch (Exception e)
            {
                e.Handle(Logger.Level.Error, "Unable to enumerate Outlook stores.");
            }
        }
    }
}
