// Replacement for EasyStorage's SharedSaveDevice: a save device on the local disk.
// Files are kept at <local application data>/<container>/<file>
// (on Linux $XDG_DATA_HOME, else ~/.local/share).
using System;
using System.IO;

namespace EasyStorage
{
    public class SharedSaveDevice
    {
        /// <summary>
        /// Always true in this stub, unlike EasyStorage, where it is true only once a storage
        /// device has been chosen and is still connected.
        /// </summary>
        public bool HasValidStorageDevice { get { return true; } }

        string GetPath(string containerName, string fileName)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return Path.Combine(folder, containerName, fileName);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(GetPath(containerName, fileName));
        }

        public void Save(string containerName, string fileName, Action<Stream> saveAction)
        {
            string path = GetPath(containerName, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                if (saveAction != null)
                    saveAction(stream);
            }
        }

        public void Load(string containerName, string fileName, Action<Stream> loadAction)
        {
            using (var stream = File.OpenRead(GetPath(containerName, fileName)))
            {
                loadAction(stream);
            }
        }

        public void Delete(string containerName, string fileName)
        {
            string path = GetPath(containerName, fileName);
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
