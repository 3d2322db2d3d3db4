// The start: a short console host that does the host's part on the real LogicOrExtension, one
// typed command a line (attr, connect, disconnect, set, op, values).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Extensions;

namespace SOLNOTEC.Example
{
    public static class Program
    {
        public static void Main()
        {
            LogicOrExtension ext = new LogicOrExtension();
            HashSet<string> given = new HashSet<string>();
            bool connected = false;

            // The attribute list is printed first, so the user sees which ids and defaults the
            // attr command accepts.
            foreach (UserAttribute a in ext.UserAttributes) Console.WriteLine("attribute {0} \"{1}\" default \"{2}\"", a.Id, a.Label, a.DefaultValue);
            foreach (EventInfo e in typeof(LogicOrExtension).GetEvents())
            {
                ProgrammableEventAttribute pe = e.GetCustomAttribute<ProgrammableEventAttribute>();
                // The handler is an Action, and AddEventHandler needs a delegate of the event's
                // own type, so only events declared as Action take it.
                if (pe != null) e.AddEventHandler(ext, (Action)(() => Console.WriteLine("event " + pe.Name)));
            }
            ext.PropertyValuesChanged += values =>
            {
                // Each batch that Commit reports is printed as one key = value line per changed
                // property.
                foreach (KeyValuePair<string, object> v in values) Console.WriteLine("{0} = {1}", v.Key, v.Value);
            };

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The line splits into at most three parts: command, argument and a rest that
                // keeps its spaces; "attr signal01 Front Door" gives arg "signal01" and rest
                // "Front Door", while "attr signal01" gives rest "", which sets the attribute to
                // empty.
                string[] words = line.Trim().Split(new[] { ' ' }, 3);
                string arg = words.Length > 1 ? words[1] : null;
                string rest = words.Length > 2 ? words[2] : "";
                try
                {
                    // A command whose when guard fails, such as attr with no argument, falls
                    // through to the default error line.
                    switch (words[0])
                    {
                        case "":
                            break;
                        case "attr" when arg != null:
                            given.Add(arg);
                            ext.SetUserAttribute(arg, rest);
                            break;
                        case "connect":
                            if (!connected)
                            {
                                // On the first connect only, every attribute not typed by hand
                                // gets its default, so the extension has seen all of them before
                                // Connect runs.
                                foreach (UserAttribute a in ext.UserAttributes.Where(x => !given.Contains(x.Id))) ext.SetUserAttribute(a.Id, a.DefaultValue);
                                connected = true;
                            }
                            ext.Connect();
                            break;
                        case "disconnect":
                            ext.Disconnect();
                            break;
                        case "set" when arg != null:
                            // Every command reads this extension; `given` holds the attribute ids
                            // typed with attr, so that the first connect hands over defaults only
                            // for the others.
                            bool b;
                            // bool.TryParse ignores case, so "set I01 TRUE" sends the bool true;
                            // any other text, such as "set I01 1", goes in as a string.
                            if (bool.TryParse(rest, out b)) ext.SetPropertyValue(arg, b);
                            else ext.SetPropertyValue(arg, rest);
                            break;
                        case "op" when operation(arg) != null:
                            MethodInfo op = operation(arg);
                            // A parameterless operation is invoked with no arguments and any other
                            // with the rest text as its single argument; an operation with two or
                            // more parameters makes Invoke throw, which the catch below prints.
                            op.Invoke(ext, op.GetParameters().Length == 0 ? null : new object[] { rest });
                            break;
                        case "values" when operation(arg) != null:
                            foreach (ParameterInfo p in operation(arg).GetParameters())
                            {
                                DynamicAvailableValuesAttribute dv = p.GetCustomAttribute<DynamicAvailableValuesAttribute>();
                                if (dv == null) continue;
                                // The method named by the attribute may be private, hence
                                // NonPublic, and its result is cast to IEnumerable<string>.
                                MethodInfo names = typeof(LogicOrExtension).GetMethod(dv.MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                Console.WriteLine("values " + string.Join(", ", (IEnumerable<string>)names.Invoke(ext, null)));
                            }
                            break;
                        default:
                            Console.WriteLine("error: unknown command or operation: " + line.Trim());
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions thrown inside a reflected call arrive wrapped in a
                    // TargetInvocationException, so the inner message is shown when there is one.
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
        }

        // The public method that carries [ProgrammableOperation], found by its name.
        private static MethodInfo operation(string name)
        {
            // GetMethod without binding flags finds only public methods, and it matches the name
            // with case, so "op active" finds nothing.
            MethodInfo m = name == null ? null : typeof(LogicOrExtension).GetMethod(name);
            return m != null && m.GetCustomAttribute<ProgrammableOperationAttribute>() != null ? m : null;
        }
    }
}
