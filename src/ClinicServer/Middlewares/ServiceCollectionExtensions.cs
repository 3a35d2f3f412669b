/*
 * Registers the application's service interfaces and their implementations with the Microsoft
 * dependency injection container through one extension method, AddDIService, which must run on the
 * IServiceCollection before the provider is built. Almost every entry is scoped, so one instance
 * is shared by all consumers inside a scope (one HTTP request in ASP.NET Core) and a new one is
 * built for the next scope. The other entries are a hosted background service, which runs for the
 * whole host lifetime, and a named HttpClient configuration. Nothing is constructed here: the
 * container builds each class when it is first requested and fills its constructor from these same
 * registrations, so the order of registrations for different types doesn't matter.
 */
using ClinicService.BookingSection;
using ClinicService.BookingSection.Helper;
using ClinicService.BundleSection;
using ClinicService.ClinicSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.ClinicUserSection;
using ClinicService.DeviceSection;
using ClinicService.DrugPriceSection;
using ClinicService.DrugSection;
using ClinicService.DrugSection.Helper;
using ClinicService.ExpenseSection;
using ClinicService.LoyaltySection;
using ClinicService.ManagementReportSection;
using ClinicService.MarketingCampaignSection;
using ClinicService.MedicalOperationSection;
using ClinicService.MedicalOperationSection.CosmeticSection;
using ClinicService.MedicalRepSection;
using ClinicService.MedicalStaffSection;
using ClinicService.MedicineSection;
using ClinicService.OperationRecordSection;
using ClinicService.OperationRecordSection.Helper;
using ClinicService.OperationRecordSection.Prescription;
using ClinicService.OperationSection;
using ClinicService.PatientSection;
using ClinicService.PatientSection.Lookup;
using ClinicService.PatientSection.PatientBundleSection;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using ClinicService.PatientSection.PatientPackageSection;
using ClinicService.StaffSection;
using ClinicService.StockTransactionSection;
using ClinicService.StockTransactionSection.Helper;
using ClinicService.StockTransactionSection.Invoice;
using ClinicService.StockTransactionSection.Sales;
using ClinicService.SupplierSection;
using ClinicService.SupplierSection.Helper;
using ClinicService.TuningSection;
using DoctorService.MedicalOperationSection.AntenatalSection;
using DoctorService.MedicalOperationSection.DietSection;
using DoctorService.MedicalOperationSection.InfertilitySection;
using DoctorService.MedicalOperationSection.InfertilitySection.Lookup;
using DraleTecCommonHelper;
using DraleTecCommonHelper.BookingSection;
using DraleTecCommonHelper.BundleSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using DraleTecCommonHelper.MedicalOperationSection;
using DraleTecCommonHelper.MedicalOperationSection.CosmeticSection;
using DraleTecCommonHelper.MedicalOperationSection.InjectionMap;
using DraleTecCommonHelper.MedicalStaffSection;
using DraleTecCommonHelper.OperationSection;
using DraleTecCommonHelper.PatientSection;
using DraleTecCommonHelper.StockConsumptionSection;
using Microsoft.Extensions.DependencyInjection;

