using System;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
    /// <summary>
    /// Thrown when transport error occurs
    /// </summary>
    [Serializable()]
    public class TransportException : System.ApplicationException
    {
        /// <summary>
        /// Default overloading constructor
        /// </summary>
        public TransportException()
        {
        }

        /// <summary>
        /// <para>Use this overloading constructor to throw exception with simple description.</para>
        /// <para>Default transport error, exception is thrown without instantiating this constructor</para>
        /// </summary>
        /// <param name="desc">error description in string format</param>
        public TransportException(string desc)
            : base(desc)
        {
        }

        /// <summary>
        /// Use this overloading constructor to throw exception that is wrapping inside Exception structure.
        /// </summary>
        /// <param name="msg">simple message of error description</param>
        /// <param name="e">exception</param>
        public TransportException(string msg, Exception e)
            : base(msg, e)
        {
        }
    }
}
