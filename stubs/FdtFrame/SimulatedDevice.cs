// Stand-in for a real SDWL-1 device on the ISA100 network: a memory of raw bytes keyed by
// (object id, attribute id). A read returns the bytes, a write stores them, an unknown attribute
// is reported to the caller. The device computes nothing else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FdtFrame
{
    public class SimulatedDevice
    {
        #region Fields
        private readonly Dictionary<Tuple<int, int>, byte[]> _Memory = new Dictionary<Tuple<int, int>, byte[]>();
        #endregion

        #region Load/Save
        /// <summary>
        /// Reads a memory file: &lt;DeviceSeed&gt;&lt;Attribute ObjectId="" AttributeId="" Data="hex"/&gt;...
        /// </summary>
        public static SimulatedDevice Load(string file)
        {
            var device = new SimulatedDevice();
            foreach (XElement attribute in XDocument.Load(file).Root.Elements("Attribute"))
            {
                var key = Tuple.Create((int)attribute.Attribute("ObjectId"), (int)attribute.Attribute("AttributeId"));
                device._Memory[key] = FromHex((string)attribute.Attribute("Data"));
            }
            return device;
        }

        public void Save(string file)
        {
            var root = new XElement("DeviceSeed", _Memory.OrderBy(e => e.Key.Item1).ThenBy(e => e.Key.Item2).Select(e =>
                new XElement("Attribute", new XAttribute("ObjectId", e.Key.Item1), new XAttribute("AttributeId", e.Key.Item2),
                    new XAttribute("Data", ToHex(e.Value)))));
            new XDocument(root).Save(file);
        }
        #endregion

        #region Access
        public byte[] Read(int objectId, int attributeId)
        {
            lock (_Memory)
            {
                byte[] value;
                return _Memory.TryGetValue(Tuple.Create(objectId, attributeId), out value) ? (byte[])value.Clone() : null;
            }
        }

        public bool Write(int objectId, int attributeId, byte[] value)
        {
            lock (_Memory)
            {
                var key = Tuple.Create(objectId, attributeId);
                if (!_Memory.ContainsKey(key))
                {
                    return false;
                }
                _Memory[key] = (byte[])value.Clone();
                return true;
            }
        }
        #endregion

        #region Hex
        public static byte[] FromHex(string hex)
        {
            hex = (hex ?? string.Empty).Replace(" ", string.Empty);
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes ?? new byte[0]).Replace("-", string.Empty);
        }
        #endregion
    }
}
