namespace HealthyPlusCore.Enums
{
    public enum DeviceDailyLogReadingTypeEnum { Opening, Closing }
    public enum DeviceDailyLogStatusEnum { Open, Closed, PendingReview, Resolved }
    public enum DeviceDailyLogVarianceTypeEnum { None, MeterAhead, MeterBehind }
    public enum ClinicConfigTypeEnum { General }
    public enum FileStorageProviderEnum { Azure, AWS, GoogleDrive, AmazonWebServices = AWS }
    public enum PaymentMethodEnum { Cash, Visa }
    public enum BookingStatusEnum { Booked = 1, Confirmed, Arrived, Done, Cancelled }
    public enum StockTransactionTypeEnum { StockIncoming, StockOutcoming, StockTransfer, PurchaseInvoice, ReturnedPurchaseInvoice, SalesBill, ReturnedSalesBill }
    public enum StockTransferStatusEnum { Pending, Accepted, Rejected }
    public enum UserTypeEnum { ClinicUser }
    public enum MedicalOperationTypeEnum { Cosmetic = 1, Laser, AntenatalCare, DietHistory, FollowUpInfertility, InfertilitySheet }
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
