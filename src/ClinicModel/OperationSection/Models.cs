namespace ClinicModel.OperationSection
{
    public class OperationDrugViewModel { }
}
