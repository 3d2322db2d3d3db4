// Stand-in for the Crestron Home SDK, which no package registry serves: the extension device base
// class and its properties, with the members the extension calls and those through which the host
// drives it.
using System;
using System.Collections.Generic;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    public class PropertyDefinition
    {
        public PropertyDefinition(string key, string name, DevicePropertyType type)
        {
            Key = key;
            Name = name;
            Type = type;
        }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public DevicePropertyType Type { get; private set; }
    }

    public class PropertyValue<T>
    {
        public T Value { get; set; }
    }
}

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    // What the host shows the installer for one user attribute.
    public class UserAttribute
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
    }

    public abstract class AExtensionDevice
    {
        private readonly Dictionary<string, Func<object>> _values = new Dictionary<string, Func<object>>();
        private readonly Dictionary<string, object> _committed = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public List<UserAttribute> UserAttributes { get; } = new List<UserAttribute>();

        // Raised by Commit with each property key whose value changed since the last Commit.
        public event Action<IDictionary<string, object>> PropertyValuesChanged;

        public bool Connected { get; protected set; }

        public abstract void Connect();

        public virtual void Disconnect()
        {
            Connected = false;
        }

        public virtual void SetUserAttribute(string attributeId, string attributeValue)
        {
        }

        public IOperationResult SetPropertyValue<T>(string propertyKey, T value)
        {
            return SetDriverPropertyValue(propertyKey, value);
        }

        protected abstract IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value);

        protected PropertyValue<T> CreateProperty<T>(PropertyDefinition definition)
        {
            PropertyValue<T> property = new PropertyValue<T>();
            _values[definition.Key] = () => property.Value;
            _committed[definition.Key] = property.Value;
            return property;
        }

        protected void Commit()
        {
            Dictionary<string, object> changed = new Dictionary<string, object>();
            foreach (KeyValuePair<string, Func<object>> v in _values)
            {
                object value = v.Value();
                if (Equals(value, _committed[v.Key])) continue;
                _committed[v.Key] = value;
                changed[v.Key] = value;
            }
            if (changed.Count > 0) PropertyValuesChanged?.Invoke(changed);
        }

        protected void AddUserAttribute(UserAttributeType type, string attributeId, string label, string description, bool persistent, UserAttributeRequiredForConnectionType requiredForConnection, UserAttributeDataType dataType, string defaultValue)
        {
            UserAttributes.Add(new UserAttribute { Id = attributeId, Label = label, Description = description, DefaultValue = defaultValue });
        }

        protected void SaveSetting(string key, object value)
        {
            _settings[key] = value;
        }

        protected object GetSetting(string key)
        {
            object value;
            return _settings.TryGetValue(key, out value) ? value : null;
        }
    }
}
