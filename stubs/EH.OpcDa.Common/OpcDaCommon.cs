// Stand-in for the outside EH.OpcDa.Common library (the OPC DA server's plug-in SDK):
// the attributes, interfaces, data types and logging that the plug-in calls, nothing more.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using EH.OpcDa.Common.DataTypes;

namespace EH.OpcDa.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataProviderAttribute : Attribute
    {
        public DataProviderAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StructureProviderAttribute : Attribute
    {
        public StructureProviderAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ReferencedDataProviderAttribute : Attribute
    {
        public ReferencedDataProviderAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace EH.OpcDa.Common.Interfaces
{
    using EH.OpcDa.Common.Logging;

    /// <summary>Handed in by the host; the plug-in keeps it but calls nothing on it.</summary>
    public interface IDataProviderCallback { }

    /// <summary>Handed in by the host; the plug-in keeps it but calls nothing on it.</summary>
    public interface IStructureProviderCallback { }

    public interface IDataProvider : IDisposable
    {
        string Name { get; }
        void Initialize(string applicationDataRootFolder, IDataProviderCallback callback, ILogProvider log);
        int Read(int nodeId, out ValueQt value);
        int Write(int nodeId, ValueQt value);
        void Shutdown();
    }

    public interface IStructureProvider : IDisposable
    {
        string Name { get; }
        void Initialize(string applicationDataRootFolder, IDataProvider[] dataProviders, IStructureProviderCallback callback, ILogProvider log);
        void GetStructure(IDataProvider dataProvider, out List<OpcElement> elements);
        void Shutdown();
    }
}

namespace EH.OpcDa.Common.DataTypes
{
    public enum OPCQuality
    {
        Bad = 0x00,
        BadLastKnownValue = 0x14,
        Good = 0xC0
    }

    [Flags]
    public enum OPCAccess
    {
        READABLE = 1,
        WRITEABLE = 2
    }

    /// <summary>Value, quality and time stamp of one item.</summary>
    public class ValueQt
    {
        public ValueQt(object value, OPCQuality quality, DateTime timeStamp)
        {
            Value = value;
            Quality = quality;
            TimeStamp = timeStamp;
        }

        public object Value { get; }
        public OPCQuality Quality { get; }
        public DateTime TimeStamp { get; }
    }

    /// <summary>One item of the server's address space; round-trips through XmlSerializer with its typed value.</summary>
    [Serializable]
    public class OpcElement
    {
        public OpcElement() { }

        public OpcElement(string itemId, OPCAccess accessRights, XmlQualifiedName dataType, object value, int communicationNodeId)
            : this(itemId, accessRights, dataType, value, communicationNodeId, 0)
        {
        }

        public OpcElement(string itemId, OPCAccess accessRights, XmlQualifiedName dataType, object value, int communicationNodeId, int propertyId)
        {
            ItemId = itemId;
            AccessRights = accessRights;
            DataType = dataType;
            Value = value;
            CommunicationNodeId = communicationNodeId;
            PropertyId = propertyId;
        }

        public string ItemId { get; set; }
        public OPCAccess AccessRights { get; set; }
        public XmlQualifiedName DataType { get; set; }
        public object Value { get; set; }
        public int CommunicationNodeId { get; set; }
        public int PropertyId { get; set; }
    }
}

namespace EH.OpcDa.Common.Logging
{
    /// <summary>Handed in by the host; logging goes through the static Log.</summary>
    public interface ILogProvider { }

    /// <summary>Writes to standard error; Debug lines only when OPCDA_DEBUG is set.</summary>
    public static class Log
    {
        private static readonly bool DebugOn = Environment.GetEnvironmentVariable("OPCDA_DEBUG") != null;
        private static readonly object Sync = new object();

        private static void Write(string level, object sender, string message)
        {
            var name = sender as string ?? sender?.GetType().Name ?? "-";
            lock (Sync)
            {
                Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} [{name}] {message}");
            }
        }

        public static void Debug(object sender, string message) { if (DebugOn) Write("DEBUG", sender, message); }
        public static void Info(object sender, string message) => Write("INFO", sender, message);
        public static void Error(object sender, string message) => Write("ERROR", sender, message);
        public static void ErrorEx(object sender, Exception ex, string message) => Write("ERROR", sender, message + " (" + ex.GetType().Name + ")");
        public static void Enter(object sender, string method) => Debug(sender, "Enter " + method);
        public static void WinEventError(object sender, string message) => Write("EVENT", sender ?? "EventLog", message);
    }
}
