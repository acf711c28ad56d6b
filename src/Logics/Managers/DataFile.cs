using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using RenroLor.Legacy;

namespace RenroLor.Logics.Managers
{
    /// <summary>
    /// A manager's JSON file in the data folder. While there is none, the old binary file is read
    /// once, converted, saved as JSON and deleted, as the profiles and the settings are.
    /// </summary>
    internal static class DataFile
    {
        public static T Load<T, TLegacy>(string fileName, string legacyFileName, Func<TLegacy, T> convert) where T : new()
        {
            string path = MCPaths.getBaseDirectory() + "\\" + fileName;
            if (File.Exists(path))
                return JsonHelper.DeserializeObject<T>(File.ReadAllText(path));

            string legacyPath = MCPaths.getBaseDirectory() + "\\" + legacyFileName;
            if (!File.Exists(legacyPath))
                return new T();
            T data;
            using (Stream stream = File.Open(legacyPath, FileMode.Open))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new BinaryFormatterTypeConverter();
                data = convert((TLegacy)formatter.Deserialize(stream));
            }
            Save(fileName, data);
            File.Delete(legacyPath);
            return data;
        }

        public static void Save(string fileName, object data)
        {
            File.WriteAllText(MCPaths.getBaseDirectory() + "\\" + fileName, JsonHelper.SerializeObject(data), Encoding.UTF8);
        }
    }
}
