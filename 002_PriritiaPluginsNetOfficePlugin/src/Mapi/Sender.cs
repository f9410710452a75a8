/*
 * Exposes the sender of an Outlook item, giving its name, address type, display-formatted address
 * and whether it is the signed-in user. It reads these values from the wrapped item and resolves
 * recipients through the session's Outlook namespace. Address and IsCurrentUser call
 * CreateRecipient on Name, so each access reads the item again. Every property sends a
 * COMException to MapiExceptionHandler.Handle, which throws OutlookOfflineException for RPC
 * failures. Any other exception is wrapped in OutlookMapiException, tagged with LoggingProperties
 * that describe the item's parent folder and store.
 */
using System;
using System.Runtime.InteropServices;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using NO = NetOffice.OutlookApi;

namespace Priritia.Plugins.NetOfficePlugin.Mapi
{
    public class Sender
    {
        #region Fields (2)

        /// <summary>
        /// Source of the sender name, display name, address, address type, parent folder and store.
        /// </summary>
        private readonly Item m_item;
        /// <summary>
        /// May be null. In that case IsCurrentUser returns false and Address falls back to the
        /// item's raw address.
        /// </summary>
        private readonly Session m_session;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="Sender"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="session">The session.</param>
        protected internal Sender(Item item, Session session)
        {
            m_item = item;
            m_session = session;
        }

        #endregion

        #region Properties (4)

