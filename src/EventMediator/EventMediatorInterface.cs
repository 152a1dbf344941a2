using System;

namespace Torrimex.Navsuite.EventMediatorInterface
{
    /// <summary>
    /// Marks a method (public or not) as the handler of one event type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventHandlerAttribute : Attribute
    {
        private readonly Type _EventType;

        public EventHandlerAttribute(Type eventType)
        {
            _EventType = eventType;
        }

        public Type EventType
        {
            get { return _EventType; }
        }
    }

    /// <summary>
    /// Base of every publishable event: keeps the constructor arguments in order;
    /// they are the parameters its handlers receive.
    /// </summary>
    [Serializable]
    public abstract class PublishableEventArgs : EventArgs
    {
        private readonly object[] _Arguments;

        protected PublishableEventArgs(params object[] arguments)
        {
            _Arguments = arguments ?? new object[0];
        }

        public object[] Arguments
        {
            get { return _Arguments; }
        }
    }
}
