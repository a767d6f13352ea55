// Stand-in for the outside EH.Opc.Toolbox library: XML serialization helpers, the
// [DefaultDataSetter] attribute and the generic service base, as the project calls them.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

namespace EH.Opc.Toolbox.Attributes
{
    /// <summary>Marks the method that fills a new object with its default data.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DefaultDataSetterAttribute : Attribute { }
}

namespace EH.Opc.Toolbox.Generic
{
    public abstract class GenericService<TResult, TArgument>
    {
        public abstract TResult Execute(TArgument argument, CancellationToken token);
    }
}

namespace EH.Opc.Toolbox.Serialization
{
    using EH.Opc.Toolbox.Attributes;

    public static class XmlSerialization
    {
        public static void XmlSerializeObject(string path, object obj)
        {
            var serializer = new XmlSerializer(obj.GetType());
            using (var stream = new FileStream(path, FileMode.Create))
            {
                serializer.Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Returns the object read from path, or null with the exception set. With createIfMissing a
        /// missing file gives a new object filled by its [DefaultDataSetter] method, which is written to path.
        /// </summary>
        public static object XmlDeserializeObject(string path, Type type, out Exception exception, bool createIfMissing)
        {
            exception = null;
            try
            {
                if (createIfMissing && !File.Exists(path))
                {
                    var created = Activator.CreateInstance(type);
                    var setter = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.GetCustomAttributes(typeof(DefaultDataSetterAttribute), true).Any());
                    setter?.Invoke(created, null);
                    XmlSerializeObject(path, created);
                    return created;
                }

                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    return new XmlSerializer(type).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                exception = e;
                return null;
            }
        }
    }
}