namespace ClinicServer.Middlewares
{
    /// <summary>
    /// Extension methods must live in a non-generic static class, so this class holds no state and
    /// only the one static method.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Appends its descriptors to the collection passed in and returns that same collection. A
        /// provider built earlier does not see them. AddScoped always appends, so calling this
        /// twice adds a second copy of each scoped entry. A single injected interface then resolves
        /// to the later copy, and IEnumerable&lt;T&gt; yields both.
        /// </summary>
        public static IServiceCollection AddDIService(this IServiceCollection services)
        {
            // ClinicUserSection
            services.AddScoped<IAuthenticateService, AuthenticateService>();
            // Each AddScoped pairs an interface with the class built for it. The class's
            // constructor parameters are resolved from the registrations in this method when the
            // class is first requested. A parameter type registered nowhere throws at that point,
            // or when the provider is built if build-time validation is on.
            services.AddScoped<IClinicUserService, ClinicUserService>();
            // Written in full because name lookup finds the top-level namespace ClinicService
            // before any imported type of that name, so a bare ClinicService here would name the
            // namespace and not compile as a type argument.
            services.AddScoped<IClinicService, ClinicService.ClinicSection.ClinicService>();
            services.AddScoped<IClinicBranchService, ClinicBranchService>();
            services.AddScoped<IClinicMoneyTransferService, ClinicMoneyTransferService>();
            services.AddScoped<IClinicLockerService, ClinicLockerService>();
            services.AddScoped<IClinicBankService, ClinicBankService>();
            services.AddScoped<IClinicStockService, ClinicStockService>();
            services.AddScoped<IClinicRoomService, ClinicRoomService>();
            services.AddScoped<IClinicMoneyTransactionService, ClinicMoneyTransactionService>();
            services.AddScoped<IProfitLossReportService, ProfitLossReportService>();

            // Common Helper
            services.AddScoped<IMessageHelper, MessageHelper>();
            services.AddScoped<IBaseCommonHelper, BaseCommonHelper>();
            services.AddScoped<IAzureService, AzureService>();
            services.AddScoped<IAwsService, AwsService>();
            services.AddScoped<IGoogleDriveService, GoogleDriveService>();
            services.AddScoped<IFileHelper, FileHelper>();
            services.AddScoped<IBranchMoneyTransactionService, BranchMoneyTransactionService>();
            services.AddScoped<IMoneyTransactionHelper, MoneyTransactionHelper>();
            services.AddScoped<IBranchOperationBalanceHelper, BranchOperationBalanceHelper>();

            // BookingSection
            services.AddScoped<IBookingHelper, BookingHelper>();
            services.AddScoped<IBookingService, BookingService>();
            services.AddScoped<IBookingCommonHelper, BookingCommonHelper>();
            services.AddScoped<IBookingStatusService, BookingStatusService>();

            // BundleSection
            services.AddScoped<IBundleService, BundleService>();
            services.AddScoped<IBundleCommonHelper, BundleCommonHelper>();

            // DeviceSection
            services.AddScoped<IDeviceService, DeviceService>();
            services.AddScoped<IDeviceLaserService, DeviceLaserService>();
            services.AddScoped<IDeviceDailyLogService, DeviceDailyLogService>();

            // MedicalStaffSection
            services.AddScoped<IDoctorOperationTimeCommonHelper, DoctorOperationTimeCommonHelper>();
            services.AddScoped<IDoctorWorkingTimeCommonHelper, DoctorWorkingTimeCommonHelper>();
            services.AddScoped<IDoctorWorkingTimeService, DoctorWorkingTimeService>();
            // Qualified for the same reason as ClinicService: the top-level namespace
            // DoctorService, used by the Antenatal, Diet and Infertility imports, is found before
            // the imported class with that name.
            services.AddScoped<IDoctorService, ClinicService.MedicalStaffSection.DoctorService>();
            services.AddScoped<IDoctorCommonHelper, DoctorCommonHelper>();
            services.AddScoped<INurseService, NurseService>();
            services.AddScoped<IDoctorOperationRatioService, DoctorOperationRatioService>();
            services.AddScoped<IDoctorOperationTimeService, DoctorOperationTimeService>();
            services.AddScoped<IDoctorMoneyTransactionService, DoctorMoneyTransactionService>();

            // StaffSection
            services.AddScoped<IStaffService, ClinicService.StaffSection.StaffService>();

            // MedicalRepSection
            services.AddScoped<IPromotionalCompanyService, PromotionalCompanyService>();
            services.AddScoped<IMedicalRepService, MedicalRepService>();
            services.AddScoped<IMedicalRepBookingService, MedicalRepBookingService>();
            services.AddScoped<IMedicalRepVisitSettingsService, MedicalRepVisitSettingsService>();
            services.AddScoped<IDoctorRepVisitTimeService, DoctorRepVisitTimeService>();

            // DrugSection
            services.AddScoped<IDrugHelper, DrugHelper>();
            services.AddScoped<IDrugService, DrugService>();
            services.AddScoped<IUnitService, UnitService>();
            services.AddScoped<IDrugCategoryService, DrugCategoryService>();
            services.AddScoped<IDrugCompanyService, DrugCompanyService>();

            // DrugPriceSection
            services.AddScoped<IDrugPriceService, DrugPriceService>();

            // ExpenseSection
            services.AddScoped<IExpenseService, ExpenseService>();
            services.AddScoped<IExpenseCategoryService, ExpenseCategoryService>();

            // OperationSection
            services.AddScoped<IOperationService, OperationService>();
            services.AddScoped<IOperationCommonHelper, OperationCommonHelper>();
            services.AddScoped<IOperationCategoryService, OperationCategoryService>();

            // OperationRecordSection
            services.AddScoped<IOperationRecordService, OperationRecordService>();
            // Scoped like the rest. A singleton consumer, such as the hosted service registered
            // next, can't take it through its constructor. It can only reach it through a scope
            // created from IServiceScopeFactory, and injecting it directly fails scope validation.
            services.AddScoped<IOperationRecordScheduledMessageService, OperationRecordScheduledMessageService>();
            // AddHostedService adds a singleton IHostedService. The host calls StartAsync on it at
            // startup and StopAsync at shutdown, so it runs for the app's lifetime outside any
            // request scope.
            services.AddHostedService<OperationRecordScheduledMessageSender>();
            services.AddScoped<IOperationFollowUpMessageTemplateService, OperationFollowUpMessageTemplateService>();

            // MarketingCampaignSection
            services.AddScoped<IClinicSmmSenderService, ClinicSmmSenderService>();
            services.AddScoped<IPatientAppBannerService, PatientAppBannerService>();
            services.AddScoped<IMarketingCampaignService, MarketingCampaignService>();

            // ManagementReportSection
            services.AddScoped<IManagementReportService, ManagementReportService>();

            // PatientSection - Lookup
            services.AddScoped<IPatientClassificationService, PatientClassificationService>();
            services.AddScoped<IOccupationService, OccupationService>();
            services.AddScoped<ICompanyService, CompanyService>();
            services.AddScoped<ICompanyMoneyTransactionService, CompanyMoneyTransactionService>();
            services.AddScoped<ICompanyMoneyTransactionSyncHelper, CompanyMoneyTransactionSyncHelper>();
            services.AddScoped<ICompaniesStatisticsHelper, CompaniesStatisticsHelper>();
            services.AddScoped<ISurnameService, SurnameService>();

            // PatientSection - PatientBundleSection
            services.AddScoped<IPatientBundleHelper, PatientBundleHelper>();
            // Scoped instances that implement IDisposable are disposed by the container when their
            // scope ends. A reference to one kept past the request, or handed to work that
            // outlives it, points at a disposed object.
            services.AddScoped<IPatientBundleService, PatientBundleService>();
            services.AddScoped<IPatientBundlePaymentService, PatientBundlePaymentService>();
            services.AddScoped<IReturnedPatientBundleService, ReturnedPatientBundleService>();
            services.AddScoped<IPatientBundleItemTransferService, PatientBundleItemTransferService>();

            // PatientSection - PatientPackageSection
            services.AddScoped<IPatientMoneyPackageService, PatientMoneyPackageService>();
            services.AddScoped<IReturnedPatientMoneyPackageService, ReturnedPatientMoneyPackageService>();

            // PatientSection
            services.AddScoped<IPatientFileCommonHelper, PatientFileCommonHelper>();
            services.AddScoped<IPatientCommonHelper, PatientCommonHelper>();
            services.AddScoped<IPatientMoneyTransactionCommonHelper, PatientMoneyTransactionCommonHelper>();
            services.AddScoped<IPatientMoneyPackageCommonHelper, PatientMoneyPackageCommonHelper>();
            services.AddScoped<IPatientBundleCommonHelper, PatientBundleCommonHelper>();
            services.AddScoped<IPatientService, PatientService>();
            services.AddScoped<IPatientFileService, PatientFileService>();
            services.AddScoped<IPatientNoteService, PatientNoteService>();
            services.AddScoped<IReceptionNoteService, ReceptionNoteService>();
            services.AddScoped<IPatientMoneyTransactionService, PatientMoneyTransactionService>();
            services.AddScoped<IPatientVisaTypeService, PatientVisaTypeService>();

            // SupplierSection
            services.AddScoped<ISuppliersStatisticsHelper, SuppliersStatisticsHelper>();
            // The namespace-qualified implementation names here and in the stock registrations pin
            // the ClinicService classes. If another imported namespace also has a type with the
            // same simple name, dropping the qualifier makes the reference ambiguous and the file
            // stops compiling.
            services.AddScoped<ISupplierHelper, ClinicService.SupplierSection.Helper.SupplierHelper>();
            services.AddScoped<ISupplierCompanyService, SupplierCompanyService>();
            services.AddScoped<ISupplierService, ClinicService.SupplierSection.SupplierService>();
            services.AddScoped<ISupplierMoneyTransactionService, SupplierMoneyTransactionService>();
            services.AddScoped<ISupplierBankCheckService, SupplierBankCheckService>();

            // TuningSection
            services.AddScoped<IBloodTypeService, BloodTypeService>();
            services.AddScoped<ICountryService, CountryService>();
            services.AddScoped<IHeardAboutUsService, HeardAboutUsService>();
            services.AddScoped<IMaritalStatusService, MaritalStatusService>();
            services.AddScoped<IStateService, StateService>();
            services.AddScoped<ITownService, TownService>();
            services.AddScoped<ITownshipService, TownshipService>();

            // OperationRecordSection (additional)
            services.AddScoped<IOperationRecordInsertHelper, OperationRecordInsertHelper>();
            services.AddScoped<IOperationRecordSearchHelper, OperationRecordSearchHelper>();
            services.AddScoped<IOperationRecordEditHelper, OperationRecordEditHelper>();
            services.AddScoped<IOperationRecordDiscountReasonService, OperationRecordDiscountReasonService>();
            services.AddScoped<IOperationRecordConsumableService, OperationRecordConsumableService>();
            services.AddScoped<IOperationRecordSummeryService, OperationRecordSummeryService>();
            services.AddScoped<IOperationRecordStatisticsService, OperationRecordStatisticsService>();
            services.AddScoped<IReturnedOperationRecordReceiptService, ReturnedOperationRecordReceiptService>();

            // MedicineSection
            services.AddScoped<IMedicineService, MedicineService>();
            services.AddScoped<IMedicineDoseService, MedicineDoseService>();

            // Prescription
            services.AddScoped<IPrescriptionDrugService, PrescriptionDrugService>();
            services.AddScoped<IOperationRecordPrescriptionService, OperationRecordPrescriptionService>();
            services.AddScoped<IPrescriptionTemplateService, PrescriptionTemplateService>();

            // StockTransactionSection
            services.AddScoped<IPurchaseInvoiceHelper, ClinicService.StockTransactionSection.Helper.PurchaseInvoiceHelper>();
            services.AddScoped<ISalesBillHelper, ClinicService.StockTransactionSection.Helper.SalesBillHelper>();
            services.AddScoped<IStockTransactionHelper, StockTransactionHelper>();
            services.AddScoped<IStockIncomingService, StockIncomingService>();
            services.AddScoped<IStockOutcomingService, StockOutcomingService>();
            services.AddScoped<IPurchaseInvoiceService, PurchaseInvoiceService>();
            services.AddScoped<IReturnedPurchaseInvoiceService, ReturnedPurchaseInvoiceService>();
            services.AddScoped<IStockConsumptionService, StockConsumptionService>();
            services.AddScoped<IStockTransactionReportService, StockTransactionReportService>();
            services.AddScoped<IStockTransferService, StockTransferService>();
            services.AddScoped<IStockDocumentClassificationService, StockDocumentClassificationService>();
            services.AddScoped<IOrderRequestService, OrderRequestService>();
            services.AddScoped<ISalesBillService, ClinicService.StockTransactionSection.Sales.SalesBillService>();
            services.AddScoped<ISalesBillConsumableService, SalesBillConsumableService>();
            services.AddScoped<IReturnedSalesBillService, ReturnedSalesBillService>();
            services.AddScoped<IStockConsumptionCommonHelper, StockConsumptionCommonHelper>();

            // MedicalOperationSection - Cosmetic
            services.AddScoped<IMP_CosmeticProcedureService, MP_CosmeticProcedureService>();
            // Registers the concrete class as a service of its own, next to the interface mapping
            // above it. These are two independent descriptors. In one scope, a consumer that asks
            // for MP_CosmeticProcedureService and one that asks for IMP_CosmeticProcedureService
            // get two separate instances, and state held in one is not seen through the other.
            services.AddScoped<MP_CosmeticProcedureService>();
            services.AddScoped<IMP_CosmeticProcedureCommonHelper, MP_CosmeticProcedureCommonHelper>();
            services.AddScoped<IMP_LaserCommonHelper, MP_LaserCommonHelper>();
            services.AddScoped<IMP_LaserService, MP_LaserService>();
            services.AddScoped<IInjectionMapCommonHelper, InjectionMapCommonHelper>();

            // MedicalOperationSection
            services.AddScoped<IMedicalOperationService, MedicalOperationService>();
            services.AddScoped<IMedicalOperationTypeService, MedicalOperationTypeService>();
            services.AddScoped<IMedicalOperationCommonHelper, MedicalOperationCommonHelper>();
            services.AddScoped<IClinicalNoteAiParser, ClinicalNoteAiParser>();
            // Registers IHttpClientFactory along with a named client configuration. A client with
            // these settings comes from CreateClient called with exactly this string, and any
            // other name gets an unnamed default. No base address, headers or handlers are set
            // here, so the client has the factory defaults. The factory pools the underlying
            // handlers, so clients taken from it can be created per call.
            services.AddHttpClient("ClinicalNoteAiParser");
            services.AddScoped<IMP_CosmeticProcedureCommonHelper, MP_CosmeticProcedureCommonHelper>();

            // DietSection
            services.AddScoped<IMP_DietHistoryService, MP_DietHistoryService>();

            // AntenatalSection
            services.AddScoped<IMP_AntenatalCareService, MP_AntenatalCareService>();

            // InfertilitySection
            services.AddScoped<IMP_FollowUpInfertilityService, MP_FollowUpInfertilityService>();
            services.AddScoped<IMP_InfertilitySheetService, MP_InfertilitySheetService>();
            services.AddScoped<IMP_FollowUpInfertilityOperationService, MP_FollowUpInfertilityOperationService>();
            services.AddScoped<IMP_FollowUpInfertilityTransferTypeService, MP_FollowUpInfertilityTransferTypeService>();
            services.AddScoped<IMP_FollowUpInfertilityTechniqueService, MP_FollowUpInfertilityTechniqueService>();

            // LoyaltySection
            services.AddScoped<ILoyaltyService, LoyaltyService>();

            // Returning the collection lets startup code chain more registrations onto this call.
            return services;
        }
    }
}
