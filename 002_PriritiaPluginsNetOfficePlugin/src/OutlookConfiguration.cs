/*
 * Copies a set of Outlook and MAPI logon options into and out of a plugin property list by
 * reflection, so each public property travels under its own name. AddTo writes every public
 * property with its current value, and SetConfig reads entries back by exact name. Renaming a
 * property therefore changes its key in the list.
 */
using System.Reflection;
using System.Linq;

namespace Priritia.Plugins.NetOfficePlugin
{
    public class OutlookConfiguration
    {
        #region Constructor

        /// <summary>
        /// Defaults: network PST and online Exchange stores are indexed, public stores are not, and
        /// logon is interactive and read-only with the default profile. The timeout is 8000, and
        /// the profile name and password stay null.
        /// </summary>
        public OutlookConfiguration()
        {
            IndexNetworkPstStores = true;
            IndexOnlineExchangeStores = true;
            IndexPublicStores = false;
            MapiLogonInteractive = true;
            MapiLogonTimeout = 8000;
            MapiLogonReadOnly = true;
            MapiLogonProfileName = null;
            MapiLogonParentWindow = 0;
            MapiLogonProfilePasswd = null;
            MapiLogonUseSharedSession = false;
            MapiLogonUseDefaultProfile = true;
            MapiUseExplicitOutlookDll = false;
        }

        #endregion

        #region Public properties

        public bool IndexNetworkPstStores { get; set; }
        public bool IndexOnlineExchangeStores { get; set; }
        public bool IndexPublicStores { get; set; }
        public bool MapiLogonInteractive { get; set; }
        public int MapiLogonTimeout { get; set; }
        public bool MapiLogonReadOnly { get; set; }
        public string MapiLogonProfileName { get; set; }
        public uint MapiLogonParentWindow { get; set; }
        public string MapiLogonProfilePasswd { get; set; }
        public bool MapiLogonUseSharedSession { get; set; }
        public bool MapiLogonUseDefaultProfile { get; set; }
        public bool MapiUseExplicitOutlookDll { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reflects over all public properties, declared ones included, and adds one name/value
        /// pair for each. Adding a property to this class adds it to the list with no other change.
        /// </summary>
        public void AddTo(Interop.GalvoviaShared.IPropertyList pluginConfig)
        {
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                pluginConfig.Add(property.Name, property.GetValue(this, BindingFlags.GetProperty, null, null, null));
            }
        }
        /// <summary>
        /// Names must match a property exactly, case included, and unknown names are skipped. If a
        /// name appears twice, the later entry wins. A value whose type can't be assigned to the
        /// property makes SetValue throw, and the entries before it are already applied.
        /// </summary>
        public void SetConfig(Interop.GalvoviaShared.IPropertyList pluginConfig)
        {
            PropertyInfo[] properties = GetType().GetProperties();
            for (int i = 0; i < pluginConfig.GetCount(); i++)
            {
                string name = pluginConfig.GetName(i);
                object value = pluginConfig.GetValue(i);
                PropertyInfo property = properties.FirstOrDefault(p => p.Name == name);
                if (property != null)
                {
                    property.SetValue(this, value, BindingFlags.SetProperty, null, null, null);
                }
            }
        }

        #endregion
    }
}
