namespace ClinicModel.StaffSection
{
    public class StaffAddLedgerEntryModel { }
    public class StaffAttendanceImportModel { }
    public class StaffClosePayPeriodModel { }
    public class StaffCreateInstallmentPlanModel { }
    public class StaffOpenPayPeriodModel { }
    public class StaffSearchModel { }
    public class StaffViewModel { }
}
