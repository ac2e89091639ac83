/*
 * Four publishers differ only in the delegate they carry: Publisher<T>, Publisher,
 * PropertyChangedPublisher and EventHandlerPublisher. All of them hand their handlers to Raise.
 * Raise checks the pause first, then calls each handler inside its own try, so a subscriber's
 * exception is logged rather than passed to the caller that published.
 */
using System;
using System.ComponentModel;
using QuabeNix.Data;
using QuabeNix.Diagnostics;

namespace QuabeNix
{
    /// <summary>
    /// In-process event holders. Nothing is published while SharedNotifyPublisherManager is paused;
    /// a failing handler is logged and the others still run.
    /// </summary>
    public sealed class Publisher<T>
    {
        public event Action<T> Published;

        public void Publish(T value)
        {
            Publisher.Raise(Published, handler => ((Action<T>) handler)(value));
        }
    }

    public sealed class Publisher
    {
        public event Action Published;

        public void Publish()
        {
            Raise(Published, handler => ((Action) handler)());
        }

        internal static void Raise(Delegate handlers, Action<Delegate> invoke)
        {
            // With no subscribers, or while paused, the value is dropped, not queued for later.
            if (handlers == null || SharedNotifyPublisherManager.IsPaused)
            {
                return;
            }
            // Handlers are called one by one from the invocation list, so one that throws does not
            // stop the rest.
            foreach (var handler in handlers.GetInvocationList())
            {
                try
                {
                    invoke(handler);
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex);
                }
            }
        }
    }

    public sealed class PropertyChangedPublisher
    {
        public event PropertyChangedEventHandler Published;

        public void Publish(object sender, string propertyName)
        {
            // One event-args object is shared by every handler.
            var e = new PropertyChangedEventArgs(propertyName);
            Publisher.Raise(Published, handler => ((PropertyChangedEventHandler) handler)(sender, e));
        }
    }

    public sealed class EventHandlerPublisher
    {
        /// <summary>
        /// A private event: outside code can only add handlers through Subscribe, and has no way to
        /// remove them.
        /// </summary>
        private event EventHandler Published;

        public void Subscribe(EventHandler handler)
        {
            Published += handler;
        }

        public void Publish(object sender)
        {
            Publisher.Raise(Published, handler => ((EventHandler) handler)(sender, EventArgs.Empty));
        }
    }
}
