/*
 * Accepts or opens TCP connections and keeps each one as a SocketConnectorState in a shared list,
 * which is locked for every addition and removal. Either constructor starts the work: one binds a
 * listener whose accept callback queues the next accept, and the other connects to the first
 * reachable address of a host. Each connection runs a receive loop that appends incoming bytes to
 * its state and hands that state to the subclass through OnReceiveRequest. Send writes to all held
 * connections and drops any that fail, while identical trace lines in a row are counted and later
 * written as one summary line.
 */
namespace VendorDeviceManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Text;
    using Libraries.Tracing;

    /// <summary>
    /// Subclasses implement OnReceiveRequest and pick a constructor; the instance owns the listener
    /// and every connection state and closes them all in Dispose.
    /// </summary>
    public abstract class SocketConnector : IDisposable
    {
        private int _lazySndCounter = 0;                                             // normally trace is repeated to often, so avoid tracing
        private int _lazyRcvCounter = 0;                                             //  same trace by counting
        private string _lazySndTrace = string.Empty;                                 // and then 
        private string _lazyRcvTrace = string.Empty;                                 //  dump the cached trace
        /// <summary>
        /// Accept and receive callbacks add and remove entries from other threads than the caller
        /// of Send, so changes to this list happen inside lock(_states).
        /// </summary>
        private List<SocketConnectorState> _states = new List<SocketConnectorState>(); 
        private TTrace _tt = new TTrace("SocketConnector");
        /// <summary>
        /// A SocketException from binding, such as a port already in use, is traced and rethrown,
        /// so construction fails instead of returning an object that does not listen.
        /// </summary>
        protected SocketConnector(int port)
        {
            try
            {
                Listen(port);
            }
            catch (SocketException)
            {
                _tt.TraceError("Unable to listen on port {0}", port);
                throw;
            }
        }
        /// <summary>
        /// If no address answers, the constructor still returns normally; no state was added, so
        /// Connected stays false.
        /// </summary>
        protected SocketConnector(Uri uri)
        {
            Connect(uri);
        }
        ~SocketConnector()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose closes anything; a call from the finalizer does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                // ensure any cached traces are trace before closing the connection 
                LazyTracingTraceSummary();

                if (_listener != null)
                {
                    try
                    {
                        // A listening socket has no peer, so Disconnect may throw; both exceptions
                        // are ignored so that Close still runs.
                        _listener.Disconnect(false);
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                    // Closing the listener completes the pending BeginAccept, and AcceptRequest
                    // then ends in its ObjectDisposedException branch, so no further connection is
                    // accepted.
                    _listener.Close(5000);
                }



                if (_states != null)
                {
                    lock (_states)
                    {
                        foreach (SocketConnectorState state in _states)
                        {
                            try
                            {
                                // Connected polls the socket and can throw on one that is already
                                // closed; the exception is caught so the state is still disposed
                                // below.
                                if (state.Connected)
                                {
                                    _tt.TraceInfoHigh("Connector '{0}' closes connection to '{1}'", this, state.Handler.RemoteEndPoint.ToString());
                                }
                            }
                            catch (ObjectDisposedException) { }

                            state.Dispose();
                        }
                    }
                }

                _tt.Dispose();
            }
        }
        private Socket _listener;

        public int Port { get; private set; }

        /// <summary>
        /// True while at least one connection state is held; this is a count of the list, not a
        /// live check of the sockets.
        /// </summary>
        public bool Connected
        {
            get { return _states != null && _states.Count > 0; }
        }

        /// <summary>
        /// Returns true if the UTF-8 bytes reached at least one connection; with no connection it
        /// traces an error and returns false.
        /// </summary>
        public bool Send(string toSend)
        {
            bool sent = false;
            byte[] msg = Encoding.UTF8.GetBytes(toSend);

            lock (_states)
            {
                if (_states.Count == 0)
                {
                    _tt.TraceError("Found no socket connection for sending.");
                }
                else for (int i = _states.Count - 1; i >= 0; i--)
                    {
                        // The loop runs from the end of the list so that RemoveState can drop the
                        // current entry without shifting an entry the loop has not reached yet.
                        try
                        {
                            LazySndTracing("Connector '{0}' is sending ('{1}' >>> '{2}')", this.ToString(), _states[i].Handler.LocalEndPoint.ToString(), RemoteOf(_states[i]));
                            _states[i].Handler.Send(msg, SocketFlags.None);
                            sent = true;
                        }
                        catch (SocketException ex)
                        {
                            _tt.TraceError("Connector {0} throws a socket exception on sending('{1}' >>> '{2}'), {3}", this.ToString(), _states[i].Handler.LocalEndPoint.ToString(), RemoteOf(_states[i]), ex.Message);

                            // Something went wrong, so the client connection is probably not there any more. So remove it from our list.
                            _tt.TraceInfoHigh("Connector '{0}' removes closed connection from '{1}'", this, RemoteOf(_states[i]));
                            // This runs while the lock is held; the lock is reentrant for the same
                            // thread, so the lock in RemoveState on the same list does not block.
                            RemoveState(_states[i]);
                        }
                        catch (ObjectDisposedException)
                        {
                            // ensure any cached traces are trace
                            LazyTracingTraceSummary();
                        }
                    }
            }
            return sent;
        }

        /// <summary>
        /// Unlike the text overload, a SocketException is only traced here: the connection stays in
        /// the list and the caller gets no result.
        /// </summary>
        public void Send(byte[] toSend, SocketConnectorState state)
        {
            try
            {
                LazySndTracing("Connector '{0}' is sending ('{1}' >>> '{2}')", this.ToString(), state.Handler.LocalEndPoint.ToString(), RemoteOf(state));
                state.Handler.Send(toSend, SocketFlags.None);
            }
            catch (SocketException)
            {
                _tt.TraceError("Connector {0} throws a socket exception on sending('{1}' >>> '{2}')", this.ToString(), state.Handler.LocalEndPoint.ToString(), RemoteOf(state));
            }
            catch (ObjectDisposedException)
            {
                // ensure any cached traces are trace
                    LazyTracingTraceSummary();
            }
        }
        /// <summary>
        /// Called after each received chunk; the state holds every byte received on that connection
        /// until the subclass clears it by setting ContainsData to false.
        /// </summary>
        protected abstract void OnReceiveRequest(SocketConnectorState state);

        private void Listen(int port)
        {
            Port = port;

            var localEndPoint = new IPEndPoint(IPAddress.Any, Port);

            // IPv4 only, bound to all local interfaces.
            _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            _listener.Bind(localEndPoint);
            // Up to 10 connections can wait in the queue before they are accepted.
            _listener.Listen(10);
            // Only the first accept is queued here; AcceptRequest queues each one after it.
            _listener.BeginAccept(new AsyncCallback(AcceptRequest), _listener);
            _tt.TraceInfoHigh("Connector '{0}' listens on '{1}'", this, localEndPoint.ToString());
        }

        /// <summary>
        /// Resolves the host and tries its addresses in order until one connects.
        /// </summary>
        private void Connect(Uri uri)
        {
            _tt.TraceInfo("Probe url: {0}", uri.ToString());

            // A host name that cannot be resolved has no address list, so the caller can go on to
            // its next host.
            IPHostEntry hostEntry = null;
            try
            {
                hostEntry = Dns.GetHostEntry(uri.Host);
            }
            catch (SocketException) { }
            if (hostEntry != null && hostEntry.AddressList != null)
            {

                foreach (IPAddress address in hostEntry.AddressList)
                {
                    SocketConnectorState state = new SocketConnectorState();
                    try
                    {
                        // In this mode Port records the remote port, not a local one.
                        Port = uri.Port;
                        IPEndPoint endpoint = new IPEndPoint(address, uri.Port);
                        _tt.TraceInfo("Probe end point: {0}", endpoint.ToString());

                        state.Handler = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        state.Handler.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                        // Blocks until the connection is made or fails with a SocketException.
                        state.Handler.Connect(endpoint);
                        lock (_states)
                        {
                            _states.Add(state);
                        }
                        _tt.TraceInfoHigh("Connector '{0}' establishes connection to '{1}'", this, state.Handler.RemoteEndPoint.ToString());
                        // Receiving starts only after the state is in the list, so a receive that
                        // ends in RemoveState finds it there.
                        state.Handler.BeginReceive(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveRequest), state);
                        // After the first success the remaining addresses are not tried.
                        break;
                    }
				    catch (SocketException)
				    {
					    _tt.TraceError("Connector throws a socket exception on connect('{0}')", uri.ToString());
					    // The socket of the failed attempt is closed before the next address is
					    // tried.
					    state.Dispose();
					    continue;
				    }
			    }
		    }
		    else _tt.TraceError("No address list available for url('{0}')", uri.ToString());
	    }

        private void AcceptRequest(IAsyncResult ar)
        {
            try
            {
                SocketConnectorState state = new SocketConnectorState();
                Socket listener = (Socket)ar.AsyncState;
                // EndAccept throws ObjectDisposedException once the listener is closed, which ends
                // the accept chain.
                state.Handler = listener.EndAccept(ar);
                state.Handler.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                lock (_states)
                {
                    _states.Add(state);
                }
                // Pending repeat counts are written first, so they appear before the new
                // connection line.
                LazyTracingTraceSummary();
                _tt.TraceInfoHigh("Connector '{0}' accepts connection from '{1}'", this, state.Handler.RemoteEndPoint.ToString());
                state.Handler.BeginReceive(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveRequest), state);
                // Without this call only one client would ever be accepted.
                listener.BeginAccept(new AsyncCallback(AcceptRequest), listener);
            }
            catch (ObjectDisposedException)
            {
                // ensure any cached traces are trace
                LazyTracingTraceSummary();
            }
        }

        private void ReceiveRequest(IAsyncResult ar)
        {
            SocketConnectorState state = (SocketConnectorState)ar.AsyncState;
            try
            {

                int bytesRead = state.Handler.EndReceive(ar);

                // Zero bytes means the remote side shut the connection down.
                if (bytesRead > 0)
                {
                    // Only the bytes read in this call are taken; for example, 300 bytes read into
                    // the 1024-byte buffer append exactly 300, and any older bytes left later in
                    // the buffer are ignored.
                    state.Append(state.Buffer.Take(bytesRead).ToArray());
                    LazyRcvTracing("Connector '{0}' is receiving  ('{1}' <<< '{2}')", this.ToString(), state.Handler.LocalEndPoint.ToString(), state.Handler.RemoteEndPoint.ToString());
                    // The next receive is queued only after the subclass returns, so calls for one
                    // connection never overlap.
                    OnReceiveRequest(state);

                    state.Handler.BeginReceive(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveRequest), state);
                }
                else
                {
                    // the remote side closed the connection
                    RemoveState(state);
                }
            }
            catch (SocketException ex)
            {
                // Pending repeat counts are written before the error, so the trace keeps its
                // order.
                LazyTracingTraceSummary();
                _tt.TraceError("Connector {0} throws a socket exception on receiving('me' <<< '{1}'), {2}", this.ToString(), RemoteOf(state), ex.Message);
                _tt.TraceUnhandledException(ex);
                // After a receive error the connection is dropped and no new receive is queued for
                // it.
                RemoveState(state);
            }
            catch (ObjectDisposedException)
            {
                // ensure any cached traces are trace
                LazyTracingTraceSummary();
            }
        }

        /// <summary>
        /// The state is disposed even when it was no longer in the list.
        /// </summary>
        private void RemoveState(SocketConnectorState state)
        {
            lock (_states)
            {
                _states.Remove(state);
            }
            state.Dispose();
        }

        /// <summary>
        /// A failed socket may no longer tell its remote end point: Mono then answers null or
        /// throws.
        /// </summary>
        private static string RemoteOf(SocketConnectorState state)
        {
            try
            {
                // Convert.ToString turns a null end point into an empty string.
                return Convert.ToString(state.Handler.RemoteEndPoint, CultureInfo.InvariantCulture);
            }
            catch (SocketException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A trace equal to the last received one is only counted; a different one first writes
        /// pending counts, then traces itself and becomes the new text to compare against. Example:
        /// A, A, A, B traces A, counts 2, then writes "A [repeated 2 times]" and traces B.
        /// </summary>
        private void LazyRcvTracing(string format, params object[] args)
        {
            string trace = string.Format(CultureInfo.InvariantCulture, format, args);
            if (trace == _lazyRcvTrace)
            {
                _lazyRcvCounter++;
            }
            else
            {
                LazyTracingTraceSummary();
                _tt.TraceInfo(trace);
                _lazyRcvTrace = trace;
            }
        }

        /// <summary>
        /// Works like LazyRcvTracing with its own text and counter; a new text flushes the counts
        /// of both directions.
        /// </summary>
        private void LazySndTracing(string format, params object[] args)
        {
            string trace = string.Format(CultureInfo.InvariantCulture, format, args);
            if (trace == _lazySndTrace)
            {
                _lazySndCounter++;
            }
            else
            {
                LazyTracingTraceSummary();
                _tt.TraceInfo(trace);
                _lazySndTrace = trace;
            }
        }

        /// <summary>
        /// The remembered text is cleared only where a count was pending, so after a flush the same
        /// text is traced in full once more before counting starts again.
        /// </summary>
        private void LazyTracingTraceSummary()
        {
            if (_lazyRcvCounter > 0)
            {
                _tt.TraceInfo("{0} [repeated {1} times]", this._lazyRcvTrace, _lazyRcvCounter);
                _lazyRcvTrace = string.Empty;
                _lazyRcvCounter = 0;
            }
            if (_lazySndCounter > 0)
            {
                _tt.TraceInfo("{0} [repeated {1} times]", this._lazySndTrace, _lazySndCounter);
                _lazySndTrace = string.Empty;
                _lazySndCounter = 0;
            }
        }
    }
}
