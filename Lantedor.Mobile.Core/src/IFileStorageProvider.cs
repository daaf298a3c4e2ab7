/*
 * File storage abstraction whose save and remove calls report success as a bool, with encrypting
 * and decrypting variants of save and load.
 */
namespace Lantedor.Mobile.Core
{
    public interface IFileStorageProvider
    {
        bool Save(string path, byte[] data);
        bool SaveWithEncryption(string path, byte[] data);
        byte[] Load(string path);
        byte[] LoadAndDecrypt(string path);
        bool Remove(string path);
    }
}
