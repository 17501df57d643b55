/*
 * Wraps one Socket.IO client socket created with fixed options, tracks whether it is connected and
 * raises .NET events for disconnect, reconnect and failed reconnection. It also answers the
 * server's ping event by refreshing SharingEngine.HeartBeatTimeStamp, which the meeting's
 * heartbeat check relies on. Open must be called after construction, because AutoConnect is off.
 */
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using Quobject.SocketIoClientDotNet.Client;
using System;
using System.Collections.Immutable;
using RendaTor.Common;
using Socket = Quobject.SocketIoClientDotNet.Client.Socket;
using IO = Quobject.SocketIoClientDotNet.Client.IO;

namespace RendaTor.API
{
    /// <summary>
    /// - Socket.IO Client.Net https://github.com/Quobject/Socket.IO-Client-CSharp
    ///  - Socket.IO Documentation http://socket.io/docs/
    /// </summary>
    public class SocketEngine
    {
        public event EventHandler ConnectionLost;
        public event EventHandler ConnectionRestored;
        public event EventHandler ConnectionClosed;

        readonly Socket _socket;
        /// <summary>
        /// False until EVENT_CONNECT and switched by the connection handlers; only the Emit
        /// overload without an ack reads it.
        /// </summary>
        bool _isConnected;

        public Socket Open()
        {
            return _socket.Open();
        }

        public Socket Close()
        {
            return _socket.Close();
        }

        public Emitter On(string eventString, Action fn)
        {
            return _socket.On(eventString, fn);
        }

        public Emitter On(string eventString, IListener fn)
        {
            return _socket.On(eventString, fn);
        }

        public Emitter On(string eventString, Action<object> fn)
        {
            return _socket.On(eventString, fn);
        }

        /// <summary>
        /// Drops the message and returns null while disconnected, or if the client throws.
        /// </summary>
        public Emitter Emit(string eventString, params object[] args)
        {
            try
            {
                return _isConnected ? _socket.Emit(eventString, args) : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sends whatever _isConnected says; on an exception it returns null, so the ack callback
        /// never runs and any caller waiting on it times out.
        /// </summary>
        public Emitter Emit(string eventString, IAck ack, params object[] args)
        {
            try
            {
                return _socket.Emit(eventString, ack, args);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The delegate overloads wrap the callback in AckImpl and go through the IAck overload.
        /// </summary>
        public Emitter Emit(string eventString, Action ack, params object[] args)
        {
            return Emit(eventString, new AckImpl(ack), args);
        }

        public Emitter Emit(string eventString, Action<object> ack, params object[] args)
        {
            return Emit(eventString, new AckImpl(ack), args);
        }

        public Emitter Emit(string eventString, Action<object, object> ack, params object[] args)
        {
            return Emit(eventString, new AckImpl(ack), args);
        }

        public Emitter Emit(string eventString, Action<object, object, object> ack, params object[] args)
        {
            return Emit(eventString, new AckImpl(ack), args);
        }

        #region Constructor

        public SocketEngine(string uri, string hostId)
        {
            // Each engine gets its own connection through ForceNew. With the delay and its maximum
            // both at 5000 ms, retries come 5 s apart, and after 12 failed attempts
            // EVENT_RECONNECT_FAILED raises ConnectionClosed.
            var options = new IO.Options
            {
                QueryString = $"id={hostId}",
                ForceNew = true,                
                AutoConnect = false,
                Timeout = 5000,
                ReconnectionDelay = 5000,
                ReconnectionDelayMax = 5000,
                ReconnectionAttempts = 12,
                // WebSocket from the start: under Mono the long-polling transport that the
                // client starts with loses packets before it upgrades.
                Transports = ImmutableList.Create("websocket")
            };

            _socket = IO.Socket(uri, options);
            SetEvents();
        }

        #endregion

        #region Private Methods

        void SetEvents()
        {
            _socket.On(Socket.EVENT_CONNECT, () =>
            {
                _isConnected = true;
            });

            _socket.On(Socket.EVENT_DISCONNECT, () =>
            {
                _isConnected = false;
                ConnectionLost?.Invoke(this, new EventArgs());
            });

            // After a reconnect, the attendee list is fetched again.
            _socket.On(Socket.EVENT_RECONNECT, () =>
            {
                _isConnected = true;                
                ConnectionRestored?.Invoke(this, new EventArgs());
                AttendeeListener.UpdateAttendees();
            });

            _socket.On(Socket.EVENT_RECONNECTING, () =>
            {
            });

            _socket.On(Socket.EVENT_RECONNECT_FAILED, () =>
            {
                ConnectionClosed?.Invoke(this, new EventArgs());
            });

            // Each ping stamps the heartbeat and sends the stamp back through the ack; without
            // pings, SharingEngine's heartbeat timer eventually stops the meeting.
            _socket.On(SocketEvents.Ping, new PingListener(delegate (object data, object cb)
            {
                var cbasync = (IAck)cb;

                SharingEngine.HeartBeatTimeStamp = Utils.GetTimeStamp();

                cbasync.Call(SharingEngine.HeartBeatTimeStamp);
            }));
        }
        #endregion
    }
}
