/*
 * Stores save data as one binary file under Unity's persistent data path, in a fixed folder, named
 * from the file name given at construction plus a fixed extension. Serialization and version
 * checks live in the base class. Save writes the bytes the base produces, and Load reads the whole
 * file back and passes it to the base with the callback for a version mismatch. Load does nothing
 * when no file exists yet.
 */
using System;
using System.IO;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class SteamPersistentSave : PersistentSave
    {
        private const string DebugFolderName = "DebugLMSave";
        private const string ProductionFolderName = "LMSave";
        private const string FileExtension = ".lmsv";

        private readonly string folderPath;
        private readonly string filePath;
        
        #region Constructors
        
        public SteamPersistentSave(string fileName, int saveDataVersion) : base(saveDataVersion)
        {
            folderPath = $"{Application.persistentDataPath}/{FolderName}";
            // Example: a file name of slot1 gives persistentDataPath/LMSave/slot1.lmsv.
            filePath = $"{folderPath}/{fileName}{FileExtension}";
        }
        
        #endregion

        #region Elements

        private string FolderName => ProductionFolderName;

        #endregion
        
        #region Override Methods

        public override void StopPersistentSave()
        {
        }

        public override void Save()
        {
            var data = SerializeToBytes();

            // The folder is created on the first save, so File.Open does not fail on a missing
            // directory.
            if(!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            
            // FileMode.Create truncates any existing file, so each save fully replaces the
            // previous content.
            using(var fs = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                using(var bw = new BinaryWriter(fs))
                {
                    bw.Write(data);
                    
                    bw.Flush();
                    bw.Close();
                }

                fs.Close();
            }
        }
        
        public override void Load(Action onDifferentVersion)
        {
            if(!File.Exists(filePath))
            {
                return;
            }

            using(FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                using(var br = new BinaryReader(fs))
                {
                    // Reads the whole stream in one call; the cast to int caps the readable size
                    // at int.MaxValue bytes.
                    var data = br.ReadBytes((int)br.BaseStream.Length);

                    br.Close();

                    DeserializeFromBytes(data, onDifferentVersion);
                }
            
                fs.Close();
            }
        }
        
        #endregion
    }
}
