/*
 * Adapts a two-argument callback to the Engine.IO client's IListener interface. Call passes the
 * first argument as data and the second as error, using null for any that is missing. Listeners
 * sort by an id taken from a counter shared by all instances.
 */
using System;
using Quobject.EngineIoClientDotNet.ComponentEmitter;

namespace RendaTor.API
{
    public class PingListener : IListener
    {
        #region Private fields

        private static int _idCounter;
        private readonly int _id;
        private readonly Action<object, object> _fn;

        #endregion

        public PingListener(Action<object, object> fn)
        {
            _fn = fn;
            _id = _idCounter++;
        }

        public void Call(params object[] args)
        {
            var arg = args.Length > 0 ? args[0] : null;
            var err = args.Length > 1 ? args[1] : null;
            _fn(arg, err);
        }

        public int CompareTo(IListener other)
        {
            return GetId().CompareTo(other.GetId());
        }

        public int GetId()
        {
            return _id;
        }
    }
}
