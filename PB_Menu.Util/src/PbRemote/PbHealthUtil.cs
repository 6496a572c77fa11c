using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Linq;
using Sellaza.Core;
using Sellaza.Log;

namespace PB_Menu.Util.PbRemote
{
    public class PbHealthUtil : IDisposable
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly IPEndPoint _remote = new IPEndPoint(IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["PbHealthGroup"] ?? "239.0.0.11"), 0);
        private readonly Dictionary<IPAddress, PbHealthItem> _pbHealthItemDictionary;
        private const int PB_HEALTH_PORT = 8992;
        private PbHealthConnection _conn;

        public PbHealthUtil(Dictionary<IPAddress, PbHealthItem> pbHealthItemDictionary)
        {
            _pbHealthItemDictionary = pbHealthItemDictionary;
        }

        public void StartPbHealthService()
        {
            _conn = new PbHealthConnection(_remote, PB_HEALTH_PORT);
            _conn.PbHealthMessageObservable.WhereNotNull().Subscribe(HandlePbHealthMessage).DisposeWith(_disposable);
            _conn.Connect();
            
        }

        public void HandlePbHealthMessage(PbHealthItem item)
        {
            // Keyed by the IP carried inside the packet; a later report for the same address
            // replaces the earlier one.
            _pbHealthItemDictionary[IPAddress.Parse(item.IP)] = item;
        }

        /// <summary>
        /// Stops listening and releases the port.
        /// </summary>
        public void Dispose()
        {
            // Ends the subscription first, then disconnects; _conn is still null if the service
            // was never started.
            _disposable.Dispose();
            _conn?.Dispose();
        }
    }
}
