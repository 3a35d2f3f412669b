namespace HealthyPlusCore.Enums
{
    public enum DeviceDailyLogReadingTypeEnum { Opening, Closing }
    public enum DeviceDailyLogStatusEnum { Open, Closed, PendingReview, Resolved }
    public enum DeviceDailyLogVarianceTypeEnum { None, MeterAhead, MeterBehind }
    public enum ClinicConfigTypeEnum { General }
    public enum FileStorageProviderEnum { Azure, AWS, GoogleDrive, AmazonWebServices = AWS }
    public enum PaymentMethodEnum { Cash, Visa }
    public enum MoneyTransactionTypeEnum
    {
        Manual,
        PatientPayment,
        PatientRefund,
        CompanyPayment,
        DoctorPayment,
        Expense,
        OperationRecordReceipt,
        ReturnedOperationRecordReceipt,
        SalesBillReceipt,
        ReturnedSalesBill,
        PatientBundlePayment,
        ReturnedPatientBundle,
        PatientMoneyPackage,
        ReturnedPatientMoneyPackage,
        ClinicMoneyTransfer,
        StaffPayment
    }
}
