// Stand-in for the Cvte event aggregator: Publish(message) reaches every subscriber of that
// message type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cvte
{
    public class EventAggregator
    {
        private readonly List<Delegate> _handlers = new List<Delegate>();

        public void Subscribe<T>(Action<T> handler)
        {
            lock (_handlers) _handlers.Add(handler);
        }

        public void Unsubscribe<T>(Action<T> handler)
        {
            lock (_handlers) _handlers.Remove(handler);
        }

        public void Publish<T>(T message)
        {
            Action<T>[] handlers;
            lock (_handlers) handlers = _handlers.OfType<Action<T>>().ToArray();
            foreach (var handler in handlers) handler(message);
        }
    }

    public interface IAppInfo
    {
    }
}

namespace Cvte.Windows.Notifications
{
    public interface IDialogProvider
    {
    }
}
