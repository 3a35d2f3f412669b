/*
 * Client models for cosmetic procedure and laser pages. Only the cosmetic page carries follow-up
 * visits.
 */
using ClinicModel.MedicalOperationSection.CosmeticSection;

namespace HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection
{
    public class MP_CosmeticProcedurePageModel : MedicalOperationPageModel<CosmeticProcedureFollowupViewModel>
    {
        public MP_CosmeticProcedureViewModel CosmeticProcedure { get; set; }
    }
    /// <summary>
    /// Derives from the non-generic page model, so a laser page has no Followup, Followup_Deleted
    /// or PatientFiles.
    /// </summary>
    public class MP_LaserPageModel : MedicalOperationPageModel
    {
        public MP_LaserViewModel Laser { get; set; }
    }
}
