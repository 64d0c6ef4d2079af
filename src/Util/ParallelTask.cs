using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZenneLix.Util
{
    /// <summary>
    /// Runs queued actions on workers, at most maxTaskNum at once; a failed action is logged and
    /// stops no other.
    /// </summary>
    public class ParallelTask
    {
        private int m_maxTaskNum;
        private int m_pending = 0;
        private SemaphoreSlim m_slots;
        private object m_lock = new object();

        public ParallelTask(int maxTaskNum)
        {
            m_maxTaskNum = maxTaskNum;
            m_slots = new SemaphoreSlim(maxTaskNum);
        }

        public int GetMaxTaskNum()
        {
            return m_maxTaskNum;
        }

        public void AddTask<T>(Action<T> action, T state)
        {
            lock (m_lock)
            {
                m_pending++;
            }
            Task.Run(() =>
            {
                m_slots.Wait();
                try
                {
                    action(state);
                }
                catch (Exception e)
                {
                    LogUtil.Log(e.Message, true);
                }
                finally
                {
                    m_slots.Release();
                    lock (m_lock)
                    {
                        m_pending--;
                        Monitor.PulseAll(m_lock);
                    }
                }
            });
        }

        /// <summary>
        /// Blocks until every queued action has ended.
        /// </summary>
        public void WaitToFinish()
        {
            lock (m_lock)
            {
                while (m_pending > 0)
                    Monitor.Wait(m_lock);
            }
        }
    }
}
