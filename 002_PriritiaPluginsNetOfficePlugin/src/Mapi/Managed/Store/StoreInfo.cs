namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Store
{
    /// <summary>
    /// Names a store within one session. Two instances are equal only if they share the session and
    /// the session says their entry ids match.
    /// </summary>
    public class StoreInfo
    {
        #region Fields (1)

        private readonly MapiSession m_session;

        #endregion Fields

        #region Constructors (2)

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreInfo"/> class.
        /// </summary>
        /// <param name="store">The store.</param>
        public StoreInfo(MsgStore store)
        {
            m_session = store.Session;
            Name = store.Name;
            EntryId = store.StoreId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreInfo"/> class.
        /// </summary>
        /// <param name="session">The Outlook session.</param>
        /// <param name="name">The name.</param>
        /// <param name="storeId">The store id.</param>
        public StoreInfo(MapiSession session, string name, EntryId storeId)
        {
            m_session = session;
            Name = name;
            EntryId = storeId;
        }

        #endregion

        #region Properties (4)

        public string Name { get; private set; }
        public EntryId EntryId { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this store is the default store.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is default; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault
        {
            // A null session counts as not default, so DefaultStore is never read.
            get { return m_session != null && Equals(m_session.DefaultStore); }
        }

        /// <summary>
        /// Gets a value indicating whether this store is opened.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is opened; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpened
        {
            // The current store is wrapped in a StoreInfo so that Equals compares it by session
            // and entry id.
            get { return m_session != null && Equals(new StoreInfo(m_session.CurrentStore)); }
        }

        #endregion

        #region Methods (2)

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The same instance is equal without asking the session to compare entry ids.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var storeInfo = obj as StoreInfo;

            // Sessions are compared by reference, so stores from different sessions are never
            // equal, even when their ids match.
            return storeInfo != null && m_session == storeInfo.m_session && m_session.CompareEntryIDs(EntryId, storeInfo.EntryId);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Combines the session and entry id hashes, wrapping on overflow. For example, session
            // hash 1 and id hash 2 give (397 ^ 1) * 397 ^ 2 = 396 * 397 ^ 2 = 157212 ^ 2 = 157214.
            var hashcode = 397 ^ m_session.GetHashCode();
            hashcode = hashcode * 397 ^ EntryId.GetHashCode();
            return hashcode;
        }

        #endregion
    }
}
