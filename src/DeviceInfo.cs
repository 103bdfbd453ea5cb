using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Configuration;


namespace ZALRELIN.Device
{
    /// <summary>
    /// Device details are mostly stored in a string-keyed dictionary. Missing entries read back as
    /// empty strings, and changes to model, brand, manufacturer and friendly name are passed
    /// through to the base info.
    /// </summary>
    public class DeviceInfo : IDeviceInfo
    {
        protected IDeviceBaseInfo baseInfo;

        private string id;
        private MobilePlatformID osplatform;
        private string osversion = string.Empty;
        private Version osVersionCode = new Version();
        private Size screenSize;
        private SyncState syncState;
        private int syncVersion;
        private string customName;
        private string locale;

        protected DeviceInfoDictionary dict = new DeviceInfoDictionary();

        public DeviceInfo(IDeviceBaseInfo baseInfo)
        {
            this.baseInfo = baseInfo;

            this.InitDict();

            if (baseInfo != null)
            {
                //BaseInfo first, DeviceInfo second.
                this.id = baseInfo.Id;
                // Removing the handler before adding it prevents a second subscription to the same
                // base info.
                baseInfo.Changed -= OnBaseInfoChanged;
                baseInfo.Changed += OnBaseInfoChanged;
                this.LoadBaseInfo(baseInfo);
            }
        }

        void OnBaseInfoChanged(Object sender, EventArgs e)
        {
            // Empty values from the base info never overwrite known values. The alias is only
            // filled in when it is still empty.
            if (!string.IsNullOrEmpty(this.baseInfo.Model))
            {
                this.Model = this.baseInfo.Model;
            }
            if (!string.IsNullOrEmpty(this.baseInfo.FriendlyName))
            {
                this.customName = this.baseInfo.FriendlyName;
            }
            if (string.IsNullOrEmpty(this.Alias))
            {
                this.Alias = this.baseInfo.Alias;
            }

            var model = this.Model;
            if (!string.IsNullOrEmpty(model))
            {
                var brand = this.Brand;
                // Removes a leading brand and then a leading manufacturer, ignoring case, unless
                // the model is exactly that word. For example, brand "Acme" and model "acme X1"
                // give "X1".
                if (!string.IsNullOrEmpty(brand) && brand != model && model.StartsWith(brand, StringComparison.CurrentCultureIgnoreCase))
                {
                    model = model.Substring(brand.Length).Trim();
                }

                var manufacturer = this.Manufacturer;
                if (!string.IsNullOrEmpty(manufacturer) && manufacturer != model && model.StartsWith(manufacturer, StringComparison.CurrentCultureIgnoreCase))
                {
                    model = model.Substring(manufacturer.Length).Trim();
                }

                this.Model = model;
            }
        }

        #region IDeviceInfo members

        protected virtual void InitDict()
        {

        }

        /// <summary>
        /// Manufacturer and Brand are loaded before Model so the Model setter and the prefix
        /// trimming below can use them.
        /// </summary>
        public virtual void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            if(!string.IsNullOrEmpty(baseInfo.Manufacturer))
            {
                this.Manufacturer = baseInfo.Manufacturer;
            }
            if (!string.IsNullOrEmpty(baseInfo.Brand))
            {
                this.Brand = baseInfo.Brand;
            }
            if (!string.IsNullOrEmpty(baseInfo.Model))
            {
                this.Model = baseInfo.Model;
            }
            // OSPlatform is set before the model is trimmed again below. The first Model
            // assignment above still sees the previous platform.
            if (baseInfo.OSPlatform != MobilePlatformID.None)
            {
                this.OSPlatform = baseInfo.OSPlatform;
            }
            if (string.IsNullOrEmpty(this.Alias))
            {
                this.Alias = baseInfo.Alias;
            }
            if (string.IsNullOrEmpty(this.SerialNumber) && !string.IsNullOrEmpty(baseInfo.PSN))
            {
                this.SerialNumber = baseInfo.PSN;
            }
            if (!string.IsNullOrEmpty(baseInfo.FriendlyName))
            {
                this.customName = baseInfo.FriendlyName;
            }

            var model = this.Model;
            if (!string.IsNullOrEmpty(model))
            {
                var brand = this.Brand;
                if (!string.IsNullOrEmpty(brand) && brand != model && model.StartsWith(brand, StringComparison.CurrentCultureIgnoreCase))
                {
                    model = model.Substring(brand.Length).Trim();
                }

                var manufacturer = this.Manufacturer;
                if (!string.IsNullOrEmpty(manufacturer) && manufacturer != model && model.StartsWith(manufacturer, StringComparison.CurrentCultureIgnoreCase))
                {
                    model = model.Substring(manufacturer.Length).Trim();
                }

                this.Model = model;
            }
        }

        public virtual IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        protected virtual void OnLoaded(SyncCompletedEventArgs e)
        {
            if (Loaded != null)
            {
                Loaded(this, e);
            }
        }

        protected virtual void OnChanged(EventArgs e)
        {
            if (this.Changed != null)
            {
                this.Changed(this, e);
            }
        }

