/*
 * Shared base for cloud extensions on the extension device. The constructor loads the licence and
 * the fill-ins for the extension id. A subclass declares the licence attribute, its screen flags
 * and the main tile properties through the establish methods. Every attribute the host hands over
 * passes through SetUserAttribute into onStrings, which subclasses extend. Disconnect runs onClear
 * and then Commit, so cleared values reach the host. onException logs the error and sets
 * _hasError.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace SOLNOTEC.Extensions
{
    public abstract class SOLNOTECExtensionCloud : AExtensionDevice
    {
        private const string licenseKeyId = "licenseKey";

        protected string _extensionName;

        /// <summary>
        /// Tile properties by key; a subclass writes their Value, and nothing reaches the host
        /// until a Commit.
        /// </summary>
        protected Dictionary<string, object> _properties = new Dictionary<string, object>();
        protected License _license;
        protected FillIns _fillIns;
        protected string _licenseKey = "";

        protected bool _isEnabled;
        protected bool _initializing = true;
        protected bool _isInitialized;
        protected bool _hasError;
        protected bool _onClick;
        protected bool _onlyTile;

        protected SOLNOTECExtensionCloud(string extensionId, string extensionName, bool et)
        {
            _extensionName = extensionName;
            _license = new License(extensionId);
            _fillIns = new FillIns(extensionId);
        }

        protected void onConsole(string message)
        {
            Console.WriteLine(message);
        }

        protected void onException(string where, Exception e)
        {
            onConsole(String.Format("{0} Exception: {1}", where, e.Message));
            _hasError = true;
        }

        protected void establishAttributesLicense(string url)
        {
            // The licence key starts empty and is marked as required for every connection.
            AddUserAttribute(UserAttributeType.DefaultState, licenseKeyId, "License Key", "Get a license key at " + url, true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "");
        }

        protected void establishAttributesScreen(bool onClick, bool onlyTile)
        {
            _onClick = onClick;
            _onlyTile = onlyTile;
        }

        protected void establishPropertiesMain()
        {
            _properties["mainIcon"] = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.String));
            _properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.String));
            _properties["secIcon"] = CreateProperty<string>(new PropertyDefinition("secIcon", "", DevicePropertyType.String));
        }

        protected T getSetting<T>(string key, T defaultValue)
        {
            // A setting that is missing or null gives the default; any other value goes through
            // Convert.ChangeType, which throws when it cannot convert, for example the string
            // "abc" to bool.
            object value = GetSetting(key);
            if (value == null) return defaultValue;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            base.SetUserAttribute(attributeId, attributeValue);
            // The base stores the attribute first, and then the subclass hook sees it.
            onStrings(attributeId, attributeValue);
        }

        public override void Disconnect()
        {
            base.Disconnect();
            // onClear must run before Commit, or the reset values would wait for some later Commit
            // to reach the host.
            onClear();
            Commit();
        }

        protected virtual void onStrings(string key, string value)
        {
            // An override that skips calling this base never records the licence key.
            if (key == licenseKeyId) _licenseKey = value;
        }

        protected virtual void onUpdate()
        {
        }

        protected virtual void onClear()
        {
        }
    }
}
