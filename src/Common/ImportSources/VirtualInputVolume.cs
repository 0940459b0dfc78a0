using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    ///     Base class for virtual sources.
    /// </summary>
    /// <typeparam name="T">Subtype of IInputSource</typeparam>
    public class VirtualInputVolume<T> : IInputVolume where T: class, IInputSource
    {
        #region Data

        /// <summary>
        /// Keys ignore case, so "A.txt" and "a.txt" are the same path.
        /// </summary>
        private readonly Dictionary<string, T> _Sources = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds another source to this volume.
        /// </summary>
        /// <param name="newSource">The new source.</param>
        /// <exception cref="System.ArgumentNullException">Throws an Argument null exception if 'newSource' is null.</exception>
        /// <exception cref="System.InvalidOperationException">
        /// Can not add input sources of different volume.
        /// or
        /// An input source for this path already exists.
        /// </exception>
        public void AddSource(T newSource)
        {
            if (newSource == null)
            {
                throw new ArgumentNullException("newSource");
            }
            // Identity is compared by reference, so only sources created for this exact instance
            // are accepted.
            if (!ReferenceEquals(newSource.GetVolume(), this))
            {
                throw new InvalidOperationException("Can not add input sources of different volume.");
            }
            // Checked in advance so that a duplicate throws InvalidOperationException instead of
            // the Dictionary's ArgumentException.
            if (_Sources.ContainsKey(newSource.GetSourceFullName()))
            {
                throw new InvalidOperationException("An input source for this path already exists.");
            }
            _Sources.Add(newSource.GetSourceFullName(), newSource);
        }

        #endregion

        #region implemented interface IInputVolume

        /// <summary>
        /// Returns the source with the given path.
        /// </summary>
        /// <param name="path">
        /// Identifing path of the source.
        /// </param>
        /// <returns>
        /// The source for the given path, or null if no such source exists in this volume.
        /// </returns>
        public IInputSource GetSourceFor(string path)
        {
            T member;
            // An unknown path returns null instead of throwing. A null path throws
            // ArgumentNullException from the dictionary.
            return _Sources.TryGetValue(path, out member) ? member : null;
        }

        #endregion
    }
}
