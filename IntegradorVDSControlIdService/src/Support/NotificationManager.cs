/*
 * Process-wide singleton holding one shared Hashtable. The instance is created on first access
 * under a lock, so concurrent first reads get the same object.
 */
using System.Collections;
using System.Collections.Generic;

namespace IntegradorVDSControlIdService.Support
{
    public class NotificationManager
    {
        private static NotificationManager instance;

        private static readonly object instanceLock = new object();

        /// <summary>
        /// readonly fixes only the reference; callers add and replace entries directly, as in
        /// items[key] = value.
        /// </summary>
        public readonly IDictionary items;

        private NotificationManager()
        {
            this.items = new Hashtable();
        }

        public static NotificationManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    return instance ?? (instance = new NotificationManager());
                }
            }
        }
    }
}
