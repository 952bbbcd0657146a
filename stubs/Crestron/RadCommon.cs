// Stand-in for the Crestron RAD driver framework (host platform): the common types the drivers use, plain.
using System;

namespace Crestron.RAD.Common.Enums
{
    public enum CommonCommandGroupType
    {
        Unknown,
        Zone2
    }

    public enum CommandAction
    {
        None,
        Toggle
    }

    /// <summary>The first member is the default, which the drivers read as "no match".</summary>
    public enum AudioConnections
    {
        Unknown,
        PVR,
        UHD,
        BlueRay,
        Sat,
        AV,
        Game,
        SetTopBox,
        Display,
        Cd,
        Aux,
        Net,
        Bluetooth,
        Fm,
        Dab,
        FollowZoneOne
    }

    public enum VideoConnections
    {
        Unknown,
        PVR,
        UHD,
        BlueRay,
        Sat,
        AV,
        Game,
        SetTopBox,
        FollowZoneOne
    }

    public enum OperationResultCode
    {
        Success,
        Error
    }

    public enum DevicePropertyType
    {
        Object,
        ArrayList
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    public interface ITcp
    {
        int Port { get; }
    }

    public interface ISerial
    {
    }
}

namespace Crestron.RAD.Common.Transports
{
    /// <summary>The framework's own TCP transport; the drivers stop it and talk through Janus instead.</summary>
    public class TcpTransport
    {
        public void Stop()
        {
        }
    }
}

namespace Crestron.RAD.Common.BasicDriver
{
    public class ValidatedRxData
    {
        public ValidatedRxData(bool ready, string data)
        {
            Ready = ready;
            Data = data;
        }

        public bool Ready { get; private set; }
        public string Data { get; private set; }
    }

    public class DataValidation
    {
    }

    /// <summary>Checks raw transport replies before the framework parses them.</summary>
    public abstract class ResponseValidation
    {
        protected ResponseValidation(byte id, DataValidation dataValidation)
        {
            Id = id;
            DataValidation = dataValidation;
        }

        public byte Id { get; set; }
        public DataValidation DataValidation { get; set; }

        public abstract ValidatedRxData ValidateResponse(string response, Enums.CommonCommandGroupType commandGroup);
    }
}

namespace Crestron.RAD.Common.Attributes.Programming
{
    [AttributeUsage(AttributeTargets.All)]
    public class AvailableValuesAttribute : Attribute
    {
        public AvailableValuesAttribute(params string[] values)
        {
            Values = values;
        }

        public string[] Values { get; private set; }
    }
}
