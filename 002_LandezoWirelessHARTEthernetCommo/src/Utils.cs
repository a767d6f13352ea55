/*
 * Static helpers shared across the program. They format byte sequences for logs, read a plant
 * configuration from XML and write embedded resources to disk. They also pack a device counter
 * with a node id into one integer and unpack it into counter, command and OPC id bytes. A
 * card-and-channel dictionary of device names can be turned into a two-level OPC element tree. The
 * methods keep no state and do not call each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Landezo.WirelessHART_Ethernet_Common.Configuration;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common
{
    public class Utils
    {
        /// <summary>
        /// Convert a sequecne of bytes to a hex string.
        /// </summary>
        /// <param name="buffer">Bytes to be converted</param>
        /// <returns>Concatenated hex string</returns>
        public static string ConvertToHexString(IEnumerable<byte> buffer)
        {
            // Null gives an empty string. Otherwise each byte becomes two uppercase hex digits
            // with no separator, so {0x0A, 0xFF} gives "0AFF".
            if (buffer == null)
            {
                return String.Empty;
            }
            var sb = new StringBuilder();
            foreach (byte b in buffer)
            {
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Convert a sequecne of bytes to a comma separated decimal string.
        /// </summary>
        /// <param name="buffer">Bytes to be converted</param>
        /// <returns>Concatenated decimal string</returns>
        public static string ConvertToDecString(IEnumerable<byte> buffer)
        {
            if (buffer == null)
            {
                return String.Empty;
            }
            var sb = new StringBuilder();
            foreach (byte b in buffer)
            {
                // Every byte is followed by a comma, including the last, so {10, 255} gives
                // "10,255,".
                sb.AppendFormat("{0},", b);
            }
            return sb.ToString();
        }

        public static PlantConfiguration ReadPlantConfiguration(string fileName)
        {
            try
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PlantConfiguration));
                Stream strm = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                var reader = new XmlTextReader(strm);
                // With no resolver, external references in the XML, such as DTDs or external
                // entities, are not fetched.
                reader.XmlResolver = null;
                try
                {
                    // A deserialization error is logged twice, once with the message and once with
                    // the stack trace. The reader is then closed and null is returned, so callers
                    // must check for null.
                    var deserializeObject = (PlantConfiguration)xmlSerializer.Deserialize(reader);
                    
                    reader.Close();

                    return deserializeObject;
                }
                catch (Exception ex)
                {
                    EH.OpcDa.Common.Logging.Log.ErrorEx("Utils", ex, ex.Message);
                    EH.OpcDa.Common.Logging.Log.ErrorEx("Utils", ex, ex.StackTrace);

                    reader.Close();

                    return null;
                }
            }
            catch (Exception ex)
            {
                // Reached when the serializer, stream or reader cannot be created, for example for
                // a missing file; this path also returns null.
                EH.OpcDa.Common.Logging.Log.ErrorEx("Utils", ex, ex.Message);
                EH.OpcDa.Common.Logging.Log.ErrorEx("Utils", ex, ex.StackTrace);

                return null;
            }
        }

        /// <summary>
        /// Copies the embedded resource resourcePath.fileName to destinationPath, unless that file
        /// exists and overwrite is false. A failure goes to errorHandler, or to the log without one.
        /// </summary>
        public static void CopyResourceFile(Assembly assembly, string resourcePath, string fileName, string destinationPath,
            bool overwrite, Action<Exception> errorHandler)
        {
            try
            {
                // With overwrite false, an existing destination file is kept untouched, whatever
                // its content.
                if (!overwrite && File.Exists(destinationPath))
                {
                    return;
                }

                // The manifest name is resourcePath and fileName joined by a dot, so
                // "App.Resources" and "config.xml" look up "App.Resources.config.xml".
                using (var resource = assembly.GetManifestResourceStream(resourcePath + "." + fileName))
                {
                    if (resource == null)
                    {
                        throw new FileNotFoundException("Embedded resource not found.", resourcePath + "." + fileName);
                    }

                    // FileMode.Create truncates an existing file, so with overwrite true the
                    // destination is replaced. Any exception, including the missing-resource one,
                    // goes to errorHandler when one is given.
                    using (var file = new FileStream(destinationPath, FileMode.Create))
                    {
                        resource.CopyTo(file);
                    }
                }
            }
            catch (Exception ex)
            {
                if (errorHandler != null)
                {
                    errorHandler(ex);
                }
                else
                {
                    EH.OpcDa.Common.Logging.Log.ErrorEx("Utils", ex, ex.Message);
                }
            }
        }

        public static int EncodeCommunicationNodeId(int deviceCounter, int communicationNodeId)
        {
            // deviceCounter goes into bits 16 and up, and communicationNodeId is added unshifted,
            // so it must stay below 65536 to keep the parts apart. For example, (2, 0x0305) gives
            // 0x00020305.
            return (deviceCounter << 16) + communicationNodeId; 
        }

        public static void DecodeCommunicationNodeId(int communicationNodeId, out int deviceCounter, 
            out byte command, out byte opcId)
        {
            // Only bits 16 to 23 are read back as the counter, so counters above 255 are lost.
            // 0x00020305 decodes to counter 2, command 3 and OPC id 5, while a counter of 256
            // decodes as 0.
            deviceCounter = (communicationNodeId & 0x00FF0000) >> 16;
            command = (byte)((communicationNodeId & 0x0000FF00) >> 8);
            opcId = (byte)(communicationNodeId & 0x000000FF);
        }

        public static string ResolveOpcItemId(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Dots, forward slashes and backslashes become underscores, so "Plant.A/B" gives
            // "Plant_A_B"; null or empty input gives an empty string.
            return text.Replace('.', '_').Replace('/', '_').Replace('\\', '_');
        }

        public static bool CheckOrderCode(string orderCode)
        {
            var result = false;
            // The code needs at least 9 characters, must start with "SWG70-", and must have '2' or
            // '3' at index 8. So "SWG70-AB2" passes and "SWG70-AB4" fails. The length check comes
            // first, so Substring and the index 8 read cannot go out of range.
            if (!string.IsNullOrEmpty(orderCode) && orderCode.Length >= 9 && orderCode.Substring(0, "SWG70-".Length).Equals("SWG70-"))
            {
                result = orderCode[8] == '2' || orderCode[8] == '3';
            }

            return result;
        }

        /// <summary>
        /// Outer keys of hash are cards and inner keys are channels. Each card becomes a child of
        /// deviceTree, with its channel-0 device as the node and the names on its other channels as
        /// that node's children. deviceTree.Children must already exist, and the ref parameter is
        /// never reassigned.
        /// </summary>
        public static void CreateDeviceTree(ref CompositeOpcElement deviceTree, Dictionary<byte, Dictionary<byte, HashSet<String>>> hash)
        {
            if (deviceTree == null || hash == null)
            {
                return;
            }
            CompositeOpcElement gateway = null;

            foreach (var kvp in hash)
            {
                gateway = null;
                foreach (var item in kvp.Value)
                {
                    // Only the first name from the channel-0 set is used. A HashSet has no defined
                    // order, so with several names it is not fixed which one becomes the card
                    // node.
                    if (item.Key == 0)
                    {
                        var enumerator = item.Value.GetEnumerator();
                        enumerator.MoveNext();
                        var configuration = new ConfiguredDevice()
                        {
                            Card = kvp.Key,
                            Channel = item.Key,
                            DeviceName = enumerator.Current
                        };

                        gateway = new CompositeOpcElement()
                        {
                            Device = configuration,
                            Children = new List<CompositeOpcElement>()
                        };

                        deviceTree.Children.Add(gateway);
                        break;
                    }
                }

                // A card with no channel-0 entry is skipped entirely, including its other
                // channels.
                if (gateway == null)
                {
                    continue;
                }

                foreach (var channelelementpair in kvp.Value)
                {
                    if(channelelementpair.Key == 0)
                    {
                        continue;
                    }

                    foreach (var name in channelelementpair.Value)
                    {
                        // Each name on a nonzero channel gets its own leaf. The new element is
                        // added first and then given its device through the last index.
                        gateway.Children.Add(new CompositeOpcElement());
                        gateway.Children[(gateway.Children.Count - 1)].Device = new ConfiguredDevice()
                        {
                            Card = kvp.Key,
                            Channel = channelelementpair.Key,
                            DeviceName = name
                        };
                    }
                }
            }
        }
    }
}
