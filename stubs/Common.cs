// Stand-in for the Crestron Home SDK, which no package registry serves: the results, enums and
// programming attributes that the extension uses, and no more.
using System;
using Crestron.RAD.Common.Enums;

namespace Crestron.RAD.Common
{
    public interface IOperationResult
    {
        OperationResultCode Code { get; }
    }

    public class OperationResult : IOperationResult
    {
        public OperationResult(OperationResultCode code)
        {
            Code = code;
        }
        public OperationResultCode Code { get; private set; }
    }
}

namespace Crestron.RAD.Common.Enums
{
    public enum OperationResultCode { Success }
    public enum UserAttributeType { DefaultState }
    public enum UserAttributeRequiredForConnectionType { Always }
    public enum UserAttributeDataType { String }
    public enum OperationType { Method }
    public enum DevicePropertyType { Boolean, String }
}

namespace Crestron.RAD.Common.Attributes.Programming
{
    // The host lists the operations and events of an extension by these attributes.
    [AttributeUsage(AttributeTargets.Method)]
    public class ProgrammableOperationAttribute : Attribute
    {
        public ProgrammableOperationAttribute(string name)
        {
            Name = name;
        }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Event)]
    public class ProgrammableEventAttribute : Attribute
    {
        public ProgrammableEventAttribute(string name)
        {
            Name = name;
        }
        public string Name { get; private set; }
    }

    // The host offers the list that the named method returns as the choices for the parameter.
    [AttributeUsage(AttributeTargets.Parameter)]
    public class DynamicAvailableValuesAttribute : Attribute
    {
        public DynamicAvailableValuesAttribute(string className, string methodName, OperationType type)
        {
            ClassName = className;
            MethodName = methodName;
            Type = type;
        }
        public string ClassName { get; private set; }
        public string MethodName { get; private set; }
        public OperationType Type { get; private set; }
    }
}
