using System.Collections.Generic;
using System.IO;
using System.Xml;
using ClassDefinitions;

namespace ZalriViaIOMethods
{
    /// <summary>
    /// Reads the machines and sensors out of the XML of a backup. The XML has this layout:
    /// <code>
    /// &lt;Backup&gt;
    ///   &lt;Machine Name="Excavator 1" Type="Excavator"/&gt;
    ///   &lt;Sensor Name="Boom" Type="Boom"/&gt;
    /// &lt;/Backup&gt;
    /// </code>
    /// with any number of Machine and Sensor elements directly under the root element, in any
    /// order.
    /// </summary>
    public static class XMLBackupImportClass
    {
        /// <summary>
        /// Gives the names and types of the machines and of the sensors, in document order, and
        /// one CoordinateControlClass per machine.
        /// </summary>
        public static void GetMachinesAndSensors(byte[] xml, out string[] machineNames, out string[] machineTypes, out string[] sensorNames, out string[] sensorTypes, out CoordinateControlClass[] machineParam)
        {
            XmlDocument document = new XmlDocument();
            using (MemoryStream stream = new MemoryStream(xml))
            {
                document.Load(stream);
            }

            List<string> names = new List<string>();
            List<string> types = new List<string>();
            List<CoordinateControlClass> parameters = new List<CoordinateControlClass>();
            foreach (XmlElement machine in document.DocumentElement.SelectNodes("Machine"))
            {
                names.Add(machine.GetAttribute("Name"));
                types.Add(machine.GetAttribute("Type"));
                parameters.Add(new CoordinateControlClass());
            }
            machineNames = names.ToArray();
            machineTypes = types.ToArray();
            machineParam = parameters.ToArray();

            names.Clear();
            types.Clear();
            foreach (XmlElement sensor in document.DocumentElement.SelectNodes("Sensor"))
            {
                names.Add(sensor.GetAttribute("Name"));
                types.Add(sensor.GetAttribute("Type"));
            }
            sensorNames = names.ToArray();
            sensorTypes = types.ToArray();
        }
    }
}
