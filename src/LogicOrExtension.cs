using System;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.Extensions
{
    public class LogicOrExtension : SOLNOTECExtensionCloud
    {
        private const string extensionName = "LogicOr";

        private const string extensionId = "lor";
        private const bool et = false;

        private bool _firstTime { get; set; } = true;
        private List<signal> _signals { get; set; } = new List<signal>();

        /// <summary>
        /// Exceptions from building attributes and properties are caught and passed to onException,
        /// so they do not propagate out of construction.
        /// </summary>
        public LogicOrExtension() : base(extensionId, extensionName, et)
        {
            try
            {
                onConsole("LogicOr Constructor");
                establishAttributes();
                establishProperties();
            }
            catch (Exception e)
            {
                onException($"{extensionName} Constructor", e);
            }
        }

        private void establishAttributes()
        {
            _onClick = true;
            establishAttributesLicense("https://vendor.example/product/logic-or/");
            establishAttributesScreen(false, true);

            AddUserAttribute(UserAttributeType.DefaultState, "iconActive", "Active State Icon", "Icon to display when and condition is met", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "icRemoteButtonGreen");
            AddUserAttribute(UserAttributeType.DefaultState, "iconInactive", "Inactive State Icon", "Icon to display when and condition is not met.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "icPlaceholder");

            // Only signals 1 to 3 take a default from _fillIns, and the rest default to blank. A
            // blank name gives a signal whose Active flag is false, so it is left out of the OR.
            AddUserAttribute(UserAttributeType.DefaultState, "signal01", "Signal 01 Name", "Signal 1 description.  Leave blank if you do not want Signal 1 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, _fillIns.getParameter("signal1", ""));
            AddUserAttribute(UserAttributeType.DefaultState, "signal02", "Signal 02 Name", "Signal 2 description.  Leave blank if you do not want Signal 2 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, _fillIns.getParameter("signal2", ""));
            AddUserAttribute(UserAttributeType.DefaultState, "signal03", "Signal 03 Name", "Signal 3 description.  Leave blank if you do not want Signal 3 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, _fillIns.getParameter("signal3", ""));
            AddUserAttribute(UserAttributeType.DefaultState, "signal04", "Signal 04 Name", "Signal 4 description.  Leave blank if you do not want Signal 4 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.DefaultState, "signal05", "Signal 05 Name", "Signal 5 description.  Leave blank if you do not want Signal 5 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.DefaultState, "signal06", "Signal 06 Name", "Signal 6 description.  Leave blank if you do not want Signal 6 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.DefaultState, "signal07", "Signal 07 Name", "Signal 7 description.  Leave blank if you do not want Signal 7 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.DefaultState, "signal08", "Signal 08 Name", "Signal 8 description.  Leave blank if you do not want Signal 8 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.DefaultState, "signal09", "Signal 09 Name", "Signal 9 description.  Leave blank if you do not want Signal 9 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.DefaultState, "signal10", "Signal 10 Name", "Signal 10 description.  Leave blank if you do not want Signal 10 to be active.", true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "");

            _onClick = false;
            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();

            for (int i = 1; i < 11;  i++)
            {
                _properties[String.Format("I{0:00}", i)] = CreateProperty<bool>(new PropertyDefinition(String.Format("I{0:00}", i), "", DevicePropertyType.Boolean));
                _properties[String.Format("B{0:00}", i)] = CreateProperty<string>(new PropertyDefinition(String.Format("B{0:00}", i), "", DevicePropertyType.String));
                _properties[String.Format("V{0:00}", i)] = CreateProperty<bool>(new PropertyDefinition(String.Format("V{0:00}", i), "", DevicePropertyType.Boolean));
            }
        }
        /// <summary>
        /// The value is stored and committed before any routing. Only I01 to I10 go on to adjustOr,
        /// and other keys are just stored. The cast requires T to match the type the property was
        /// created with.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            ((PropertyValue<T>)_properties[propertyKey]).Value = value;
            Commit();
            switch (propertyKey)
            {
                case "I01":
                    adjustOr(1, Convert.ToBoolean(value));
                    break;
                case "I02":
                    adjustOr(2, Convert.ToBoolean(value));
                    break;
                case "I03":
                    adjustOr(3, Convert.ToBoolean(value));
                    break;
                case "I04":
                    adjustOr(4, Convert.ToBoolean(value));
                    break;
                case "I05":
                    adjustOr(5, Convert.ToBoolean(value));
                    break;
                case "I06":
                    adjustOr(6, Convert.ToBoolean(value));
                    break;
                case "I07":
                    adjustOr(7, Convert.ToBoolean(value));
                    break;
                case "I08":
                    adjustOr(8, Convert.ToBoolean(value));
                    break;
                case "I09":
                    adjustOr(9, Convert.ToBoolean(value));
                    break;
                case "I10":
                    adjustOr(10, Convert.ToBoolean(value));
                    break;
            }

            return new OperationResult(OperationResultCode.Success);
        }

        // ORENABLE Program Function
        [ProgrammableOperation("Or Enable")]
        public void OrEnable()
        {
            onConsole(String.Format("{0} Enable E:{1} L:{2}", _extensionName, _isEnabled, _license.isLicensed));
            // Calling it while already enabled does nothing, so OrEnabled fires only on a real
            // transition and never without a license.
            if (!_license.isLicensed || _isEnabled) return;

            _isEnabled = true;
            ((PropertyValue<string>)_properties["secIcon"]).Value = "";
            // onUpdate rewrites every property from the signal list, which restores the V flags
            // that OrDisable cleared.
            onUpdate();
            Commit();

            OrEnabled?.Invoke();
            // The stored flag is what Connect reads back to choose the starting state.
            this.SaveSetting("isEnabled", _isEnabled);
        }

        // ORDISABLE Program Function
        [ProgrammableOperation("Or Disable")]
        public void OrDisable()
        {
            onConsole(String.Format("{0} Disable E:{1} L:{2}", _extensionName, _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled) return;

            _isEnabled = false;
            ((PropertyValue<string>)_properties["secIcon"]).Value = "icRemoteButtonYellow";
            ((PropertyValue<string>)_properties["mainStatus"]).Value = "DISABLED";
            // All visibility flags are hidden while disabled. onUpdate sets them back from each
            // signal's Active once enabled again.
            for (int i = 1; i < 11; i++) ((PropertyValue<bool>)_properties[String.Format("V{0:00}", i)]).Value = false;
            Commit();

            OrDisabled?.Invoke();
            this.SaveSetting("isEnabled", _isEnabled);
        }

        private List<string> Names()
        {
            // Supplies the choices for the Active and Inactive operations. Signals with blank
            // names are excluded.
            return _signals.Where(y => y.Active).Select(x => x.Name).ToList();
        }

        [ProgrammableOperation("Signal Active")]
        public void Active([DynamicAvailableValues("LogicOrExtension", "Names", OperationType.Method)] string signal)
        {
            // Names are matched ignoring case under the current culture, and Find takes the first
            // match. An unknown name returns without changing anything.
            signal s = _signals.Find(x => string.Equals(x.Name, signal, StringComparison.CurrentCultureIgnoreCase));
            if (s == null) return;
            adjustOr(s.Index, true);
        }

        [ProgrammableOperation("Signal Inactive")]
        public void Inactive([DynamicAvailableValues("LogicOrExtension", "Names", OperationType.Method)] string signal)
        {
            signal s = _signals.Find(x => string.Equals(x.Name, signal, StringComparison.CurrentCultureIgnoreCase));
            if (s == null) return;
            adjustOr(s.Index, false);
        }

        [ProgrammableEvent("Or Enabled")]
        public event Action OrEnabled;

        [ProgrammableEvent("Or Disabled")]
        public event Action OrDisabled;
        
        [ProgrammableEvent("Or Active")]
        public event Action OrActive;
        
        [ProgrammableEvent("Or Inactive")]
        public event Action OrInactive;

        private bool _lastActivation { get; set; } = false;
        private string _iconActive { get; set; }
        private string _iconInactive { get; set; }
        /// <summary>
        /// Sets one signal's state and re-evaluates the OR. While unlicensed or disabled it returns
        /// before storing the state, so input received then is lost, and after re-enabling the OR
        /// reflects only earlier states.
        /// </summary>
        private void adjustOr(int signal, bool state)
        {
            onConsole(String.Format("{0} Signal {1} S:{2} E:{3} L:{4}", _extensionName, signal, state, _isEnabled, _license.isLicensed));
            if (!_license.isLicensed || !_isEnabled) return;
            
            signal s = _signals.Find(x => x.Index == signal);
            s.State = state;
            ((PropertyValue<bool>)_properties[String.Format("I{0:00}", signal)]).Value = state;

            // Only signals with a name count. For example, if signal 1 is named and true and
            // signal 2 is blank and true, the result is true. If signal 1 then goes false, the
            // result is false even though signal 2 is still true.
            bool or = _signals.Where(x => x.Active).Any(x => x.State);

            // Events fire only when the result changes. _firstTime forces the first evaluation to
            // fire even when the result equals the initial false, so a first input of false raises
            // OrInactive once.
            if (_firstTime || or != _lastActivation)
            {
                if(or)
                {
                    onConsole(_extensionName +" Activate");
                    OrActive?.Invoke();
                } else
                {
                    onConsole(_extensionName + " Inactive");
                    OrInactive?.Invoke();
                }
                _firstTime = false;
                _lastActivation = or;
                // onUpdate runs only on a change of result, so the icon and status are refreshed
                // just when the combined state flips.
                onUpdate();
            }
        }

        /// <summary>
        /// Every signalNN key appends a new entry and nothing removes earlier ones, so list order
        /// follows arrival order, not index.
        /// </summary>
        protected override void onStrings(string key, string value)
        {
            base.onStrings(key, value);
            switch(key)
            {
                case "iconActive":
                    _iconActive = value;
                    break;
                case "iconInactive":
                    _iconInactive = value;
                    break;

                case "signal01":
                    _signals.Add(new signal(value, 1));
                    break;
                case "signal02":
                    _signals.Add(new signal(value, 2));
                    break;
                case "signal03":
                    _signals.Add(new signal(value, 3));
                    break;
                case "signal04":
                    _signals.Add(new signal(value, 4));
                    break;
                case "signal05":
                    _signals.Add(new signal(value, 5));
                    break;
                case "signal06":
                    _signals.Add(new signal(value, 6));
                    break;
                case "signal07":
                    _signals.Add(new signal(value, 7));
                    break;
                case "signal08":
                    _signals.Add(new signal(value, 8));
                    break;
                case "signal09":
                    _signals.Add(new signal(value, 9));
                    break;
                case "signal10":
                    _signals.Add(new signal(value, 10));
                    break;
            }
        }

        public override void Connect()
        {
            onConsole($"{_extensionName} Connect");
            try
            {
                // _initializing must be false before the onUpdate calls below, because onUpdate
                // returns immediately while it is true.
                Connected = true;
                _initializing = false;
                _isInitialized = true;
                _license.Link(_licenseKey);

                // The saved setting defaults to true, so a new instance starts enabled. The
                // opposite state is set first so that OrEnable or OrDisable makes the transition
                // and raises its event, and the saved state is set again after the call.
                bool enabled = this.getSetting<bool>("isEnabled", true);
                _isEnabled = !enabled;
                if (enabled)
                {
                    OrEnable();
                } else
                {
                    OrDisable();
                }
                // OrEnable and OrDisable return early without a license and leave the inverted
                // value in place, so the saved value is set here either way.
                _isEnabled = enabled;

                // Refreshes the display even when the enable or disable call returned early.
                onUpdate();
                Commit();
            }
            catch (Exception e)
            {
                onException(_extensionName + " Connect", e);
            }
        }

        /// <summary>
        /// Hides all ten signal rows. It does not commit, so the change is published by a later
        /// Commit.
        /// </summary>
        protected override void onClear()
        {
            for (int i = 1; i < 11; i++) ((PropertyValue<bool>)_properties[String.Format("V{0:00}", i)]).Value = false;
        }

        protected override void onUpdate()
        {
            onConsole(String.Format("{0} onUpdate {1}:{2}", _extensionName, _initializing, _hasError));
            // While in error or initializing nothing is written, so no properties change until
            // Connect clears _initializing.
            if (_hasError || _initializing) return;

            ((PropertyValue<string>)_properties["mainIcon"]).Value = _lastActivation ? _iconActive : _iconInactive;

            // Only indices that came through onStrings are written. A row is visible only if its
            // signal has a name and the extension is enabled, so blank signals are always hidden.
            foreach (signal s in _signals)
            {
                ((PropertyValue<bool>)_properties[String.Format("I{0:00}", s.Index)]).Value = s.State;
                ((PropertyValue<string>)_properties[String.Format("B{0:00}", s.Index)]).Value = s.Name;
                ((PropertyValue<bool>)_properties[String.Format("V{0:00}", s.Index)]).Value = s.Active && _isEnabled;
            }

            ((PropertyValue<string>)_properties["secIcon"]).Value = _isEnabled ? "" : "icRemoteButtonYellow";
            ((PropertyValue<string>)_properties["mainStatus"]).Value = !_isEnabled ? "DISABLED" : _lastActivation ? "^Active" : "^Inactive";

            Commit();
        }

        /// <summary>
        /// Holds one input of the OR. Index links it to the I, B and V property suffix, and Active
        /// is derived from the name once when it is created.
        /// </summary>
        private class signal
        {
            public signal(string name, int index)
            {
                Index = index;
                Name = name;
                // An empty or null name gives an inactive signal, which Names, the OR and the V
                // flags all skip.
                Active = !string.IsNullOrEmpty(name);
                // Every signal starts false, so before any input the OR is false.
                State = false;
            }
            public int Index { get; set; }
            public string Name { get; set; }
            public bool Active { get; set; }
            public bool State { get; set; }
        }
    }
}
