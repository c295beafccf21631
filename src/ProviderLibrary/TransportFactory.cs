using System.IO.SensorServices.Rfid.Client;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
    /// <summary>
    /// Factory class.
    /// </summary>
    public class TransportFactory
    {
        private static TransportFactory factory;
        private ILogger logger;

        /// <summary>
        /// Get an instance of TransportFactory
        /// </summary>
        /// <returns>TransportFactory instance</returns>
        public static TransportFactory GetFactoryInstance(ILogger logger)
        {
            if (factory == null)
            {
                factory = new TransportFactory();
                factory.logger = logger;
            }
            return factory;
        }

        /// <summary>
        /// Create a specific transport based on on the settings parameter.
        /// </summary>
        /// <param name="settings">TransportationSettings</param>
        /// <returns>A Transport object</returns>
        public ITransport GetTransport(TransportSettings settings)
        {
            if (settings is TcpTransportSettings) return (new TcpTransport(logger));
            else return (new SerialTransport(logger));
        }
    }
}
