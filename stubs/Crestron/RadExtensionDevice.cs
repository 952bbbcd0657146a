// Stand-in for the Crestron RAD framework's extension device type (host platform), plain: properties, lists
// and objects keep their values, Commit raises Committed, and SendCommand is the host's way in to DoCommand.
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    public interface IPropertyValue
    {
    }

    public interface IOperationResult
    {
        OperationResultCode Code { get; }
    }
}

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public class OperationResult : IOperationResult
    {
        public OperationResult(OperationResultCode code)
        {
            Code = code;
        }

        public OperationResultCode Code { get; private set; }
    }

    public class PropertyDefinition
    {
        public PropertyDefinition(string key, string name, DevicePropertyType type, ClassDefinition classDefinition = null)
        {
            Key = key;
            Name = name;
            Type = type;
            ClassDefinition = classDefinition;
        }

        public string Key { get; private set; }
        public string Name { get; private set; }
        public DevicePropertyType Type { get; private set; }
        public ClassDefinition ClassDefinition { get; private set; }
    }

    public class ClassDefinition
    {
        public ClassDefinition(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
        public List<PropertyDefinition> Properties = new List<PropertyDefinition>();

        public void AddProperty(PropertyDefinition property)
        {
            Properties.Add(property);
        }
    }

    public class PropertyValue<T> : IPropertyValue
    {
        public T Value { get; set; }
    }

    public class ObjectValue
    {
        private readonly Dictionary<string, IPropertyValue> _values = new Dictionary<string, IPropertyValue>();

        public ObjectValue(ClassDefinition classDefinition)
        {
            ClassDefinition = classDefinition;
        }

        public ClassDefinition ClassDefinition { get; private set; }

        public PropertyValue<T> GetValue<T>(string key)
        {
            IPropertyValue value;
            if (!_values.TryGetValue(key, out value))
            {
                value = new PropertyValue<T>();
                _values[key] = value;
            }
            return (PropertyValue<T>)value;
        }
    }

    public class ObjectList : IPropertyValue
    {
        public List<ObjectValue> Objects = new List<ObjectValue>();

        public void Clear()
        {
            Objects.Clear();
        }

        public void AddObject(ObjectValue item)
        {
            Objects.Add(item);
        }
    }

    public abstract class AExtensionDevice : IDisposable
    {
        /// <summary>The device's properties and lists by key, as the host reads them.</summary>
        public Dictionary<string, IPropertyValue> Properties = new Dictionary<string, IPropertyValue>();

        public event Action Committed;

        public bool Connected { get; set; }
        public int Port { get; protected set; }

        public IOperationResult SendCommand(string command, params string[] parameters)
        {
            return DoCommand(command, parameters);
        }

        protected abstract IOperationResult DoCommand(string command, string[] parameters);
        protected abstract IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value);
        protected abstract IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value);

        protected PropertyValue<T> CreateProperty<T>(PropertyDefinition definition)
        {
            PropertyValue<T> property = new PropertyValue<T>();
            Properties[definition.Key] = property;
            return property;
        }

        protected ClassDefinition CreateClassDefinition(string id)
        {
            return new ClassDefinition(id);
        }

        protected ObjectList CreateList(PropertyDefinition definition)
        {
            ObjectList list = new ObjectList();
            Properties[definition.Key] = list;
            return list;
        }

        protected ObjectValue CreateObject(ClassDefinition classDefinition)
        {
            return new ObjectValue(classDefinition);
        }

        protected void Commit()
        {
            if (Committed != null)
            {
                Committed();
            }
        }

        protected void Log(string message)
        {
            Crestron.SimplSharp.CrestronConsole.PrintLine(message);
        }

        public virtual void Dispose()
        {
        }
    }
}
