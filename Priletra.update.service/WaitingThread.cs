/*
 * Keeps one background thread alive for as long as it holds the IDisposable returned by the
 * supplied factory, until StopThread is called. StartThread and StopThread take turns through
 * WakingSemaphore and use compare-exchange on _Status to move it from Stopped to Waiting to
 * Stopping and back to Stopped. The worker blocks on SleepingSemaphore until StopThread releases
 * it. WakedUpSemaphore lets StopThread wait until the worker has left its loop.
 */
using System;
using System.Linq;
using System.Threading;

namespace Priletra.update.service
{
    public class WaitingThread
    {
        private Thread _Thread;
        private readonly Func<IDisposable> _InitThread;
        /// <summary>
        /// Stored as an int so Interlocked can swap it; it holds a Status value and starts as
        /// Stopped.
        /// </summary>
        private int _Status = (int)Status.Stopped;

        public WaitingThread(Func<IDisposable> InitThread)
        {
            _InitThread = InitThread;
        }

        private void RunningThread()
        {
            // The factory runs on the worker thread, and its result is disposed only after the
            // loop ends, so the resource lives as long as the thread waits.
            using (_InitThread())
            {
                WakedUpSemaphore.Wait();
                // Each pass turns Stopping into Stopped, and the loop continues only while the
                // earlier value was Waiting; if Stopping was set before the worker got here, it
                // exits at once.
                while (Interlocked.CompareExchange(ref _Status, (int)Status.Stopped, (int)Status.Stopping) == (int)Status.Waiting)
                {
                    SleepingSemaphore.Wait();
                    // Returning the count leaves SleepingSemaphore at one, and StopThread takes it
                    // back when it disposes, so the next run starts at zero.
                    SleepingSemaphore.Release();
                }
                WakedUpSemaphore.Release();
            }
        }

        private enum Status { 
            Waiting,
            Stopping,
            Stopped
        }

        public void StartThread()
        {
            using (new WaitAndReleaseOnDispose(WakingSemaphore))
            {
                // Only a Stopped to Waiting transition starts a thread; the spin waits for an
                // earlier worker that is still disposing after releasing WakedUpSemaphore.
                if (Interlocked.CompareExchange(ref _Status, (int)Status.Waiting, (int)Status.Stopped) == (int)Status.Stopped)
                {
                    while (_Thread?.IsAlive == true) ;
                    _Thread = new Thread(RunningThread);
                    _Thread.Start();
                }
                else
                {
                    // A Stopping status goes back to Waiting so the existing worker keeps waiting;
                    // a Waiting status is left alone, so repeated starts never add a second
                    // thread.
                    Interlocked.CompareExchange(ref _Status, (int)Status.Waiting, (int)Status.Stopping);
                }
            }
        }

        private readonly SemaphoreSlim SleepingSemaphore = new SemaphoreSlim(0, 1);
        private readonly SemaphoreSlim WakedUpSemaphore = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim WakingSemaphore = new SemaphoreSlim(1, 1);

        private sealed class WaitAndReleaseOnDispose : IDisposable
        {
            private SemaphoreSlim _Semaphore;

            public WaitAndReleaseOnDispose(SemaphoreSlim Semaphore)
            {
                _Semaphore = Semaphore;
                _Semaphore.Wait();
            }

            private bool _DisposedValue = false;

            void Dispose(bool Disposing)
            {
                if (!_DisposedValue)
                {
                    if (Disposing)
                    {
                        _Semaphore.Release();
                        _Semaphore = null;
                    }
                }
                _DisposedValue = true;
            }

            public void Dispose()
            {
                Dispose(true);
            }
        }

        private sealed class ReleaseAndWaitOnDispose : IDisposable
        {
            private SemaphoreSlim _Semaphore;

            public ReleaseAndWaitOnDispose(SemaphoreSlim Semaphore)
            {
                _Semaphore = Semaphore;
                _Semaphore.Release();
            }

            private bool _DisposedValue = false;

            void Dispose(bool Disposing)
            {
                if (!_DisposedValue)
                {
                    if (Disposing)
                    {
                        _Semaphore.Wait();
                        _Semaphore = null;
                    }
                }
                _DisposedValue = true;
            }

            public void Dispose()
            {
                Dispose(true);
            }
        }

        public void StopThread()
        {
            using (new WaitAndReleaseOnDispose(WakingSemaphore))
            {
                if (Interlocked.CompareExchange(ref _Status, (int)Status.Stopping, (int)Status.Waiting) == (int)Status.Waiting)
                {
                    // Releasing wakes the worker; disposing waits again to take back the count the
                    // worker returned.
                    using (new ReleaseAndWaitOnDispose(SleepingSemaphore))
                    {
                        while (_Status == (int)Status.Stopping)
                        {
                            _Thread.Join(500);
                        }
                        // Blocks until the worker has released it, which happens only after the
                        // worker leaves the loop.
                        WakedUpSemaphore.Wait();
                        WakedUpSemaphore.Release();
                    }
                }
            }
        }
    }

}
