using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace game
{
    /// <summary>
    /// Save files under persistentDataPath in the CryptoModules format: the MD5 of the XML, then
    /// the XML, block-encoded. Also reads the desktop strings file from streamingAssetsPath.
    /// </summary>
    public static class XmlConfigHandler
    {
        private const string FileExtension = ".xml";
        private const string StringsDirectory = "Strings";

        private static string GetPath(string name) => Path.Combine(Application.persistentDataPath, name + FileExtension);

        public static T LoadFromFile<T>(string name, out READ_PROFILE_RESULT result)
        {
            string path = GetPath(name);
            // CryptoModules reports a missing file as a bad hash, so it is told apart here.
            if (!File.Exists(path))
            {
                result = READ_PROFILE_RESULT.FILE_NOT_FOUND;
                return default(T);
            }

            byte[] content = CryptoModules.LoadFileAndCheckHash(path, out result);
            if (content == null)
            {
                return default(T);
            }

            using (var stream = new MemoryStream(content))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void SaveToFile<T>(string name, T value)
        {
            string path = GetPath(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            byte[] content;
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
                content = stream.ToArray();
            }

            byte[] hash = MD5.Create().ComputeHash(content);
            File.WriteAllBytes(path, hash.Concat(content).ToArray());
            CryptoModules.BlockEncodeFile(path);
        }

        public static READ_PROFILE_RESULT CheckProfile(string name)
        {
            READ_PROFILE_RESULT result;
            LoadFromFile<CUserProfile>(name, out result);
            return result;
        }

        public static void DeleteFile(string name)
        {
            File.Delete(GetPath(name));
        }

        /// <summary>
        /// The desktop strings of the configured language: (key, text), the first and last
        /// attributes of each phrase.
        /// </summary>
        public static IEnumerable<(XAttribute, XAttribute)> LoadDictionaryElements()
        {
            string fileName = GameControllerConfig.LangToDictionaryFileMap[GameController.Config.BuildLanguage];
            string path = Path.Combine(Application.streamingAssetsPath, StringsDirectory, fileName);

            return XElement.Load(path).Elements("group").Elements("phrase")
                .Select(x => x.Attributes().ToList())
                .Where(a => a.Count >= 2)
                .Select(a => (a.First(), a.Last()));
        }
    }
}
