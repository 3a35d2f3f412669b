namespace ClinicModel.DoctorsPaymentSection
{
    public class RefundFullProcedureModel { }
}
