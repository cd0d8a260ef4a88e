using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ObveRio.Creator
{
    /// <summary>
    /// A versioned store of string values by key. Derived classes decide where the bytes go (Save/Load).
    /// Byte format: int version, int count, then count pairs of key and value strings (BinaryWriter encoding).
    /// Safe to use from a saving thread and the main thread at once.
    /// </summary>
    public abstract class PersistentSave
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private readonly int saveDataVersion;

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        private readonly object valuesLock = new object();

        private int loadedSaveDataVersion;

        //**************************************************
        // PROPERTIES
        //**************************************************

        /// <summary>
        /// Version of the data read by the last load; the constructor's version until something is loaded.
        /// </summary>
        public int LoadedSaveDataVersion
        {
            get { lock (valuesLock) { return loadedSaveDataVersion; } }
        }

        public int DataCount
        {
            get { lock (valuesLock) { return values.Count; } }
        }

        //**************************************************
        // CONSTRUCTORS
        //**************************************************

        protected PersistentSave(int saveDataVersion)
        {
            this.saveDataVersion = saveDataVersion;
            loadedSaveDataVersion = saveDataVersion;
        }

        //**************************************************
        // METHODS
        //**************************************************

        public abstract void Load(Action onDifferentVersion);

        public abstract void Save();

        public abstract void StopPersistentSave();

        public void SetValue(string key, string value)
        {
            lock (valuesLock)
            {
                values[key] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            lock (valuesLock)
            {
                return values.ContainsKey(key);
            }
        }

        /// <summary>
        /// The value stored under the key; throws KeyNotFoundException when there is none.
        /// </summary>
        public string GetAsString(string key)
        {
            lock (valuesLock)
            {
                string value;
                if (!values.TryGetValue(key, out value))
                {
                    throw new KeyNotFoundException("The save data has no value for the key '" + key + "'.");
                }

                return value;
            }
        }

        public int GetAsInt(string key)
        {
            return int.Parse(GetAsString(key), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public float GetAsFloat(string key)
        {
            return float.Parse(GetAsString(key), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public bool GetAsBool(string key)
        {
            return bool.Parse(GetAsString(key));
        }

        public T GetAsEnum<T>(string key) where T : struct, Enum
        {
            return Enum.Parse<T>(GetAsString(key));
        }

        /// <summary>
        /// The constructor's version and every stored pair, as bytes.
        /// </summary>
        protected byte[] SerializeToBytes()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    lock (valuesLock)
                    {
                        writer.Write(saveDataVersion);
                        writer.Write(values.Count);

                        foreach (KeyValuePair<string, string> pair in values)
                        {
                            writer.Write(pair.Key);
                            writer.Write(pair.Value);
                        }
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Replaces the stored pairs with those in the bytes (bytes after the last pair are ignored) and sets
        /// LoadedSaveDataVersion; calls onDifferentVersion when the bytes hold another version than the constructor's.
        /// </summary>
        protected void DeserializeFromBytes(byte[] data, Action onDifferentVersion)
        {
            int version;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    version = reader.ReadInt32();
                    int count = reader.ReadInt32();

                    var loadedValues = new Dictionary<string, string>();
                    for (int index = 0; index < count; index++)
                    {
                        string key = reader.ReadString();
                        loadedValues[key] = reader.ReadString();
                    }

                    lock (valuesLock)
                    {
                        values.Clear();
                        foreach (KeyValuePair<string, string> pair in loadedValues)
                        {
                            values.Add(pair.Key, pair.Value);
                        }

                        loadedSaveDataVersion = version;
                    }
                }
            }

            if (version != saveDataVersion && onDifferentVersion != null)
            {
                onDifferentVersion();
            }
        }
    }
}
