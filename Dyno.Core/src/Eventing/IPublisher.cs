/*
 * Declares a single-method contract for sending a Message somewhere.
 */
namespace Dyno.Core.Eventing
{
    public interface IPublisher
    {
        void Publish(Message message);
    }
}
