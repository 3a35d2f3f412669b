/*
 * Per-clinic lookup lists for infertility follow-up visits: operations, techniques and transfer
 * types. Each has an MP_...Id key, so the context registers it, and its ClinicId ties every entry
 * to one clinic.
 */
namespace HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup
{
    public class MP_FollowUpInfertilityOperation
    {
        public int MP_FollowUpInfertilityOperationId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class MP_FollowUpInfertilityTechnique
    {
        public int MP_FollowUpInfertilityTechniqueId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class MP_FollowUpInfertilityTransferType
    {
        public int MP_FollowUpInfertilityTransferTypeId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
}
