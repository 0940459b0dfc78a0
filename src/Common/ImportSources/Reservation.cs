using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    /// EAS reservation for import.
    /// </summary>
    public class Reservation : IDisposable
    {
        #region fake resource release pattern (for later extension)

        /// <summary>
        /// Tracks whether Dispose has been called.
        /// </summary>
        private bool _Disposed = false;

        /// <summary>
        /// Derived classes override this to free their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first Dispose call sets the flag; repeated calls, or a call with false,
            // change nothing.
            if (disposing && !this._Disposed)
            {
                this._Disposed = true;
            }
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
