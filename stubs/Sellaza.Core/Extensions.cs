// Stand-in for the maker's Sellaza.Core library: only the members PB Menu calls.
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Sellaza.Core
{
    public static class ObservableExtensions
    {
        public static IObservable<TResult> SelectNotNull<T, TResult>(this IObservable<T> source, Func<T, TResult> selector)
            where TResult : class
        {
            return source.Select(selector).Where(r => r != null);
        }

        public static IObservable<T> WhereNotNull<T>(this IObservable<T> source) where T : class
        {
            return source.Where(r => r != null);
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Completes when the token is cancelled.
        /// </summary>
        public static Task Wait(this CancellationToken token)
        {
            var completion = new TaskCompletionSource<bool>();
            token.Register(() => completion.TrySetResult(true));
            return completion.Task;
        }
    }
}
