using System.Collections.Generic;

namespace ZenneLix.FTPClient
{
    /// <summary>
    /// Idle connections cloned from one session client, shared by parallel transfers.
    /// </summary>
    public static class FTPClientPool
    {
        private static object m_lock = new object();
        private static IFTPClient m_client = null;
        private static Queue<IFTPClient> m_idle = new Queue<IFTPClient>();

        /// <summary>
        /// Fills the pool with count clones the first time it is called for a client; a call for
        /// another client starts a new pool.
        /// </summary>
        public static void Initialize(IFTPClient client, int count)
        {
            lock (m_lock)
            {
                if (m_client == client)
                    return;
                m_client = client;
                m_idle = new Queue<IFTPClient>();
                for (int i = 0; i < count; i++)
                    m_idle.Enqueue(client.Clone());
            }
        }

        /// <summary>
        /// Takes an idle client, or clones a new one when none is idle.
        /// </summary>
        public static IFTPClient GetClient()
        {
            IFTPClient client;
            lock (m_lock)
            {
                if (m_idle.Count > 0)
                    return m_idle.Dequeue();
                client = m_client;
            }
            return client.Clone();
        }

        public static void Enqueue(IFTPClient client)
        {
            lock (m_lock)
            {
                m_idle.Enqueue(client);
            }
        }

        /// <summary>
        /// Closes the idle clients and takes them out of the pool.
        /// </summary>
        public static void Close()
        {
            lock (m_lock)
            {
                while (m_idle.Count > 0)
                    m_idle.Dequeue().Close();
            }
        }
    }
}
