/*
 * Generic wrapper record that carries one Data value of any type and, being a record, compares by
 * value.
 */
namespace HealthyPlusModel
{
    public record ResponseResult<T>(T Data);
}
