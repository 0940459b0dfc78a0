using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    ///     Extension methods on sources.
    /// </summary>
    public static class InputSourceExtensions
    {
        #region Public Methods

        /// <summary>
        /// Lists the file names of all sources in the given collection, separated with the
        /// given separator string.
        /// </summary>
        /// <param name="sources">
        /// The sources to list.
        /// </param>
        /// <param name="separator">
        /// The string to place between the file names.
        /// </param>
        /// <returns>
        /// A string containing all file names of the sources, separated with the separator string.
        /// </returns>
        public static string ListInputFiles(this IEnumerable<IInputSource> sources, string separator = "; ")
        {
            // Uses full names, so equal file names in different folders stay distinguishable.
            return String.Join(separator, sources.Select(source => source.GetSourceFullName()));
        }

        /// <summary>
        /// Lists the file names of all sources in the given collection, separated with the
        /// given separator string.
        /// </summary>
        /// <param name="sources">
        /// The sources to list.
        /// </param>
        /// <param name="separator">
        /// The string to place between the file names.
        /// </param>
        /// <returns>
        /// A string containing all file names of the sources, separated with the separator string.
        /// </returns>
        public static string ListInputFileNames(this IEnumerable<IInputSource> sources, string separator = "; ")
        {
            // Uses only file names, which is shorter but can repeat for different folders.
            return String.Join(separator, sources.Select(source => source.GetSourceName()));
        }

        /// <summary>
        /// Reserves all sources in the collection. If any source can not be reserved, all reservations are released.
        /// </summary>
        /// <param name="sources">The sources to reserve.</param>
        /// <returns>A reservation for all sources.</returns>
        /// <exception cref="SourceGroupReservationFailedException">Thrown if any reservation of a source fails.</exception>
        public static Reservation ReserveAllSources(this IEnumerable<IInputSource> sources)
        {
            // Reservation happens in the constructor. It either holds every source or throws,
            // leaving nothing reserved.
            return new MultiInputSourceReservation(sources);
        }

        /// <summary>
        /// Reservation of multiple input sources.
        /// </summary>
        private class MultiInputSourceReservation : Reservation
        {
            /// <summary>
            /// List of reservations.
            /// </summary>
            private readonly List<Reservation> _Reservations = new List<Reservation>();      

            /// <summary>
            /// Reserves a list of sources.
            /// </summary>
            /// <param name="inputSources">
            /// The sources to reserve.
            /// </param>
            public MultiInputSourceReservation(IEnumerable<IInputSource> inputSources)
            {
                var tryToReserveSucceed = false;
                try
                {
                    // The sequence is enumerated here and may be enumerated again for the error
                    // message, so it should be a stable collection.
                    foreach (var source in inputSources)
                    {
                        try
                        {
                            var reservation = source.ReserveSource();
                            _Reservations.Add(reservation);
                        }
                        catch (ReservationFailedException ex)
                        {
                            string message = string.Format("Failed to lock input source \"{0}\" from group \"{1}\"", source.GetSourceFullName(), InputSourceExtensions.ListInputFiles(inputSources));
                            _Log.Debug(message, ex);
                            // The failing source comes first and the whole group second.
                            throw new SourceGroupReservationFailedException(source, inputSources, message, ex); // keep order of constructor parameters!                            
                        }
                    }
                    tryToReserveSucceed = true;
                }
                finally
                {
                    // The finally block also runs for exceptions other than
                    // ReservationFailedException, so partial reservations are released in every
                    // failure case.
                    if (tryToReserveSucceed == false)
                    {
                        CleanUp();
                    }
                }
            }

            /// <summary>
            /// Releases all reservations.
            /// </summary>
            private void CleanUp()
            {
                // Releasing in acquisition order is enough, because each reservation manages its
                // own source.
                foreach (Reservation reservation in _Reservations)
                {
                    reservation.Dispose();
                }
                // Clearing the list makes a second Dispose or CleanUp a no-op.
                _Reservations.Clear();
            }

            #region Overrides of Reservation

            /// <summary>
            /// Releases all reservations.
            /// </summary>
            /// <param name="disposing">
            /// Unused
            /// </param>
            protected override void Dispose(bool disposing)
            {
                CleanUp();
            }

            #endregion

            #region Log

            private static readonly ILog _Log = LogManager.GetLogger("MultiInputReservation");

            #endregion
        }
        #endregion
    }
}
