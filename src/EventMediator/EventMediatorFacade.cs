/*
 * Keeps a list of subscriber objects and, when an event is published, calls each of their methods
 * tagged with EventHandlerAttribute whose event type the published arguments are an instance of.
 * Handler methods are found by reflection over a type and its base types, then cached per runtime
 * type. Subscribe and Unsubscribe change the list under one shared lock. Publish copies the list
 * under that lock and makes the calls outside it, so a change made during delivery takes effect on
 * the next publish. A handler's exception goes to ExceptionManager and delivery to the remaining
 * handlers goes on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Navsuite.EventMediator
{
    /// <summary>
    /// Delivers published events, on the caller's thread, to the subscribers' methods
    /// marked [EventHandler(typeof(TheEvent))].
    /// </summary>
    public static class EventMediatorFacade
    {
        #region Private members
        /// <summary>
        /// One cached handler. When the method has any parameters, the event's Arguments array
        /// becomes its parameter list, so the count and types must match the event's constructor
        /// arguments, or Invoke throws and the general catch in Publish reports it.
        /// </summary>
        private struct Handler
        {
            public Type EventType;
            public MethodInfo Method;
            public bool TakesArguments;
        }

        private static readonly object _Lock = new object();
        private static readonly List<object> _Subscribers = new List<object>();
        /// <summary>
        /// Keyed by the subscriber's runtime type and never cleared, so each type is scanned once,
        /// even after all of its instances unsubscribe.
        /// </summary>
        private static readonly Dictionary<Type, Handler[]> _HandlersByType = new Dictionary<Type, Handler[]>();
        #endregion

        #region Public methods
        public static void Subscribe(object subscriber)
        {
            lock (_Lock)
            {
                // Reference equality counts each instance once even if it overrides Equals, and
                // subscribing twice is ignored, so one publish runs a handler once per instance.
                if (!_Subscribers.Exists(s => ReferenceEquals(s, subscriber)))
                {
                    _Subscribers.Add(subscriber);
                }
            }
        }

        public static void Unsubscribe(object subscriber)
        {
            lock (_Lock)
            {
                _Subscribers.RemoveAll(s => ReferenceEquals(s, subscriber));
            }
        }

        /// <summary>
        /// Delivers the event; returns how many handlers it reached.
        /// </summary>
        public static object Publish(PublishableEventArgs args)
        {
            object[] subscribers;
            lock (_Lock)
            {
                // The snapshot lets handlers call Subscribe or Unsubscribe while the loop runs
                // without changing the list being enumerated.
                subscribers = _Subscribers.ToArray();
            }

            int reached = 0;
            foreach (object subscriber in subscribers)
            {
                foreach (Handler h in HandlersOf(subscriber.GetType()))
                {
                    // IsInstanceOfType means a handler declared for a base event class also
                    // receives every derived event.
                    if (!h.EventType.IsInstanceOfType(args))
                    {
                        continue;
                    }
                    // Counted before the call, so a handler that throws still counts as reached;
                    // the total is returned as a boxed int.
                    reached++;
                    try
                    {
                        h.Method.Invoke(subscriber, h.TakesArguments ? args.Arguments : null);
                    }
                    catch (TargetInvocationException ex)
                    {
                        // Reflection wraps the handler's own exception, so the inner one is
                        // reported.
                        ExceptionManager.Publish(ex.InnerException ?? ex);
                    }
                    catch (Exception ex)
                    {
                        // Catches failures raised by Invoke itself, e.g. when Arguments does not
                        // fit the method's parameters.
                        ExceptionManager.Publish(ex);
                    }
                }
            }
            return reached;
        }

        public static object PublishHighPriority(PublishableEventArgs args)
        {
            // Takes exactly the same path as Publish, with no queueing or ordering of its own.
            return Publish(args);
        }
        #endregion

        // Handler methods of a type and its bases, found once per type.
        private static Handler[] HandlersOf(Type type)
        {
            lock (_Lock)
            {
                Handler[] handlers;
                if (!_HandlersByType.TryGetValue(type, out handlers))
                {
                    List<Handler> list = new List<Handler>();
                    // Walking BaseType with DeclaredOnly also finds private handler methods
                    // declared in base classes, which the derived type's GetMethods would not
                    // return.
                    for (Type t = type; t != null; t = t.BaseType)
                    {
                        foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            // The attribute allows several uses per method, and each one becomes
                            // its own entry, so one method can handle several event types.
                            foreach (EventHandlerAttribute a in m.GetCustomAttributes(typeof(EventHandlerAttribute), false))
                            {
                                list.Add(new Handler { EventType = a.EventType, Method = m, TakesArguments = m.GetParameters().Length != 0 });
                            }
                        }
                    }
                    handlers = list.ToArray();
                    _HandlersByType[type] = handlers;
                }
                return handlers;
            }
        }
    }
}
