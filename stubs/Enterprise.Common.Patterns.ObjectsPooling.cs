// Replacement of outside code that can't be had: the product's common library.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Enterprise.Common.Logging;
using Enterprise.Common.Services.ServiceProcessManagement;

namespace Enterprise.Common.Patterns.ObjectsPooling
{
    public interface IObjectsPool<T>
    {
        bool TryTake(TimeSpan timeout, out T pooledObject);

        void Return(T pooledObject);
    }

    public abstract class TolerantToShutdownObjectsPoolAdapterBase<T>
    {
        private readonly IObjectsPool<T> _objectsPool;
        private readonly IOutprocControllerStateProvider _outprocControllerStateProvider;
        private readonly ISupportInformationLogger _supportInformationLogger;

        protected TolerantToShutdownObjectsPoolAdapterBase(IObjectsPool<T> objectsPool, IOutprocControllerStateProvider outprocControllerStateProvider, ISupportInformationLogger supportInformationLogger)
        {
            _objectsPool = objectsPool;
            _outprocControllerStateProvider = outprocControllerStateProvider;
            _supportInformationLogger = supportInformationLogger;
        }

        protected TResult Execute<TResult>(Func<T, TimeSpan, TResult> action, TimeSpan timeout, TimeSpan infrastructureTimeout, TResult resultOnShutdown, TResult resultOnTimeout)
        {
            if (_outprocControllerStateProvider.IsShutdownInProgress)
            {
                return resultOnShutdown;
            }

            var stopwatch = Stopwatch.StartNew();
            if (!_objectsPool.TryTake(timeout, out var pooledObject))
            {
                _supportInformationLogger.Log($"No {typeof(T).Name} was taken from the pool within {timeout}");
                return resultOnTimeout;
            }

            var elapsed = stopwatch.Elapsed;
            var remainingTime = elapsed < timeout ? timeout - elapsed : TimeSpan.Zero;
            var task = Task.Run(() => action(pooledObject, remainingTime));
            try
            {
                if (Task.WaitAny(new Task[] { task }, remainingTime + infrastructureTimeout) < 0)
                {
                    _supportInformationLogger.Log($"{typeof(T).Name} did not finish within {remainingTime + infrastructureTimeout}");
                    return resultOnTimeout;
                }

                return task.GetAwaiter().GetResult();
            }
            catch (Exception) when (_outprocControllerStateProvider.IsShutdownInProgress)
            {
                return resultOnShutdown;
            }
            finally
            {
                task.ContinueWith(_ => _objectsPool.Return(pooledObject), TaskContinuationOptions.ExecuteSynchronously);
            }
        }
    }
}
