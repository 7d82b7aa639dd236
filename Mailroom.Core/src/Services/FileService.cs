/*
 * Stores and reads objects as JSON text files through Newtonsoft, one file per folder and name
 * pair.
 */
using Mailroom.Core.Contracts.Services;
using Newtonsoft.Json;
using System.IO;

namespace Mailroom.Core.Services
{
    /// <summary>
    /// Keeps typed content as JSON files.
    /// </summary>
    public class FileService : IFileService
    {
        public T Read<T>(string folderPath, string fileName)
        {
            var path = Path.Combine(folderPath, fileName);
            if (File.Exists(path))
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            }

            // A file that does not exist is not an error: the caller gets default, which is null
            // for reference types.
            return default;
        }

        public void Save<T>(string folderPath, string fileName, T content)
        {
            // Creating the folder first lets Save write into a folder that does not exist yet; an
            // existing file is overwritten.
            Directory.CreateDirectory(folderPath);
            File.WriteAllText(Path.Combine(folderPath, fileName), JsonConvert.SerializeObject(content));
        }

        public void Delete(string folderPath, string fileName)
        {
            if (fileName != null && File.Exists(Path.Combine(folderPath, fileName)))
            {
                File.Delete(Path.Combine(folderPath, fileName));
            }
        }
    }
}
