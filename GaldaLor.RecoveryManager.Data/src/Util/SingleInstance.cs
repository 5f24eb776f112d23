using System;
using System.Threading;

namespace GaldaLor.RecoveryManager.Util
{
    /// <summary>
    /// Holds a named mutex for the life of the object; another holder that keeps it past the
    /// timeout makes the constructor throw a TimeoutException.
    /// </summary>
    public class SingleInstance : IDisposable
    {
        private readonly Mutex _mutex;
        private bool _owned;

        public SingleInstance(int timeout, string guid)
        {
            _mutex = new Mutex(false, @"Global\" + guid);
            try
            {
                _owned = _mutex.WaitOne(timeout, false);
            }
            catch (AbandonedMutexException)
            {
                _owned = true;
            }
            if (!_owned)
            {
                _mutex.Dispose();
                throw new TimeoutException("Another instance holds " + guid);
            }
        }

        public void Dispose()
        {
            if (_owned)
            {
                _mutex.ReleaseMutex();
                _owned = false;
            }
            _mutex.Dispose();
        }
    }
}
