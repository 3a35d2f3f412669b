/*
 * Reads one clinic setting of a given type, stored as JSON text, and returns it deserialized as T.
 */
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;

namespace DraleTecCommonHelper
{
    public interface IBaseCommonHelper
    {
        T ClinicConfigSync<T>(int clinicId, ClinicConfigTypeEnum configType);
    }

    public class BaseCommonHelper(ClinicDbContext db) : IBaseCommonHelper
    {
        public T ClinicConfigSync<T>(int clinicId, ClinicConfigTypeEnum configType)
        {
            // The query runs synchronously and takes the first match. If no row matches, the
            // method returns default(T); malformed JSON makes JsonSerializer throw.
            var value = db.Set<ClinicConfig>().Where(c => c.ClinicId == clinicId && c.ConfigType == configType).Select(c => c.Value).FirstOrDefault();
            return value == null ? default : JsonSerializer.Deserialize<T>(value);
        }
    }
}
