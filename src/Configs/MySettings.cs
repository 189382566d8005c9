/*
 * Saves the port name, slave ID and access password as XML to Settings.xml in the current working
 * directory, and loads them back from there. When the file is absent, Read returns a fresh
 * instance, so PortName is null and SlaveID is 0 until Save has run once.
 */
using System.Xml.Serialization;
using System.IO;

namespace Magnetic_Encoder_Programmer
{
    public class MySettings
    {
        public string PortName;
        public int SlaveID;
        /// <summary>
        /// XmlSerializer runs this initializer before it reads the file, so the default stays in
        /// place when the file has no AccessPassword element.
        /// </summary>
        public string AccessPassword = "BBBB";

        public void Save()
        {
            using (StreamWriter writer = new StreamWriter(Directory.GetCurrentDirectory() + "\\" + "Settings.xml"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MySettings));
                serializer.Serialize(writer, this);
            }
        }

        public static MySettings Read()
        {
            string SettingsPath = Directory.GetCurrentDirectory() + "\\" + "Settings.xml";
            if (File.Exists(SettingsPath))
            {
                using (StreamReader reader = new StreamReader(SettingsPath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(MySettings));
                    return serializer.Deserialize(reader) as MySettings;
                }
            }
            else { return new MySettings(); }
        }
    }
}
