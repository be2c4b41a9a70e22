// Replacement of outside code that can't be had: the product's common library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Enterprise.Common
{
    public static class Guard
    {
        public static void CheckTrue(bool condition, string description)
        {
            if (!condition)
            {
                throw new InvalidOperationException(description);
            }
        }
    }

    public sealed class DisposedObjectGuard
    {
        private readonly object _owner;
        private int _disposed;

        public DisposedObjectGuard(object owner, bool threadSafe)
        {
            _owner = owner;
        }

        public void CheckDisposedObjectAccess()
        {
            if (Volatile.Read(ref _disposed) != 0)
            {
                throw new ObjectDisposedException(_owner.GetType().Name);
            }
        }

        public void DisposeOnce(Action dispose)
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                dispose();
            }
        }
    }

    public static class ExceptionHandling
    {
        public static T CriticalExceptionSafeHandle<T>(Func<T> action, Func<Exception, T> handler)
        {
            try
            {
                return action();
            }
            catch (Exception exception) when (exception is not (OutOfMemoryException or StackOverflowException or AccessViolationException))
            {
                return handler(exception);
            }
        }
    }

    public static class Extensions
    {
        public static void DisposeIfDisposable(this object value)
        {
            (value as IDisposable)?.Dispose();
        }

        public static void CarryAll(this Stream source, Stream destination)
        {
            source.CopyTo(destination);
            destination.Flush();
        }

        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetEmptyIfNull(this string value)
        {
            return value ?? string.Empty;
        }
    }
}
