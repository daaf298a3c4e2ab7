// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Export.FileCryptingManager): encrypts an
// exported file with a password (AES-256, key from PBKDF2) on a background thread. The output
// (.g64x) is "G64E", the salt (16 bytes), the IV (16 bytes), then the encrypted file; the plain file
// is deleted once encrypted.
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Lantedor.Sdk.Media.Export
{
    public class FileCryptingManager : IDisposable
    {
        public event ProgressChangedEventHandler ProgressUpdated;

        public IAsyncResult BeginEncryption(string file, string key, AsyncCallback callback, object state)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("An encryption key is required", "key");
            }
            var operation = new CryptOperation(state);
            ThreadPool.QueueUserWorkItem(s =>
            {
                operation.Result = Encrypt(file, key, operation);
                operation.Complete();
                if (callback != null)
                {
                    callback(operation);
                }
            });
            return operation;
        }

        /// <summary>Waits for the operation begun by BeginEncryption and gives its result.</summary>
        public FileEncryptionResult EndDecryption(IAsyncResult asyncResult)
        {
            var operation = (CryptOperation)asyncResult;
            operation.AsyncWaitHandle.WaitOne();
            return operation.Result;
        }

        public void CancelEncryption(IAsyncResult asyncResult)
        {
            var operation = asyncResult as CryptOperation;
            if (operation != null)
            {
                operation.Canceled = true;
            }
        }

        public void Dispose()
        {
        }

        private FileEncryptionResult Encrypt(string file, string key, CryptOperation operation)
        {
            string output = Path.ChangeExtension(file, ".g64x");
            try
            {
                var salt = new byte[16];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(salt);
                }
                using (var derive = new Rfc2898DeriveBytes(key, salt, 10000))
                using (var aes = Aes.Create())
                using (var input = File.OpenRead(file))
                using (var outputStream = File.Create(output))
                {
                    aes.KeySize = 256;
                    aes.Key = derive.GetBytes(32);
                    aes.GenerateIV();
                    outputStream.Write(Encoding.ASCII.GetBytes("G64E"), 0, 4);
                    outputStream.Write(salt, 0, salt.Length);
                    outputStream.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(outputStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var buffer = new byte[64 * 1024];
                        long done = 0;
                        int read, lastPercent = -1;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (operation.Canceled)
                            {
                                break;
                            }
                            crypto.Write(buffer, 0, read);
                            done += read;
                            int percent = (int)(done * 100 / Math.Max(1, input.Length));
                            var handler = ProgressUpdated;
                            if (percent != lastPercent && handler != null)
                            {
                                lastPercent = percent;
                                handler(this, new ProgressChangedEventArgs(percent, null));
                            }
                        }
                    }
                }
                if (operation.Canceled)
                {
                    File.Delete(output);
                    return new FileEncryptionResult(false, file);
                }
                File.Delete(file);
                return new FileEncryptionResult(true, output);
            }
            catch (Exception)
            {
                if (File.Exists(output))
                {
                    File.Delete(output);
                }
                return new FileEncryptionResult(false, file);
            }
        }

        private sealed class CryptOperation : IAsyncResult
        {
            private readonly ManualResetEvent m_done = new ManualResetEvent(false);

            public CryptOperation(object state)
            {
                AsyncState = state;
            }

            public volatile bool Canceled;

            public FileEncryptionResult Result { get; set; }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return m_done; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted { get; private set; }

            public void Complete()
            {
                IsCompleted = true;
                m_done.Set();
            }
        }
    }
}
