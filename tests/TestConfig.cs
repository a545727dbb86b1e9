/*
 * Writes the given key/value pairs into a temporary App.config and creates a separate application
 * domain that uses it as its configuration file. Tests then build objects inside that domain with
 * Create or run a whole program with Execute. Dispose unloads the domain and then deletes the
 * file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// An application domain whose App.config holds the given settings, as a program's own would;
    /// the program's classes run inside it.
    /// </summary>
    internal sealed class ConfiguredDomain : IDisposable
    {
        private readonly AppDomain _domain;
        private readonly string _file = Path.GetTempFileName();

        public ConfiguredDomain(params string[] keysAndValues)
        {
            string settings = string.Empty;
            // Arguments are read in pairs (key at the even index, value after it), so an odd
            // trailing key is dropped: three arguments give one setting. Only values are
            // XML-escaped.
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
                settings += string.Format("<add key=\"{0}\" value=\"{1}\" />", keysAndValues[i], SecurityElement.Escape(keysAndValues[i + 1]));
            File.WriteAllText(_file, "<?xml version=\"1.0\"?><configuration><appSettings>" + settings + "</appSettings></configuration>");

            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = _file;
            _domain = AppDomain.CreateDomain("configured", null, setup);
        }

        /// <summary>
        /// T must derive from MarshalByRefObject so the caller gets a proxy to the instance living
        /// in the configured domain.
        /// </summary>
        public T Create<T>() where T : MarshalByRefObject
        {
            return (T)_domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        /// <summary>Runs a program in the domain, as its own start would; returns when it ends.</summary>
        public int Execute(string program, params string[] args)
        {
            return _domain.ExecuteAssembly(program, args);
        }

        public void Dispose()
        {
            AppDomain.Unload(_domain);
            File.Delete(_file);
        }

        public static int FreePort()
        {
            // Port 0 makes the system choose an unused loopback port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
