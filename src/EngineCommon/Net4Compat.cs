using System;
using System.Text;

namespace EngineCommon
{
    /// <summary>
    /// Span overloads that .NET Framework 4.8 lacks.
    /// </summary>
    public static class Net4Compat
    {
        public static string GetString(Encoding encoding, ReadOnlySpan<byte> bytes)
        {
            return encoding.GetString(bytes.ToArray());
        }
    }
}
