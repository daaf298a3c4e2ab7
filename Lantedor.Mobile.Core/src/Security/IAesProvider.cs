/*
 * Disposable AES helper with encrypt and decrypt for both byte arrays and strings.
 */
using System;

namespace Lantedor.Mobile.Core.Security
{
    public interface IAesProvider : IDisposable
    {
        byte[] DecryptBytes( byte[] data );
        string DecryptString( string data );
        byte[] EncryptBytes( byte[] data );
        string EncryptString( string data );
    }
}
