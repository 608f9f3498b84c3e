// Stand-in for the DevExpress MVVM messenger and its ForEach extension, written from the
// program's callers. The messenger hands every call on to the MvvmLight messenger.
using System;
using System.Collections.Generic;

namespace DevExpress.Mvvm
{
    /// <summary>
    /// Application-wide messenger: recipients register for a message type and receive every
    /// message of that type sent afterwards.
    /// </summary>
    public class Messenger
    {
        #region "Fields"
        private static readonly Messenger _default = new Messenger();
        private readonly GalaSoft.MvvmLight.Messaging.Messenger _inner = new GalaSoft.MvvmLight.Messaging.Messenger();
        #endregion "Fields"

        #region "Properties"
        public static Messenger Default
        {
            get { return _default; }
        }
        #endregion "Properties"

        #region "Public methods"
        public void Register<T>(object recipient, Action<T> action)
        {
            _inner.Register(recipient, action);
        }

        public void Send<T>(T message)
        {
            _inner.Send(message);
        }

        /// <summary>
        /// Removes every registration of the recipient, whatever the message type.
        /// </summary>
        public void Unregister(object recipient)
        {
            _inner.Unregister(recipient);
        }
        #endregion "Public methods"
    }
}

namespace DevExpress.Mvvm.Native
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Runs the action on each element in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
