/*
 * Id and name view models for the lookup lists used by infertility follow-up visits: operations,
 * techniques and transfer types.
 */
namespace HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup
{
    public class MP_FollowUpInfertilityOperationViewModel
    {
        public int MP_FollowUpInfertilityOperationId { get; set; }
        public string Name { get; set; }
    }
    public class MP_FollowUpInfertilityTechniqueViewModel
    {
        public int MP_FollowUpInfertilityTechniqueId { get; set; }
        public string Name { get; set; }
    }
    public class MP_FollowUpInfertilityTransferTypeViewModel
    {
        public int MP_FollowUpInfertilityTransferTypeId { get; set; }
        public string Name { get; set; }
    }
}
