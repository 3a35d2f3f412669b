/*
 * Wraps a single text message in an immutable positional record with value equality.
 */
namespace ClinicModel
{
    public record MessageViewModel(string Message);
}