        protected virtual void OnBatteryNotification(BatteryNotifyEventArgs e)
        {
            if (this.BatteryNotification != null)
            {
                this.BatteryNotification(this, e);
            }
        }

        public IDeviceInfoDictionary DeviceInfoDict
        {
            get
            {
                return this.dict;
            }
        }

        public virtual string SerialNumber
        {
            get { return this.GetDictString("SerialNumber", string.Empty); }
            set { this.dict["SerialNumber"] = value; }
        }

        public string Id
        {
            get
            {
                // When base info is present its Id always wins, so the copy taken in the
                // constructor is used only when there is no base info.
                return this.baseInfo != null ? this.baseInfo.Id : this.id;
            }
        }

        public virtual string DisplayName
        {
            get
            {
                // A user-chosen name always wins, and after that the base info's display name. The
                // name is built from parts only when there is no base info.
                string displayName = CustomName;
                if (!string.IsNullOrEmpty(displayName))
                {
                    return displayName;
                }

                if (baseInfo != null)
                {
                    return baseInfo.DisplayName;
                }

                string model = this.Model;
                string brand = this.Brand;
                string manufacturer = this.Manufacturer;

                string alias = this.Alias;

                if (!string.IsNullOrEmpty(model))
                {
                    // These StartsWith checks are culture-sensitive and case-sensitive, unlike the
                    // case-insensitive checks below.
                    if (!string.IsNullOrEmpty(brand) && model.StartsWith(brand))
                    {
                        model = model.Substring(brand.Length).Trim();
                    }
                    else if (!string.IsNullOrEmpty(manufacturer) && model.StartsWith(manufacturer))
                    {
                        model = model.Substring(manufacturer.Length).Trim();
                    }
                }

                if (!string.IsNullOrEmpty(model))
                {
                    // Puts the manufacturer, or else the brand, in front of the model. For
                    // example, manufacturer "Acme" and model "X1" give "Acme X1".
                    if (!string.IsNullOrEmpty(manufacturer) && !model.StartsWith(manufacturer, StringComparison.CurrentCultureIgnoreCase))
                    {
                        displayName = manufacturer + " " + model;
                    }
                    else if (!string.IsNullOrEmpty(brand) && !model.StartsWith(brand, StringComparison.CurrentCultureIgnoreCase))
                    {
                        displayName = brand + " " + model;
                    }
                    else
                    {
                        displayName = model;
                    }
                }

                // The alias is appended in parentheses unless the model already starts with it.
                // With no model, the result is only "(alias)".
                if (!string.IsNullOrEmpty(alias) && (null == model || !model.StartsWith(alias)))
                {
                    displayName += "(" + alias + ")";
                }

                return displayName;
            }
        }

        internal string CustomNameInternal
        {
            get
            {
                // Looks up a saved name by IMEI first, then by Id, and falls back to the friendly
                // name from the base info.
                var deviceName = "";

                if (!string.IsNullOrEmpty(this.IMEI))
                {
                    deviceName = BaseConfig.Instance.DeviceNames.GetDeviceName(this.IMEI);
                }

                if (!string.IsNullOrEmpty(this.Id) &&
                    string.IsNullOrEmpty(deviceName))
                {
                    deviceName = BaseConfig.Instance.DeviceNames.GetDeviceName(this.Id);
                }

                if (string.IsNullOrEmpty(deviceName))
                {
                    deviceName = this.customName;
                }

                return deviceName;
            }
            set
            {
                // Compared against the resolved name, so setting the name that is already shown
                // does not save it or raise Changed.
                if (value != this.CustomName)
                {
                    if (!string.IsNullOrEmpty(this.Id))
                    {
                        BaseConfig.Instance.DeviceNames.SetDeviceName(this.Id, value);
                    }
                    // The name is saved under both Id and IMEI, so either key finds it later.
                    if (this.Id != this.IMEI && !string.IsNullOrEmpty(this.IMEI))
                    {
                        BaseConfig.Instance.DeviceNames.SetDeviceName(this.IMEI, value);
                    }

                    this.customName = value;

                    if (this.baseInfo != null)
                    {
                        this.baseInfo.FriendlyName = value;
                    }

                    OnChanged(EventArgs.Empty);
                }
            }
        }

        public virtual string CustomName
        {
            get
            {
                return this.CustomNameInternal;
            }
            set
            {
                this.CustomNameInternal = value;
            }
        }

        public string Manufacturer
        {
            get { return this.GetDictString("Manufacturer", string.Empty); }
            set
            {
                this.dict["Manufacturer"] = value;

                if (this.baseInfo != null)
                {
                    this.baseInfo.Manufacturer = value;
                }
            }
        }

        public string Brand
        {
            get { return this.GetDictString("Brand", string.Empty); }
            set
            {
                this.dict["Brand"] = value;

                if (this.baseInfo != null)
                {
                    this.baseInfo.Brand = value;
                }
            }
        }

