// Stand-in for the Plugin.FirebasePushNotification package: the phone's push service. Topics are
// kept in memory. The host and tests deliver a push with Receive (raises OnNotificationReceived)
// and a new token with RefreshToken (raises OnTokenRefresh).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier)
        {
            Data = data;
            Identifier = identifier;
        }

        public IDictionary<string, object> Data { get; }

        public string Identifier { get; }
    }

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FirebasePushNotificationManager
    {
        readonly List<string> topics = new List<string>();

        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        // Opening a notification and its actions belong to the phone's notification tray, which is not here.
#pragma warning disable CS0067
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationAction;
#pragma warning restore CS0067

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        /// <summary>
        /// Token stays null until RefreshToken sets it, whereas the package reports the token that
        /// Firebase issued to the device.
        /// </summary>
        public string Token { get; private set; }

        // A copy, so callers may unsubscribe while going through it.
        public string[] SubscribedTopics
        {
            get
            {
                lock (topics)
                {
                    return topics.ToArray();
                }
            }
        }

        /// <summary>
        /// Subscribe only adds the name to the in-memory list and skips duplicates, while the
        /// package registers the topic with Firebase Cloud Messaging.
        /// </summary>
        public void Subscribe(string topic)
        {
            lock (topics)
            {
                if (!topics.Contains(topic))
                    topics.Add(topic);
            }
        }

        public void Unsubscribe(string topic)
        {
            lock (topics)
            {
                topics.Remove(topic);
            }
        }

        /// <summary>
        /// Only the local list is cleared, and no service is told.
        /// </summary>
        public void UnsubscribeAll()
        {
            lock (topics)
            {
                topics.Clear();
            }
        }

        public void Receive(IDictionary<string, object> data)
        {
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
        }

        public void RefreshToken(string token)
        {
            Token = token;
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
        }
    }

    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationManager Current { get; } = new FirebasePushNotificationManager();
    }
}
