namespace ClinicModel.DoctorsPaymentSection
{
    public class RefundFullProcedureModel
    {
        public int OperationRecordId { get; set; }
        public DateTime? Date { get; set; }
        public string Note { get; set; }
    }
}
