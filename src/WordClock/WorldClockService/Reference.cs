// The service reference: the WCF proxy for the maker's WorldClockService at Config.SiteAddress.
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using WorldClock;

namespace WordClock.WorldClockService
{
    /// <summary>
    /// WCF names each operation after its method without the Async suffix, so the SOAP actions sent
    /// end in GetTimezoneStr and GetRulesStr under this contract namespace.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public interface IWorldClockService
    {
        [OperationContract]
        Task<string> GetTimezoneStrAsync();

        [OperationContract]
        Task<string> GetRulesStrAsync();
    }

    // Each call's Completed event is raised on the caller's SynchronizationContext, the UI thread.
    public class WorldClockServiceClient : ClientBase<IWorldClockService>
    {
        /// <summary>
        /// Both limits are set to their maximum because the default binding rejects messages over
        /// 64 KB, and the zone and rule lists each arrive as one string. The address is plain
        /// concatenation, so Config.SiteAddress must end with a slash.
        /// </summary>
        public WorldClockServiceClient()
            : base(new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max }, new EndpointAddress(Config.SiteAddress + "WorldClockService.svc"))
        {
        }

        public event EventHandler<GetTimezoneStrCompletedEventArgs> GetTimezoneStrCompleted;

        public event EventHandler<GetRulesStrCompletedEventArgs> GetRulesStrCompleted;

        public void GetTimezoneStrAsync()
        {
            // This is captured on the calling thread because the continuation may run on a pool
            // thread. It is used without a null check, so call this only where
            // SynchronizationContext.Current is set.
            var context = SynchronizationContext.Current;
            // ContinueWith runs on success and on failure alike. The handler is read when the post
            // runs, so a handler attached after the call still gets the result.
            this.Channel.GetTimezoneStrAsync().ContinueWith(t => context.Post(state => this.GetTimezoneStrCompleted?.Invoke(this, new GetTimezoneStrCompletedEventArgs(t)), null));
        }

        public void GetRulesStrAsync()
        {
            var context = SynchronizationContext.Current;
            this.Channel.GetRulesStrAsync().ContinueWith(t => context.Post(state => this.GetRulesStrCompleted?.Invoke(this, new GetRulesStrCompletedEventArgs(t)), null));
        }
    }

    // Result throws the call's error when it failed.
    public class StringCompletedEventArgs : AsyncCompletedEventArgs
    {
        readonly Task<string> task;

        /// <summary>
        /// Error becomes the first inner exception of the task's AggregateException, or null on
        /// success; the call is never reported as cancelled.
        /// </summary>
        public StringCompletedEventArgs(Task<string> task)
            : base(task.Exception?.InnerException, false, null)
        {
            this.task = task;
        }

        public string Result
        {
            get
            {
                // When Error is set, AsyncCompletedEventArgs throws a TargetInvocationException
                // that wraps it, so task.Result is reached only on success.
                this.RaiseExceptionIfNecessary();
                return this.task.Result;
            }
        }
    }

    public class GetTimezoneStrCompletedEventArgs : StringCompletedEventArgs
    {
        public GetTimezoneStrCompletedEventArgs(Task<string> task)
            : base(task)
        {
        }
    }

    public class GetRulesStrCompletedEventArgs : StringCompletedEventArgs
    {
        public GetRulesStrCompletedEventArgs(Task<string> task)
            : base(task)
        {
        }
    }
}
