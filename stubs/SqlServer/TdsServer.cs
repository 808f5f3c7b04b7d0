// Stand-in for Microsoft SQL Server (cannot be had here): speaks the TDS subset that System.Data.SqlClient uses and keeps the data in SQLite.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1 and serves each TDS connection on its own task; the data lives in one SQLite file.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        private readonly int _port;
        private readonly string _databasePath;
        private readonly Dictionary<string, string> _logins;
        private readonly ConcurrentDictionary<TcpClient, bool> _clients = new ConcurrentDictionary<TcpClient, bool>();
        private TcpListener _listener;
        private SqlEngine _engine;
        private int _nextSpid = 51;

        /// <param name="logins">User name to password; only these logins are accepted (exact match).</param>
        public TdsServer(int port, string databasePath, IDictionary<string, string> logins)
        {
            _port = port;
            _databasePath = databasePath;
            _logins = new Dictionary<string, string>(logins, StringComparer.Ordinal);
        }

        /// <summary>
        /// Opens the database, binds the port and accepts connections in the background.
        /// </summary>
        public void Start()
        {
            _engine = new SqlEngine(_databasePath);
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            _ = Task.Run(AcceptAsync);
        }

        /// <summary>
        /// Stops listening, closes open connections and the database.
        /// </summary>
        public void Dispose()
        {
            _listener?.Stop();
            foreach (TcpClient client in _clients.Keys)
            {
                client.Dispose();
            }
            _engine?.Dispose();
        }

        private async Task AcceptAsync()
        {
            // Stop() makes the pending accept throw, which ends the loop.
            while (true)
            {
                TcpClient client = await _listener.AcceptTcpClientAsync().ConfigureAwait(false);
                _ = Task.Run(() => ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            _clients[client] = true;
            try
            {
                client.NoDelay = true;
                var session = new TdsSession(client.GetStream(), _engine, _logins, Interlocked.Increment(ref _nextSpid));
                await session.RunAsync().ConfigureAwait(false);
            }
            catch (Exception e) when (!(e is IOException || e is ObjectDisposedException))
            {
                Console.Error.WriteLine("SQL Server stand-in: connection failed: " + e);
            }
            finally
            {
                _clients.TryRemove(client, out _);
                client.Dispose();
            }
        }
    }
}
