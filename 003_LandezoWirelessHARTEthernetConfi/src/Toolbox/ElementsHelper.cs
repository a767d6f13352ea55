using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;

namespace Landezo.WirelessHART_Ethernet_Configurator.Toolbox
{
    /// <summary>
    /// Works on the gateway's flat element list, where a tree id is the parent's tree id, a dot and
    /// the OPC name.
    /// </summary>
    public static class ElementsHelper
    {
        public static string ParentId(string treeItemId)
        {
            var index = treeItemId.LastIndexOf('.');
            return index < 0 ? string.Empty : treeItemId.Substring(0, index);
        }

        /// <summary>
        /// True when another element below the same parent already has the OPC name.
        /// </summary>
        public static bool IsDeviceDuplicate(string name, string treeItemId, List<ConfigElement> elements)
        {
            var id = ParentId(treeItemId) + "." + name;
            return elements.Any(e => e.TreeItemId != treeItemId && e.TreeItemId == id);
        }

        /// <summary>
        /// The element with the tree id and every element below it.
        /// </summary>
        public static List<ConfigElement> Subtree(string treeItemId, List<ConfigElement> elements)
        {
            return elements.Where(e => e.TreeItemId == treeItemId || e.TreeItemId.StartsWith(treeItemId + ".")).ToList();
        }

        /// <summary>
        /// Gives the elements whose tree id starts with oldId the new id in its place.
        /// </summary>
        public static void ChangeTreeItemId(string oldId, string newId, IEnumerable<ConfigElement> elements)
        {
            foreach (var element in elements.Where(e => e.TreeItemId == oldId || e.TreeItemId.StartsWith(oldId + ".")).ToList())
            {
                element.TreeItemId = newId + element.TreeItemId.Substring(oldId.Length);
            }
        }

        /// <summary>
        /// The name with the lowest number appended (or none) that no child of parentId holds.
        /// </summary>
        public static string UniqueName(string name, string parentId, List<ConfigElement> elements)
        {
            var candidate = name;
            for (int i = 1; elements.Any(e => e.TreeItemId == parentId + "." + candidate); i++)
            {
                candidate = name + i;
            }
            return candidate;
        }

        /// <summary>
        /// The counters the gateway and its devices hold.
        /// </summary>
        public static HashSet<int> UsedCounters(ConfigGateway gateway)
        {
            return new HashSet<int>(gateway.Elements.OfType<ConfigDevice>().Select(d => d.Counter)) { gateway.Counter };
        }

        /// <summary>
        /// The lowest counter from 1 to 255 that neither the gateway nor a device holds; 0 when all are taken.
        /// </summary>
        public static int FreeCounter(ConfigGateway gateway)
        {
            var used = UsedCounters(gateway);
            return Enumerable.Range(1, 255).FirstOrDefault(c => !used.Contains(c));
        }

        /// <summary>
        /// The gateway and folders hold folders, devices and adapters; an adapter holds devices.
        /// </summary>
        public static bool CanHold(ConfigElement target, ConfigElement element)
        {
            if (element == null || element is ConfigGateway) return false;
            if (target is ConfigGateway || target is ConfigFolder) return true;
            var adapter = target as ConfigDevice;
            var device = element as ConfigDevice;
            return adapter != null && adapter.IsAdapter && device != null && !device.IsAdapter;
        }

        /// <summary>
        /// Copies the elements through XML, as the configuration file stores them.
        /// </summary>
        public static List<ConfigElement> Clone(List<ConfigElement> elements)
        {
            var holder = new ConfigGateway { Elements = elements };
            var serializer = new XmlSerializer(typeof(ConfigGateway));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, holder);
                stream.Position = 0;
                return ((ConfigGateway)serializer.Deserialize(stream)).Elements;
            }
        }
    }
}
