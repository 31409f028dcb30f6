#region USINGS

using System;

#endregion

namespace ElleRia.Utils
{
    /// <summary>
    /// IDisposable base: Dispose calls Dispose(true) once per call. It does not make the object
    /// unusable, so cached instances can be disposed after each use and used again.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        /// <summary>
        /// True once Dispose has been called.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Releases what the object holds.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Override to release resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
