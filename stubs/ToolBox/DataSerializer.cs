// Stand-in for ToolBox.Serialization's DataSerializer: keyed records kept in memory and written as one JSON save file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace ToolBox.Serialization
{
    /// <summary>Marks the types the serializer stores (Item&lt;T&gt; wraps any other value).</summary>
    public interface ISerializable
    {
    }

    public static class DataSerializer
    {
        private const string FileName = "save_data.json";

        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            // Full type names let polymorphic save records (private nested classes included) round-trip.
            TypeNameHandling = TypeNameHandling.All,
            ContractResolver = new SerializedFieldResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Formatting = Formatting.Indented
        };

        private static Dictionary<string, ISerializable> _data;
        private static string _loadedFrom;

        /// <summary>What is kept in memory reaches the file when the application quits, too.</summary>
        static DataSerializer()
        {
            Application.quitting += () =>
            {
                if (_data != null) SaveFile();
            };
        }

        private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        /// <summary>Loaded from the save file on first use, and again if the data folder changes.</summary>
        private static Dictionary<string, ISerializable> Data
        {
            get
            {
                if (_data == null || _loadedFrom != FilePath) Reload();
                return _data;
            }
        }

        /// <summary>Stores the value itself (not a copy) until the next SaveFile.</summary>
        public static void Save<T>(string key, T value) => Data[key] = new Item<T> { Value = value };

        public static T Load<T>(string key) => Data.TryGetValue(key, out ISerializable item) && Unwrap(item) is T value ? value : default;

        public static bool HasKey(string key) => Data.ContainsKey(key);

        public static void DeleteKey(string key) => Data.Remove(key);

        /// <summary>A snapshot of every stored value of type T, so callers may delete keys while iterating.</summary>
        public static List<T> FetchAllData<T>() => Data.Values.Select(Unwrap).OfType<T>().ToList();

        public static void SaveFile()
        {
            string json = JsonConvert.SerializeObject(Data, _settings);
            Directory.CreateDirectory(Path.GetDirectoryName(_loadedFrom));
            string temp = _loadedFrom + ".tmp";
            File.WriteAllText(temp, json);
            File.Move(temp, _loadedFrom, true);
        }

        /// <summary>Reads the save file again, dropping unsaved records. An unreadable file is backed up, the data starts
        /// empty and the game's corruption flag is raised so its menu can tell the player.</summary>
        internal static void Reload()
        {
            _loadedFrom = FilePath;
            _data = new Dictionary<string, ISerializable>();
            if (!File.Exists(_loadedFrom)) return;
            try
            {
                _data = JsonConvert.DeserializeObject<Dictionary<string, ISerializable>>(File.ReadAllText(_loadedFrom), _settings)
                    ?? new Dictionary<string, ISerializable>();
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Save file {_loadedFrom} could not be read ({e.Message}); it was backed up and a new one will be created.");
                File.Copy(_loadedFrom, _loadedFrom + ".bak", true);
                SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted = true;
            }
        }

        private static object Unwrap(ISerializable item)
        {
            Type t = item?.GetType();
            if (t == null || !t.IsGenericType || t.GetGenericTypeDefinition() != typeof(Item<>)) return item;
            return t.GetField(nameof(Item<object>.Value)).GetValue(item);
        }

        /// <summary>Serializes what Unity would: public fields and [SerializeField] private ones (base classes included),
        /// not properties; objects without a parameterless constructor are created uninitialized.</summary>
        private sealed class SerializedFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                HashSet<string> names = new HashSet<string>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (names.Add(f.Name)) members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                bool hasDefault = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                if (!objectType.IsValueType && !objectType.IsAbstract && !hasDefault)
                {
                    contract.OverrideCreator = null;
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }
        }
    }
}
