using Dyno.Core.Eventing;

namespace Dyno.Core.Helpers
{
    class Observable<T> : IObservable<T>
    {
        private IObserver<T> _observer;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            _observer = observer;
            return null;
        }

        public void Emit(T value)
        {
            _observer.OnNext(value);
        }
        public void Complete()
        {
            _observer.OnCompleted();
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable SubscribeWithErrorHandler<T>(this IObservable<T> source, Action<T> onNext, IPublisher publisher) where T : Message
        {
            // Kept per subscription, so a failure stops only the subscription it happened in.
            var observableExceptionOccurred = false;
            var action = new Action<T>(message =>
            {
                try
                {
                    if (observableExceptionOccurred)
                        return;

                    onNext.Invoke(message);
                }
                catch (Exception ex)
                {
                    observableExceptionOccurred = true;
                    var exEvt = new Eventing.Events.HandlerExceptionOccurred
                    {
                        Exception = ex,
                        Timestamp = DateTime.Now,
                        Message = message,
                        MessageType = message.GetType().Name
                    };
                    publisher.Publish(exEvt);
                }
            });

            return source.Subscribe(action);
        }
    }
}
