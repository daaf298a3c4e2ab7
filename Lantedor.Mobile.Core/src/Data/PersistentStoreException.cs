/*
 * Exception for persistent store failures that carries a PersistentStoreExceptionCode, set by
 * every constructor, alongside the usual message and inner-exception overloads.
 */
using System;

namespace Lantedor.Mobile.Core.Data
{
    public class PersistentStoreException : Exception
    {
        public PersistentStoreExceptionCode Code { get; private set; }

        public PersistentStoreException(PersistentStoreExceptionCode code) {
            Code = code;
        }

        public PersistentStoreException(PersistentStoreExceptionCode code, string message) : base(message) {
            Code = code;
        }

        public PersistentStoreException(PersistentStoreExceptionCode code, string message, Exception inner) : base(message, inner) {
            Code = code;
        }
    }
}
