/*
 * Per-clinic general settings; a null StorageProvider means no provider is chosen.
 */
using HealthyPlusCore.Enums;

namespace HealthyPlusCore.Models.ClinicSection.ClinicConfig
{
    public class GeneralConfig
    {
        public FileStorageProviderEnum? StorageProvider { get; set; }
    }
}