        public string Model
        {
            get { return this.GetDictString("Model", string.Empty); }
            set
            {
                string newModel = value;

                // Only Android models have a leading brand or manufacturer removed here. On other
                // platforms the value is stored as given.
                if (this.osplatform == MobilePlatformID.Android)
                {
                    string brand = this.Brand;
                    string manufacturer = this.Manufacturer;

                    if (!string.IsNullOrEmpty(newModel))
                    {
                        // The checks are case-sensitive. An empty brand matches every model
                        // through StartsWith, so only the brand branch runs and the manufacturer
                        // is never removed.
                        if (brand != newModel && newModel.StartsWith(brand))
                        {
                            newModel = newModel.Substring(brand.Length).Trim();
                        }
                        else if (manufacturer != newModel && newModel.StartsWith(manufacturer))
                        {
                            newModel = newModel.Substring(manufacturer.Length).Trim();
                        }
                    }
                }

                this.dict["Model"] = newModel;
                if (this.baseInfo != null)
                {
                    this.baseInfo.Model = newModel;
                }
            }
        }

        public string Alias
        {
            get { return this.GetDictString("Alias", string.Empty); }
            set { this.dict["Alias"] = value; }
        }

        public string Carrier
        {
            get { return this.GetDictString("Carrier", string.Empty); }
            set { this.dict["Carrier"] = value; }
        }

        public string PhoneNumber
        {
            get { return this.GetDictString("PhoneNumber", string.Empty); }
            set { this.dict["PhoneNumber"] = value; }
        }

        public string IMEI
        {
            get { return this.GetDictString("IMEI", string.Empty); }
            set { this.dict["IMEI"] = value; }
        }
        public string IMSI
        {
            get { return this.GetDictString("IMSI", string.Empty); }
            set { this.dict["IMSI"] = value; }
        }

        public string WiFiAddress
        {
            get { return this.GetDictString("WiFiAddress", string.Empty); }
            set { this.dict["WiFiAddress"] = value; }
        }

        public MobilePlatformID OSPlatform
        {
            get { return this.osplatform; }
            set { this.osplatform = value; }
        }
        public string OSVersion
        {
            get { return this.osversion; }
            set
            {
                this.osversion = value;
                // The version is also stored in the dictionary so the full set of details exposed
                // through DeviceInfoDict includes it.
                this.dict["OSVersion"] = value;
                
            }
        }

        public Version OSVersionCode
        {
            get { return this.osVersionCode; }
            protected set { this.osVersionCode = value; }
        }

        public string FirmwareVersion
        {
            get { return this.GetDictString("FirmwareVersion", string.Empty); }
            set { this.dict["FirmwareVersion"] = value; }
        }
        public Size ScreenSize
        {
            get { return this.screenSize; }
            set
            {
                this.screenSize = value;
                // Stored with invariant formatting as "WxH", for example 1080x1920.
                this.dict["ScreenSize"] = string.Format(NumberFormatInfo.InvariantInfo,
                    "{0}x{1}", value.Width, value.Height);
            }
        }
        public string Bootloader
        {
            get { return this.GetDictString("BootLoader", string.Empty); }
            set { this.dict["BootLoader"] = value; }
        }
        public string Baseband
        {
            get { return this.GetDictString("BaseBand", string.Empty); }
            set { this.dict["BaseBand"] = value; }
        }
        public string BatteryLevel
        {
            get { return this.GetDictString("BatteryLevel", string.Empty); }
            set { this.dict["BatteryLevel"] = value; }
        }

        public BatteryStatus BatteryStatus
        {
            // The status is written as an enum but read back with an int cast, which requires the
            // enum value to unbox as int.
            get { return (BatteryStatus)this.GetDictInt("BatteryStatus", 0); }
            set { this.dict["BatteryStatus"] = value; }
        }
        public string Locale
        {
            get { return this.locale; }
            set { this.locale = value; }
        }
        public string Language
        {
            get { return this.GetDictString("Language", string.Empty); }
            set { this.dict["Language"] = value; }
        }
        public string TimeZone
        {
            get { return this.GetDictString("TimeZone", string.Empty); }
            set { this.dict["TimeZone"] = value; }
        }
        public bool HasRoot { get; set; }
        public string Country
        {
            get { return this.GetDictString("Country", string.Empty); }
            set { this.dict["Country"] = value; }
        }
        public bool TryGetValue(string key, out object value)
        {
            return this.dict.TryGetValue(key, out value);
        }

        public string GetDictString(string key, string def)
        {
            object o;

            if (!dict.TryGetValue(key, out o))
                o = def;

            // The cast throws InvalidCastException if the stored value is not of the requested
            // type, and a stored null comes back as null instead of the default.
            return (string)o;
        }

        public bool GetDictBool(string key, bool def)
        {
            object o;

            if (!dict.TryGetValue(key, out o))
                o = def;

            return (bool)o;
        }

        public int GetDictInt(string key, int def)
        {
            object o;

            if (!dict.TryGetValue(key, out o))
                o = def;

            return (int)o;
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
            set { this.syncState = value; }
        }
        public int SyncVersion
        {
            get { return this.syncVersion; }
            set { this.syncVersion = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.All; }
        }

        public event SyncCompletedHandler Loaded;
        public event EventHandler Changed;

        public event BatteryNotifyEventHandler BatteryNotification;

        #endregion
    }
}
