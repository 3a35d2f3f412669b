namespace HealthyPlusModel.MedicalOperationSection
{
    /// <summary>
    /// Fields every medical record page and visit shares: its medical operation, owner and audit.
    /// </summary>
    public abstract class MedicalOperationPage
    {
        public int MedicalOperationId { get; set; }
        public MedicalOperation MedicalOperation { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
