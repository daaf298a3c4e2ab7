/*
 * Declares a contract for appending a printable form to a caller-supplied StringBuilder, plus
 * delegates that combine an old and a new value into one.
 */
using System;
using System.Text;

#pragma warning disable CA2225 // Operator overloads have named alternates

namespace ImTools
{
    public interface IPrintable
    {
        StringBuilder Print(StringBuilder s, Func<StringBuilder, object, StringBuilder> printer);
    }

    public delegate V Update<V>(V oldValue, V newValue);

    /// <summary>
    /// The keyed variant also receives the key whose value is being combined.
    /// </summary>
    public delegate V Update<K, V>(K key, V oldValue, V newValue);
}
