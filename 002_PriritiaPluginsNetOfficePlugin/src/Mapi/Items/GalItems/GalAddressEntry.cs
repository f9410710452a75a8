using System;
using System.IO;
using Priritia.Common.Library.COM;
using Priritia.Plugins.NetOfficePlugin.Libs.VCard;
using Priritia.Plugins.NetOfficePlugin.Sources;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items.GalItems
{
    /// <summary>
    /// A global address list entry backed directly by an Outlook AddressEntry. The overrides below
    /// only forward to GalItem.
    /// </summary>
    internal class GalAddressEntry : GalItem, IGalSourceItem
    {
        /// <summary>
        /// A Global Address List entry
        /// </summary>
        /// <param name="item">The Outlook address entry</param>
        /// <param name="session">The outlook session</param>
        /// <param name="storeId">The itemId of the store this item came from</param>
        protected internal GalAddressEntry(AddressEntry item, Session session, Types.Uri.StoreId storeId)
            : base(null, session, storeId)
        {
            // Wraps the raw entry so that it satisfies IGalItemWrapper. All GalItem reads then go
            // through ItemWrapper to this wrapper.
            this.Item = new AddressEntryWrapper(item);
        }

        #region AddressEntryClass properties

        protected internal AddressEntryWrapper Item
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets the item wrapper as a GalItemWrapper.
        /// </summary>
        protected override Item.IItemWrapper ItemWrapper
        {
            get
            {
                return Item;
            }
        }

        #endregion

        /// <summary>
        /// Returns a stream that contains the content of the item, ready to be consumed.
        /// </summary>
        /// <returns>A stream ready to be consumed.</returns>
        public override Stream ContentStream()
        {
            return base.ContentStream();
        }

        /// <summary>
        /// Pushes content and properties of the item in a property list.
        /// </summary>
        /// <param name="outputProperties">The output property list.</param>
        /// <param name="extractionElseSource">Indicates if the properties are configured for
        /// the plugin being used as a source or an extractor.</param>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            base.PushInto(outputProperties, extractionElseSource);
        }

        /// <summary>
        /// Pushes data from this object into documentInfo.
        /// Do not use to push user properties.
        /// </summary>
        /// <param name="documentInfo">The document information</param>
        public override void PushInto(Interop.IndexingPlugins.IDocumentInfo documentInfo)
        {
            base.PushInto(documentInfo);
        }

        /// <summary>
        /// Pushes content and properties of the item directly in a document content stream.
        /// </summary>
        /// <param name="outputContentStream">The output stream in which the contents need to be sent.</param>
        /// <param name="outputType">The type of content stream required.</param>
        public override void PushInto(Stream outputContentStream, Common.Definitions.SearchPlatform.DocumentContentType outputType)
        {
            base.PushInto(outputContentStream, outputType);
        }

        protected override void PushInto(VCard vcard)
        {
            base.PushInto(vcard);
        }

        /// <summary>
        /// Class used to communicate with the Outlook address entry.
        /// </summary>
        public class AddressEntryWrapper : AddressEntry, GalItem.IGalItemWrapper
        {
            public AddressEntryWrapper(object item)
                : base((NetOffice.COMObject)item)
            {
            }

            public string Email1Address
            {
                get
                {
                    // The accessor is a COM wrapper and is disposed after each read, so every call
                    // to this property creates and releases a new one.
                    using (PropertyAccessor acc = PropertyAccessor)
                    {
                        // Reads the address by MAPI property tag instead of a typed member. The
                        // 001E suffix marks an 8-bit string property, which matches the string
                        // cast below.
                        var val = acc.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E");
                        // A missing value comes back as null and is never converted to an empty
                        // string.
                        return val != null ? (string)val : null;
                    }
                }
            }

            public string EntryID
            {
                get
                {
                    return ID;
                }
            }

            /// <summary>
            /// Implemented explicitly so that the interface name forwards to the inherited
            /// AddressEntry Name without hiding it.
            /// </summary>
            string GalItem.IGalItemWrapper.Name
            {
                get
                {
                    return Name;
                }
            }

            /// <summary>
            /// Subject reuses the entry name because an address entry has no subject of its own.
            /// </summary>
            public string Subject
            {
                get
                {
                    return Name;
                }
            }

            public DateTime LastModificationTime
            {
                get
                {
                    return InternalGalItemWrapper.LastModificationTime;
                }
            }

            public DateTime CreationTime
            {
                get
                {
                    return InternalGalItemWrapper.CreationTime;
                }
            }

            public string MessageClass
            {
                get
                {
                    return InternalGalItemWrapper.MessageClass;
                }
            }

            public OlDownloadState DownloadState
            {
                get
                {
                    return InternalGalItemWrapper.DownloadState;
                }
            }

            public int Size
            {
                get
                {
                    return InternalGalItemWrapper.Size;
                }
            }

            public string Categories
            {
                get
                {
                    return InternalGalItemWrapper.Categories;
                }
            }

            public OlSensitivity Sensitivity
            {
                get
                {
                    return InternalGalItemWrapper.Sensitivity;
                }
            }

            public OlImportance Importance
            {
                get
                {
                    return InternalGalItemWrapper.Importance;
                }
            }

            object Item.IItemWrapper.Parent
            {
                get { return Parent; }
            }

            _NameSpace Item.IItemWrapper.Session
            {
                get { return Session; }
            }

            PropertyAccessor Item.IItemWrapper.PropertyAccessor
            {
                get { return PropertyAccessor; }
            }
        }
    }
}
