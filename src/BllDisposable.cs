using System;

namespace BLL
{
    /// <summary>
    /// Base class of the report classes, so that a caller can hold one in a using block. It holds
    /// nothing of its own to release.
    /// </summary>
    public class BllDisposable : IDisposable
    {
        /// <summary>
        /// Nothing to release here; the report disposes the caller's connection and adapter itself.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
