using System.Runtime.CompilerServices;
using Dyno.Core.Eventing.Events;

namespace Dyno.Core.Eventing
{

    public class MessageBus : IPublisher
    {
        private Dictionary<Type, List<MessageHandler>> _handlers = new Dictionary<Type, List<MessageHandler>>();

        public bool LogHandlerDiagnostics { get; set; }

        public void RegisterHandler<T>(Action<T> handler, string consumerName) where T : Message
        {
            RegisterHandler(typeof(T), (msg) => handler((T)msg), consumerName);
        }

        public void RegisterHandler<T>(Action<T> handler, object handlerOwner) where T : Message
        {
            RegisterHandler(typeof(T), (msg) => handler((T)msg), handlerOwner.GetType().Name);
        }

        // Registration and Publish are synchronized: handlers register, unregister and publish from
        // any thread.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RegisterHandler(Type type, Action<Message> handler, string consumerName)
        {
            if (!_handlers.ContainsKey(type))
            {
                _handlers.Add(type, new List<MessageHandler>());
            }

            if (_handlers[type].Any(x => string.Equals(x.ConsumerName, consumerName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException($"A handler for type: {type.Name}, consumer {consumerName} has already been registred!");
            }

            if (LogHandlerDiagnostics)
            {
                handler = TimeMeasuringActionWrapper(handler, consumerName);
            }

            _handlers[type].Add(new MessageHandler
            {
                ConsumerName = consumerName,
                MessageType = type.Name,
                Action = handler,
                LockObject = new object()
            });
        }

        public void UnregisterHandler<T>(object consumer) where T : Message
        {
            UnregisterHandler(typeof(T), consumer.GetType().Name);
        }

        public void UnregisterHandler<T>(string consumerName) where T : Message
        {
            UnregisterHandler(typeof(T), consumerName);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UnregisterHandler(Type type, string consumerName)
        {
            if (!_handlers.ContainsKey(type))
            {
                return;
            }

            _handlers[type].RemoveAll(x => string.Equals(x.ConsumerName, consumerName, StringComparison.OrdinalIgnoreCase));
        }

        private void ConsumeNextMessage(MessageHandler handler)
        {
            lock (handler.LockObject)
            {
                Message message = null;
                try
                {
                    if (handler.PublishedMessages.TryDequeue(out message))
                    {
                        handler.Action(message);
                    }
                }
                catch(Exception ex)
                {
                    // A failing exception handler is not reported to itself again, which would loop.
                    if (message is not HandlerExceptionOccurred)
                    {
                        PublishExceptionEvent(message, ex);
                    }
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Publish(Message message)
        {
            try
            {
                //Get message Type
                var type = message.GetType();

                //Handlers of the exact type, then those of the base type Message, which receive every message
                var messageHandlers = _handlers.GetValueOrDefault(type, [])
                    .Concat(type == typeof(Message) ? [] : _handlers.GetValueOrDefault(typeof(Message), []));


                //invoke each handler in parallel
                foreach (var handler in messageHandlers)
                {
                    handler.PublishedMessages.Enqueue(message);

                    Task.Run(() => ConsumeNextMessage(handler));
                }
            }
            catch(Exception)
            {
                throw;
            }
        }


        private Action<Message> TimeMeasuringActionWrapper(Action<Message> action, string consumerName)
        {
            return (Message message) =>
            {               
                var type = message.GetType();
                if(LogHandlerDiagnostics && type != typeof(MessageHandled))
                {
                    var evt = new Events.MessageHandled
                    {
                        ActionStart = DateTime.Now,
                        Message = message,
                        MessageType = message.GetType().Name,
                        FullMessageType = message.GetType().FullName,
                        ConsumerName = consumerName,
                        CorrelationId = message.CorrelationId
                    };

                    action(message);
                    
                    evt.ActionEnd = DateTime.Now;

                    Publish(evt);
                }
                else
                {
                    action(message);
                }
            };
        }

        private void PublishExceptionEvent(Message message, Exception ex)
        {
            var evt = new Events.HandlerExceptionOccurred
            {
                Exception = ex,
                Timestamp = DateTime.Now,
                Message = message,
                MessageType = message.GetType().Name
            };

            Publish(evt);
        }
    }

    public class MessageHandler
    {
        public int Sequence;
        public string ConsumerName { get; set; }
        public string MessageType { get; set; }
        public Action<Message> Action { get; set; }
        public object LockObject { get; set; }

        public System.Collections.Concurrent.ConcurrentQueue<Message> PublishedMessages { get; set; } = new();
    }
}
