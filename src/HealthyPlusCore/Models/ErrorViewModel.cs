/*
 * Wraps an error payload of any type in a Message property.
 */
namespace HealthyPlusCore.Models
{
    public class ErrorViewModel<T>(T message)
    {
        public T Message { get; set; } = message;
    }
}
