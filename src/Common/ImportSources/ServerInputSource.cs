using System;
using System.IO;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    /// Server sources have only their uri is a name.
    /// </summary>
    public class ServerInputSource : IInputSource
    {
        #region Data

        /// <summary>
        /// The uri of the local server input source.
        /// </summary>
        private readonly string _Uri;

        #endregion

        #region Construction and Finalization

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerInputSource"/> class.
        /// </summary>
        /// <param name="uri">Full qualified Server Uri</param>
        public ServerInputSource(string uri)
        {
            // The URI is stored unchanged and not validated.
            _Uri = uri;
        }

        #endregion
                
        #region implemented interface IInputSource

        /// <summary>
        ///     Server sources have no volume.
        /// </summary>
        /// <returns>nothing</returns>
        public IInputVolume GetVolume()
        {
            // server sources don't have a volume.
            return null;
        }

        /// <summary>
        ///     Returns the "Full Name" of the source.
        /// </summary>
        /// <returns>
        /// <see cref="IInputSource.GetSourceFullName" />
        /// </returns>        
        public string GetSourceFullName()
        {
            return _Uri;
        }

        /// <summary>
        /// Server sources have no directory.
        /// </summary>
        /// <returns>nothing</returns>        
        public string GetSourceDirectory()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     Returns "Full Name" of the source.
        /// </summary>
        /// <returns>
        /// <see cref="IInputSource.GetSourceName" />
        /// </returns>              
        public string GetSourceName()
        {
            // The name equals the full URI, so extension-based filters see the whole URI string.
            return _Uri;
        }

        /// <summary>
        /// Server sources have no extension.
        /// </summary>
        /// <returns>nothing</returns>        
        public string GetSourceExtension()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     Returns the "Full Name" of the source.
        /// </summary>
        /// <returns>
        /// <see cref="IInputSource.GetSourceBaseName" />
        /// </returns>              
        public string GetSourceBaseName()
        {
            return _Uri;
        }

        /// <summary>
        /// Server sources have no write time.
        /// </summary>
        /// <returns>nothing</returns>        
        public DateTime GetSourceLastWriteTime()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Server sources have no creation time.
        /// </summary>
        /// <returns>nothing</returns>
        public DateTime GetSourceCreationTime()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Server sources have no content as stream.
        /// </summary>
        /// <returns>nothing</returns>
        public Stream GetInputAsStream()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Server sources have no content as a byte array.
        /// </summary>
        /// <returns>nothing</returns>
        public byte[] GetInputAsByteArray()
        {
            // Returns an empty array instead of throwing, unlike GetInputAsStream.
            return new byte[0];
        }

        /// <summary>
        /// Server sources can't be reserved.
        /// </summary>
        /// <returns>nothing</returns>        
        public Reservation ReserveSource()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Check's if this source exists.
        /// </summary>
        /// <returns></returns>
        public bool Exists()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
