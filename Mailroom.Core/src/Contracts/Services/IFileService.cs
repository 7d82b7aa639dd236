/*
 * Contract for reading, saving and deleting typed content held as named files inside folders.
 */
namespace Mailroom.Core.Contracts.Services
{
    public interface IFileService
    {
        T Read<T>(string folderPath, string fileName);

        void Save<T>(string folderPath, string fileName, T content);

        void Delete(string folderPath, string fileName);
    }
}
