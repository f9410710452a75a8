using System;

namespace Priritia.Common.Library.RMS
{
    /// <summary>
    /// Scope guard: acquires a resource when constructed and releases it once, on Dispose.
    /// </summary>
    public class RAII<T> : IDisposable
    {
        private readonly T m_resource;
        private Action<T> m_release;

        public RAII(Func<T> acquire, Action<T> release)
        {
            m_resource = acquire();
            m_release = release;
        }

        public void Dispose()
        {
            Action<T> release = m_release;
            m_release = null;
            release?.Invoke(m_resource);
        }
    }
}