        /// <summary>
        /// Gets a value indicating whether this instance is current user.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is current user; otherwise, <c>false</c>.
        /// </value>
        public bool IsCurrentUser
        {
            get
            {
                try
                {
                    if (m_session == null)
                    {
                        return false;
                    }

                    // The recipient is resolved from the display name and disposed when the block
                    // ends.
                    using (var sender = m_session.OutlookNamespace.CreateRecipient(Name))
                    {
                        if (sender == null)
                        {
                            return false;
                        }

                        NO.Recipient currentUser = null;
                        try
                        {
                            currentUser = m_session.OutlookNamespace.CurrentUser;
                            if (currentUser == null)
                            {
                                return false;
                            }

                            // If the name did not resolve to an entry id, the item's address and
                            // the current user's address are compared as ordinal strings instead.
                            if (String.IsNullOrEmpty(sender.EntryID))
                            {
                                return m_item.Address == currentUser.Address;
                            }

                            return sender.EntryID == currentUser.EntryID;
                        }
                        catch (COMException)
                        {
                            // A COM failure while reading the current user means "not the current
                            // user" instead of an error. The outer handler never sees it.
                            return false;
                        }
                        finally
                        {
                            // Runs on every early return as well, so the current-user COM object
                            // is always disposed.
                            currentUser?.Dispose();
                        }
                    }
                }
                catch (COMException exception)
                {
                    // Handle throws OutlookOfflineException for RPC server-unavailable or
                    // call-failed codes. For any other code it returns false, and the exception is
                    // wrapped below.
                    if (MapiExceptionHandler.Handle(exception, properties: LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(exception).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                try
                {
                    // A null or empty SenderName falls back to the item's DisplayName.
                    string name = m_item.SenderName;
                    return !String.IsNullOrEmpty(name)
                        ? name
                        : m_item.DisplayName;
                }
                catch (COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, properties: LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(exception).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Gets the type of the address.
        /// </summary>
        /// <value>The type of the address.</value>
        public string AddressType
        {
            get
            {
                try
                {
                    return m_item.AddressType;
                }
                catch (COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, properties: LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(exception).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>The address.</value>
        public string Address
        {
            get
            {
                try
                {
                    // No recipient is created when the name is empty or there is no session. Both
                    // cases return the item's raw address.
                    using (var senderRecipient = !String.IsNullOrEmpty(Name) && m_session != null
                        ? m_session.OutlookNamespace.CreateRecipient(Name)
                        : null)
                    {
                        if (senderRecipient == null)
                        {
                            return m_item.Address;
                        }

                        string address = null;

                        // exchange addresses are stored as X.500 addresses inside SMTP recipients
                        // whereas here we want actual SMTP addresses; other senders give their
                        // address as it is.

                        if (AddressType != "EX")
                        {
                            // For non-Exchange senders the result is "Name <address>", or just
                            // Name when the item has no address.
                            string itemAddress = m_item.Address;
                            return !String.IsNullOrEmpty(itemAddress) ? String.Format("{0} <{1}>", Name, itemAddress) : Name;
                        }

                        try
                        {
                            // First attempt for Exchange senders: the Exchange user's primary SMTP
                            // address. A non-RPC COM failure leaves address null and moves on to
                            // the next attempt.
                            using (var senderAddress = senderRecipient.AddressEntry)
                            {
                                if (senderAddress != null)
                                {
                                    using (var senderUser = senderAddress.GetExchangeUser())
                                    {
                                        address = senderUser?.PrimarySmtpAddress;
                                    }
                                }
                            }
                        }
                        catch (COMException exception)
                        {
                            if (MapiExceptionHandler.Handle(exception, properties: LoggingProperties))
                            {
                                throw;
                            }
                        }

                        // Second attempt, used only when no SMTP address was found: the address
                        // entry's own Address.
                        if (String.IsNullOrEmpty(address))
                        {
                            try
                            {
                                using (NO.AddressEntry senderAddress = senderRecipient.AddressEntry)
                                {
                                    // AddressEntry is not null-checked here. A null entry raises
                                    // NullReferenceException, which the outer catch wraps in
                                    // OutlookMapiException.
                                    address = senderAddress.Address;
                                }
                            }
                            catch (COMException exception)
                            {
                                if (MapiExceptionHandler.Handle(exception, properties: LoggingProperties))
                                {
                                    throw;
                                }
                            }
                        }

                        if (!String.IsNullOrEmpty(address))
                        {
                            // When both attempts fail, the method returns only Name, without angle
                            // brackets.
                            return !String.IsNullOrEmpty(Name) ? String.Format("{0} <{1}>", Name, address) : address;
                        }
                        return Name;
                    }
                }
                catch (COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, properties: LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(exception).Describe(LoggingProperties, false);
                }
                catch (NullReferenceException exception)
                {
                    // Handle rethrows only when the exception or its inner exception is a COM
                    // exception with an RPC code. Otherwise the null reference is reported as
                    // OutlookMapiException.
                    if (MapiExceptionHandler.Handle(exception, properties: LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(exception).Describe(LoggingProperties, false);
                }
            }
        }

        #region Logging

        /// <summary>
        /// Gets the logging properties.
        /// </summary>
        public LoggingProperties LoggingProperties
        {
            // Rebuilt on every access. COM errors while reading the folder or store are swallowed,
            // so building log context does not throw those exceptions.
            get
            {
                var properties = new LoggingProperties();

                // parent folder
                Folder folder = null;
                try
                {
                    folder = m_item.ParentFolder;
                    if (folder != null)
                    {
                        properties.Add(folder.LoggingProperties, false);
                    }
                }
                catch (COMException)
                {
                }
                catch (OutlookMapiException)
                {
                }
                // The folder is the item's cached parent folder, which the item disposes.

                // store
                try
                {
                    var store = m_item.Store;
                    if (store != null)
                    {
                        properties.Add(store.LoggingProperties, false);
                    }
                }
                catch (COMException)
                {
                }

                // When neither the folder nor the store added anything, a placeholder entry marks
                // the item as unknown.
                if (properties.Count == 0)
                {
                    properties.Add("Item", "Unknown");
                }

                // Records the runtime type name, so a derived class reports its own name.
                properties.Add("Type", GetType().Name);
                return properties;
            }
        }

        #endregion

        #endregion
    }
}
