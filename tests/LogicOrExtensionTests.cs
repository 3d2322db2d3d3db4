/*
 * Drives LogicOrExtension the way the host does. Committed property changes are mirrored into
 * _tile, which stands for the host's view of the tile, and raised events are recorded in order in
 * _events. Each test hands over the attributes and connects, optionally forcing the licence on,
 * and then asserts on _tile and _events. xUnit builds a new instance for every test, so these
 * fields always start empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.Attributes.Programming;
using SOLNOTEC.Extensions;
using Xunit;

namespace SOLNOTEC.Tests
{
    // One class, so that its tests run one at a time and none sees another's lor.fillins.
    public class LogicOrExtensionTests
    {
        private readonly LogicOrExtension _ext = new LogicOrExtension();
        /// <summary>
        /// A key appears here only after its committed value first differs from the value it had
        /// when created, so a test reading a key that never changed gets a KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, object> _tile = new Dictionary<string, object>();
        private readonly List<string> _events = new List<string>();

        public LogicOrExtensionTests()
        {
            _ext.PropertyValuesChanged += values => { foreach (KeyValuePair<string, object> v in values) _tile[v.Key] = v.Value; };
            _ext.OrEnabled += () => _events.Add("Or Enabled");
            _ext.OrDisabled += () => _events.Add("Or Disabled");
            _ext.OrActive += () => _events.Add("Or Active");
            _ext.OrInactive += () => _events.Add("Or Inactive");
        }

        // Hands over every attribute as the host does, signals 1 and 2 named, then connects.
        private void connect(string licenseKey)
        {
            _ext.SetUserAttribute("licenseKey", licenseKey);
            _ext.SetUserAttribute("iconActive", "green");
            _ext.SetUserAttribute("iconInactive", "grey");
            _ext.SetUserAttribute("signal01", "Kitchen");
            _ext.SetUserAttribute("signal02", "Garage");
            // The format {0:00} pads to two digits: 3 gives "signal03" and 10 gives "signal10".
            for (int i = 3; i < 11; i++) _ext.SetUserAttribute(String.Format("signal{0:00}", i), "");
            _ext.Connect();
        }

        // The test's own call past the licence check, which the refusing server never passes.
        private void connectLicensed()
        {
            connect("");
            // The private _license field of the base class is read through reflection and
            // isLicensed is set to true after Connect. Events raised during that Connect are
            // cleared, so each test's assertions count only its own events.
            License license = (License)typeof(SOLNOTECExtensionCloud).GetField("_license", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_ext);
            typeof(License).GetProperty("isLicensed").SetValue(license, true);
            _events.Clear();
        }

        [Fact]
        public void SettingsDeclareAttributesAndTakeFillIns()
        {
            Assert.Equal(new[] { "licenseKey", "iconActive", "iconInactive", "signal01", "signal02", "signal03", "signal04", "signal05", "signal06", "signal07", "signal08", "signal09", "signal10" }, _ext.UserAttributes.Select(a => a.Id));
            Assert.Equal("icRemoteButtonGreen", _ext.UserAttributes[1].DefaultValue);
            Assert.Equal("icPlaceholder", _ext.UserAttributes[2].DefaultValue);

            string path = Path.Combine(Path.GetDirectoryName(typeof(FillIns).Assembly.Location), "lor.fillins");
            // The fill-in names are unpadded, while the attribute ids are padded to two digits;
            // the test expects signal1 and signal3 to become the defaults of signal01 and
            // signal03, and expects signal4=Ignored not to reach signal04.
            File.WriteAllLines(path, new[] { "signal1=Kitchen", "signal3 = Hall", "signal4=Ignored" });
            try
            {
                // A fresh extension is needed because fill-ins are read in the constructor, and
                // _ext was built before this file existed.
                Dictionary<string, string> defaults = new LogicOrExtension().UserAttributes.ToDictionary(a => a.Id, a => a.DefaultValue);
                Assert.Equal(new[] { "Kitchen", "", "Hall", "" }, new[] { "signal01", "signal02", "signal03", "signal04" }.Select(k => defaults[k]));
            }
            finally
            {
                // Deleting in finally keeps later tests free of fill-ins even when an assertion
                // fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void RefusedLicenceDropsSignals()
        {
            // With the licence refused, the test expects both the screen row and the operation to
            // raise nothing, and the tile to stay on the inactive status and the iconInactive
            // value "grey".
            connect("ABC-123");
            _ext.SetPropertyValue("I01", true);
            _ext.Active("Kitchen");
            Assert.Empty(_events);
            Assert.Equal("^Inactive", _tile["mainStatus"]);
            Assert.Equal("grey", _tile["mainIcon"]);
        }

        [Fact]
        public void ScreenRowsDriveTheOr()
        {
            connectLicensed();
            // After a licensed connect, the row of named signal 1 is shown.
            Assert.Equal(true, _tile["V01"]);
            _ext.SetPropertyValue("I01", true);
            Assert.Equal(new[] { "Or Active" }, _events);
            Assert.Equal("^Active", _tile["mainStatus"]);
            Assert.Equal("green", _tile["mainIcon"]);
            _ext.SetPropertyValue("I02", true);
            _ext.SetPropertyValue("I01", false);
            // The OR stays active while I02 is true, so dropping I01 raises nothing; only dropping
            // the last true input raises Or Inactive.
            Assert.Single(_events);
            _ext.SetPropertyValue("I02", false);
            Assert.Equal(new[] { "Or Active", "Or Inactive" }, _events);
            Assert.Equal("^Inactive", _tile["mainStatus"]);
            Assert.Equal("grey", _tile["mainIcon"]);
        }

        [Fact]
        public void SignalOperationsByNameAndTheirChoices()
        {
            connectLicensed();
            _ext.Active("Garage");
            Assert.Equal(true, _tile["I02"]);
            _ext.Inactive("Garage");
            Assert.Equal(new[] { "Or Active", "Or Inactive" }, _events);
            Assert.Equal(false, _tile["I02"]);

            // The choices come from the private method named on Active's first parameter, and only
            // the two non-blank signal names are expected, in attribute order.
            DynamicAvailableValuesAttribute values = typeof(LogicOrExtension).GetMethod("Active").GetParameters()[0].GetCustomAttribute<DynamicAvailableValuesAttribute>();
            object names = typeof(LogicOrExtension).GetMethod(values.MethodName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_ext, null);
            Assert.Equal(new[] { "Kitchen", "Garage" }, (IEnumerable<string>)names);
        }

        [Fact]
        public void DisableAndEnableKeepTheSavedState()
        {
            connectLicensed();
            _ext.OrDisable();
            Assert.Equal(new[] { "Or Disabled" }, _events);
            Assert.Equal("DISABLED", _tile["mainStatus"]);
            Assert.Equal("icRemoteButtonYellow", _tile["secIcon"]);
            Assert.Equal(false, _tile["V01"]);
            _ext.SetPropertyValue("I01", true);
            Assert.Single(_events);

            // Connect restores the saved state through OrDisable, and OrEnable, in full.
            _ext.Connect();
            // The second Or Disabled comes from Connect restoring the saved disabled state, and
            // rows and inputs stay as they were while disabled.
            Assert.Equal(new[] { "Or Disabled", "Or Disabled" }, _events);
            Assert.Equal("DISABLED", _tile["mainStatus"]);
            Assert.Equal("icRemoteButtonYellow", _tile["secIcon"]);
            Assert.Equal(false, _tile["V01"]);
            _ext.Active("Kitchen");
            Assert.Equal(2, _events.Count);

            _ext.OrEnable();
            _ext.Connect();
            // OrEnable and the following Connect each raise Or Enabled, and the secondary icon is
            // cleared to "".
            Assert.Equal(new[] { "Or Disabled", "Or Disabled", "Or Enabled", "Or Enabled" }, _events);
            Assert.Equal("", _tile["secIcon"]);
        }

        [Fact]
        public void DisconnectHidesEveryRow()
        {
            connectLicensed();
            _ext.Disconnect();
            Assert.False(_ext.Connected);
            // Every V key in _tile must be false; keys never shown are absent, which also passes.
            Assert.DoesNotContain(_tile, v => v.Key.StartsWith("V") && (bool)v.Value);
        }

        [Fact]
        public void OrRules()
        {
            connectLicensed();
            // A blank-named signal is left out, yet the first evaluation still raises an event.
            _ext.SetPropertyValue("I03", true);
            // Signal 3 has a blank name, so its input is ignored, yet this first evaluation after
            // connect still reports Or Inactive.
            Assert.Equal(new[] { "Or Inactive" }, _events);
            Assert.Equal("^Inactive", _tile["mainStatus"]);
            _ext.SetPropertyValue("I03", false);
            Assert.Single(_events);

            // Names match without regard to case; an unknown name changes nothing.
            _ext.Active("nowhere");
            Assert.Single(_events);
            _ext.Active("KITCHEN");
            Assert.Equal(new[] { "Or Inactive", "Or Active" }, _events);
        }
    }
}
