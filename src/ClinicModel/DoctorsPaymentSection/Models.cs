/*
 * Carries the single key that identifies the operation record for a full procedure refund.
 */
namespace ClinicModel.DoctorsPaymentSection
{
    public class RefundFullProcedureModel
    {
        public int OperationRecordId { get; set; }
    }
}
