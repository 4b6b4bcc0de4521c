using System.Collections.Generic;

namespace GameCore.Data.Pools
{
    public class PoolObject<T> where T : PoolObject<T>, new()
    {
        private static object sync = new object();
        private bool inUse = false;
        static List<T> pool = new List<T>();

        /// <summary>
        /// Returns the first free instance and marks it in use; calling Lock afterwards is harmless,
        /// and Unlock returns the instance to the pool.
        /// </summary>
        public static T FromPool()
        {
            lock (sync)
            {
                int count = pool.Count;
                for (int i = 0; i < count; i++)
                {
                    T res = pool[i];
                    if (!res.inUse)
                    {
                        res.inUse = true;
                        return res;
                    }
                }
                // Instances are never removed, so the pool grows to the highest number in use at
                // once.
                var ins = new T();
                ins.Init();
                ins.inUse = true;
                pool.Add(ins);
                return ins;
            }
        }

        public bool isLocked
        {
            get { return inUse; }
        }

        protected virtual void Init()
        {
        }

        public void Lock()
        {
            inUse = true;
        }

        public void Unlock()
        {
            inUse = false;
        }
    }
}
