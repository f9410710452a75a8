using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using NetOffice;
using OutlookApi = NetOffice.OutlookApi;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items {
    /// <summary>
    ///   Represents a collection of Attachment objects. Each
    /// Attachment object represents a file that has been physically or OLE-attached
    /// to the associated Item object.
    /// Because copies of full Items are created when we access their attachments, we need
    /// access to their parent Item object to dispose of them correctly.
    /// </summary>
    public class Attachments : IEnumerable<Attachment>, IDisposable {
        #region Fields (3)

        /// <summary>
        ///   Reference to the original Mapi Attachments object.
        /// </summary>
        /// <remarks>
        /// In COM, collections nearly always start at index 1 and not 0.
        /// Therefore we can't use a simple array when the index passed is a number.
        /// </remarks>
        private readonly OutlookApi.Attachments m_mapiAttachments;
        private readonly Item m_parentItem; // Used to release it after processing
        private Attachment[] m_attachments;

        #endregion Fields

        #region Constructors (2)

        /// <summary>
        /// Leaves every field null, so Count returns 0, the indexer returns null and Dispose does
        /// nothing.
        /// </summary>
        public Attachments() {}

        /// <param name="mapiAttachments">
        ///   Attachments object returned naturally by Outlook Mapi functions.
        ///    <remarks>Mapi Attachments object need to be disposed of by the caller function</remarks>
        /// </param>
        public Attachments( OutlookApi.Attachments mapiAttachments, Item parentItem ) {
            // A null collection takes the same empty path as the parameterless constructor, and
            // parentItem is not kept.
            if ( mapiAttachments == null ) return;

            m_mapiAttachments = mapiAttachments;
            m_parentItem = parentItem;
            // One slot per Outlook attachment, all null until first requested; the size is fixed
            // here and Outlook is not asked again.
            m_attachments = new Attachment[ mapiAttachments.Count ];
        }

        #endregion Constructors

        #region Properties (2)

        /// <summary>
        ///   Returns the number of objects in the collection.
        /// </summary>
        /// <value>
        ///   The number of objects in the collection.
        /// </value>
        public int Count {
            get {
                // Called from packages.
                if ( m_attachments == null ) return 0;

                // This is the count taken at construction, not a fresh COM call.
                return m_attachments.Length;
            }
        }

        /// <summary>
        /// Returns an Attachment in the collection using the
        /// index number as an argument.
        /// </summary>
        /// <param name="index">
        /// Required. Integer indicating the number of the attachment, starting at 1.
        /// </param>
        /// <returns>
        ///    Attachment of that index in the collection.
        /// </returns>
        public Attachment this[ int index ] {
            get {
                // The index is 1-based, so index 3 reads slot 2; an index below 1 or above Count
                // makes ElementAt throw ArgumentOutOfRangeException.
                if ( m_attachments == null ) return null; // Called from packages.
                // Use LINQ IEnumerable.ElementAt() to convert our mapi index (which starts at 1)
                // into actual C# array index (which starts at 0 like all normal arrays)
                Attachment mapiAttachment = m_attachments.ElementAt( index - 1 );

                // If this is the first time we retrieve this
                // attachment, create the Attachment object.
                if ( mapiAttachment == null ) {
                    // this[] returns a brand new object, must be disposed of by caller
                    mapiAttachment = new Attachment( m_mapiAttachments[ index ],
                                                    m_parentItem,
                                                    m_parentItem.Session,
                                                    m_parentItem.StoreId );

                    // Store a reference
                    m_attachments[ index - 1 ] = mapiAttachment;
                }

                // Else return the reference.
                return mapiAttachment;
            }
        }

        #endregion Properties

        #region IDisposable Members

        public void Dispose() {
            Dispose( true );
        }

        #endregion

        #region IEnumerable<Attachment> Members 

        /// <summary>
        /// <remarks>NOT SUPPORTED</remarks>
        /// </summary>
        public IEnumerator<Attachment> GetEnumerator() {
            // COM calls are very slow, and a few thousands proxies objects will go out of scope
            // at once, causing memory leaks as these COM objects will remain in memory until the
            // GC is triggered. In order to avoid excess memory comsumption in the Runtime Callable Wrapper (RCW),
            // only use this[] indexer!
            throw new NotSupportedException( "Enumeration not supported in this collection to avoid too many COM proxies connexions on items. Use indexer instead." );
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() {
            // The non-generic path throws the same NotSupportedException.
            return GetEnumerator();
        }

        #endregion

        #region Methods (2)

        private void Dispose( bool disposing ) {
            // Only the disposing path releases anything; a false argument is a no-op.
            if ( !disposing ) return;

            if ( m_attachments != null ) {
                foreach ( Attachment attachment in m_attachments ) {
                    if ( attachment != null ) {
                        // This releases each attachment this collection created and cached; slots
                        // never requested are still null and are skipped.
                        attachment.Dispose();
                    }
                }
                // After this, Count returns 0 and the indexer returns null.
                m_attachments = null;
            }
            if ( m_mapiAttachments != null ) {
                // Released after the cached attachments, which were created from it.
                m_mapiAttachments.Dispose();
            }
        }

        #endregion Methods
    }
}
