/*
 * Registers the AutoMapper type maps that convert clinic entities to and from the view models and
 * page models used by the server. The constructor holds all of the configuration, and each
 * CreateMap call adds one direction of conversion to the profile. Most pairs are two-way and copy
 * members by matching names. A few are one-way, from entity to view model. The rest add explicit
 * rules: flattening related names into display fields, computing a total, ignoring navigation,
 * ownership and audit members when writing into entities, and converting between a comma-separated
 * string and a list of integers.
 */
using AutoMapper;
using ClinicModel.BookingSection;
using ClinicModel.MarketingCampaignSection;
using ClinicModel.BundleSection;
using ClinicModel.ClinicSection;
using ClinicModel.ClinicUserSection;
using ClinicModel.DeviceSection;
using ClinicModel.DrugSection;
using ClinicModel.ExpenseSection;
using ClinicModel.LoyaltySection;
using ClinicModel.MedicalOperationSection.CosmeticSection;
using ClinicModel.MedicalRepSection;
using ClinicModel.MedicalStaffSection;
using ClinicModel.MedicineSection;
using ClinicModel.OperationRecordSection;
using ClinicModel.OperationRecordSection.Prescription;
using ClinicModel.OperationSection;
using ClinicModel.PatientSection;
using ClinicModel.PatientSection.Lookup;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicModel.PatientSection.PatientPackageSection;
using ClinicModel.StaffSection;
using ClinicModel.StockTransactionSection;
using ClinicModel.StockTransactionSection.Invoice;
using ClinicModel.StockTransactionSection.Sales;
using ClinicModel.SupplierSection;
using ClinicModel.TuningSection;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusCore.Models.ClinicSection;
using HealthyPlusCore.Models.DeviceSection;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusCore.Models.MedicalOperationSection.InjectionMap;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel.BookingSection;
using HealthyPlusModel.BundleSection;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ClinicUserSection;
using HealthyPlusModel.DeviceSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.ExpenseSection;
using HealthyPlusModel.LoyaltySection;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel.MedicalOperationSection.InjectionMap;
using HealthyPlusModel.MedicalOperationSection.DietSection;
using DoctorModel.MedicalOperationSection.DietSection;
using HealthyPlusModel.MedicalRepSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.MedicineSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationRecordSection.Prescription;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.MarketingCampaignSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using HealthyPlusModel.StaffSection;
using HealthyPlusModel.StockTransactionSection;
using HealthyPlusModel.StockTransactionSection.Invoice;
using HealthyPlusModel.StockTransactionSection.Sales;
using HealthyPlusModel.SupplierSection;
using HealthyPlusModel.TuningSection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClinicServer.Middlewares
{
    /// <summary>
    /// Keeps no state of its own; the maps it registers take effect once this profile is added to
    /// an AutoMapper configuration.
    /// </summary>
    public class MappingProfile : Profile
    {
        /// <summary>
        /// CreateMap&lt;A, B&gt;() maps A to B by member name, a trailing ReverseMap() also
        /// registers B to A, and ForMember calls placed after ReverseMap() configure only that
        /// reverse direction.
        /// </summary>
        public MappingProfile()
        {
            // User and clinic records convert both ways by name only, so a member renamed on one
            // side stays at its default in the other unless a ForMember rule is added here.
            CreateMap<ClinicUser, ClinicUserViewModel>().ReverseMap();
            CreateMap<Clinic, ClinicViewModel>().ReverseMap();
            // Refresh tokens arrive as RefreshTokenDto and are stored as ClinicUserRefreshToken;
            // the two types must keep matching member names for token fields to copy in either
            // direction.
            CreateMap<RefreshTokenDto, ClinicUserRefreshToken>().ReverseMap();
            CreateMap<ClinicBranchViewModel, ClinicBranch>().ReverseMap();
            CreateMap<ClinicUserPermissionViewModel, ClinicUserPermission>().ReverseMap();

            CreateMap<ClinicRoom, ClinicRoomViewModel>().ReverseMap();

            CreateMap<ClinicMoneyTransactionViewModel, ClinicMoneyTransaction>().ReverseMap();
            CreateMap<ClinicMoneyTransferViewModel, ClinicMoneyTransfer>().ReverseMap();

            CreateMap<ClinicUserConfigViewModel, ClinicUserConfig>().ReverseMap();

            // The view model and entity names put Balance and Operation in a different order; this
            // does not matter, because the pair is named explicitly here and only member names are
            // matched.
            CreateMap<ClinicBranchBalanceOperationViewModel, ClinicBranchOperationBalance>().ReverseMap();

            CreateMap<DeviceViewModel, Device>().ReverseMap();

            CreateMap<DeviceLaserViewModel, DeviceLaser>().ReverseMap();

            CreateMap<DeviceDailyLogViewModel, DeviceDailyLog>().ReverseMap();

            // Plain two-way map for doctor operation ratios; the entity-to-view-model direction of
            // this same pair is declared again further down with extra member rules.
            CreateMap<DoctorOperationRatioViewModel, DoctorOperationRatio>().ReverseMap();



            CreateMap<DoctorWorkingTimeViewModel, DoctorWorkingTime>().ReverseMap();


            //Medical Staff////////////////////////////////
            CreateMap<DoctorWorkingTimeExceptionViewModel, DoctorWorkingTimeException>().ReverseMap();

            CreateMap<DoctorOperationTimeViewModel, DoctorOperationTime>().ReverseMap();

            CreateMap<DoctorViewModel, Doctor>().ReverseMap();

            CreateMap<NurseViewModel, Nurse>().ReverseMap();

            CreateMap<StaffViewModel, Staff>().ReverseMap();
            // Staff ledger, pay period, summary and installment plan maps run one way only, from
            // entity to view model, so no configuration exists for turning these view models back
            // into entities.
            CreateMap<StaffLedgerEntry, StaffLedgerEntryViewModel>();
            CreateMap<StaffPayPeriod, StaffPayPeriodViewModel>();
            // The source and destination type names differ here (PayPeriodSummary versus
            // MonthSummary), so only members whose names match between the two types are copied.
            CreateMap<StaffPayPeriodSummary, StaffMonthSummaryViewModel>();
            CreateMap<StaffInstallmentPlan, StaffInstallmentPlanViewModel>();

            CreateMap<DoctorMoneyTransaction, DoctorMoneyTransactionViewModel>().ReverseMap();
            // SV_DoctorMoneyTransaction has its own two-way map, separate from the
            // DoctorMoneyTransaction pair above.
            CreateMap<SV_DoctorMoneyTransactionViewModel, SV_DoctorMoneyTransaction>().ReverseMap();


            ////Medical Rep///////////////////////////////
            CreateMap<PromotionalCompanyViewModel, PromotionalCompany>().ReverseMap();
            // Medical rep, visit settings, visit times and rep bookings all map both ways by name
            // with no extra rules.
            CreateMap<MedicalRepViewModel, MedicalRep>().ReverseMap();
            CreateMap<MedicalRepVisitSettingsViewModel, MedicalRepVisitSettings>().ReverseMap();
            CreateMap<DoctorRepVisitTimeViewModel, DoctorRepVisitTime>().ReverseMap();
            CreateMap<MedicalRepBookingViewModel, MedicalRepBooking>().ReverseMap();


            /////Drug//////////////////////////////////////
            CreateMap<DrugViewModel, Drug>().ReverseMap();
            CreateMap<DrugCategoryViewModel, DrugCategory>().ReverseMap();
            CreateMap<DrugCompanyViewModel, DrugCompany>().ReverseMap();
            CreateMap<DrugUnitViewModel, DrugUnit>().ReverseMap();
            CreateMap<UnitViewModel, Unit>().ReverseMap();

            CreateMap<ExpenseViewModel, Expense>().ReverseMap();
            CreateMap<ExpenseCategoryViewModel, ExpenseCategory>().ReverseMap();



            // Fills OPName and OPCategoryName from the Name of the related Operation and
            // OperationCategory. Convention alone would not fill them, because flattening looks
            // for names such as OperationName, so these names carry values only when those related
            // objects are present on the source.
            CreateMap<DoctorOperationRatio, DoctorOperationRatioViewModel>()
                .ForMember(dest => dest.OPName, opt => opt.MapFrom(src => src.Operation.Name))
                .ForMember(dest => dest.OPCategoryName, opt => opt.MapFrom(src => src.OperationCategory.Name));

            CreateMap<OperationCategoryViewModel, OperationCategory>().ReverseMap();
            CreateMap<OperationDrug, OperationDrugViewModel>().ReverseMap();

            // Operations and their categories and drugs map both ways by name, with no members
            // ignored.
            CreateMap<Operation, OperationViewModel>().ReverseMap();

            ////Loyalty/////////////////////////////////////////////////////
            CreateMap<LoyaltyOperationCategoryRate, LoyaltyOperationCategoryRateViewModel>().ReverseMap();


            /////Patient//////////////////////////
            CreateMap<ClinicModel.PatientSection.Lookup.SurnameViewModel, Surname>().ReverseMap();
            CreateMap<ClinicModel.PatientSection.Lookup.CompanyViewModel, Company>().ReverseMap();
            CreateMap<ClinicModel.PatientSection.Lookup.OccupationViewModel, Occupation>().ReverseMap();

            // Patient classification is likewise written with its full HealthyPlusModel namespace
            // to pin the entity type.
            CreateMap<HealthyPlusModel.PatientSection.Lookup.PatientClassification, PatientClassificationViewModel>().ReverseMap();

            // Patient bundles, their payments, consumption and item transfers map both ways;
            // nested collections with matching names are copied too, using these maps for the
            // element types.
            CreateMap<PatientBundle, PatientBundleViewModel>().ReverseMap();
            CreateMap<PatientBundlePaymentViewModel, PatientBundlePayment>().ReverseMap();
            CreateMap<PatientBundleConsumingViewModel, PatientBundleConsuming>().ReverseMap();
            CreateMap<PatientBundleItemTransferViewModel, PatientBundleItemTransfer>().ReverseMap();
            CreateMap<PatientBundleItemTransferConsumingViewModel, PatientBundleItemTransferConsuming>().ReverseMap();

            // Returned money packages and returned bundles convert both ways by name.
            CreateMap<ReturnedPatientMoneyPackageViewModel, ReturnedPatientMoneyPackage>().ReverseMap();
            CreateMap<ReturnedPatientBundleViewModel, ReturnedPatientBundle>().ReverseMap();

            CreateMap<PatientMoneyPackage, PatientMoneyPackageViewModel>().ReverseMap();

            // Patients map both ways with no ignored members, so navigation members that share a
            // name and a mapped type on both sides are copied as well.
            CreateMap<PatientViewModel, Patient>().ReverseMap();
            CreateMap<PatientFileViewModel, PatientFile>().ReverseMap();

            // Forward, CreatedName and ModifiedName take the Name of the related Created and
            // Modified users, or null when that user is absent. In reverse, the four navigation
            // members are ignored, so mapping a view model onto a note writes only its own fields
            // and leaves those references as they were on the destination.
            CreateMap<PatientNote, PatientNoteViewModel>()
                .ForMember(d => d.CreatedName, o => o.MapFrom(s => s.Created != null ? s.Created.Name : null))
                .ForMember(d => d.ModifiedName, o => o.MapFrom(s => s.Modified != null ? s.Modified.Name : null))
                .ReverseMap()
                .ForMember(d => d.Created, o => o.Ignore())
                .ForMember(d => d.Modified, o => o.Ignore())
                .ForMember(d => d.Clinic, o => o.Ignore())
                .ForMember(d => d.Patient, o => o.Ignore());


            // Reception notes follow the same rules as patient notes: author names are filled only
            // toward the view model, and Created, Modified, Clinic and Patient are not written
            // when mapping back to the entity.
            CreateMap<ReceptionNote, ReceptionNoteViewModel>()
                .ForMember(d => d.CreatedName, o => o.MapFrom(s => s.Created != null ? s.Created.Name : null))
                .ForMember(d => d.ModifiedName, o => o.MapFrom(s => s.Modified != null ? s.Modified.Name : null))
                .ReverseMap()
                .ForMember(d => d.Created, o => o.Ignore())
                .ForMember(d => d.Modified, o => o.Ignore())
                .ForMember(d => d.Clinic, o => o.Ignore())
                .ForMember(d => d.Patient, o => o.Ignore());

            CreateMap<PatientMoneyTransactionViewModel, PatientMoneyTransaction>().ReverseMap();

            // Visa type is written with its full HealthyPlusModel namespace so the intended entity
            // type is used.
            CreateMap<HealthyPlusModel.PatientSection.PatientVisaType, PatientVisaTypeViewModel>().ReverseMap();


            /////Supplier/////////////////////////////
            CreateMap<SupplierCompanyViewModel, SupplierCompany>().ReverseMap();
            CreateMap<SupplierViewModel, Supplier>().ReverseMap();
            CreateMap<SupplierMoneyTransactionViewModel, SupplierMoneyTransaction>().ReverseMap();
            CreateMap<SupplierBankCheckViewModel, SupplierBankCheck>().ReverseMap();


            // Clinic bank accounts and company money transactions are plain two-way maps.
            CreateMap<ClinicBankViewModel , ClinicBank>().ReverseMap();


            CreateMap<CompanyMoneyTransactionViewModel , CompanyMoneyTransaction>().ReverseMap();


            

            //////Tuning///////////////////////
            CreateMap<BloodTypeViewModel, BloodType>().ReverseMap();
            CreateMap<CountryViewModel, Country>().ReverseMap();
            CreateMap<HeardAboutUsViewModel, HeardAboutUs>().ReverseMap();
            CreateMap<StateViewModel, State>().ReverseMap();
            CreateMap<MaritalStatusViewModel, MaritalStatus>().ReverseMap();
            CreateMap<TownViewModel, Town>().ReverseMap();
            CreateMap<TownshipViewModel, Township>().ReverseMap();
            // IP info keeps the Model suffix on the view side rather than ViewModel; it is still a
            // plain two-way map.
            CreateMap<IPInfoModel, IPInfo>().ReverseMap();




            ////Operation Record
            CreateMap<OperationRecordDiscountReason, OperationRecordDiscountReasonViewModel>().ReverseMap();
            // Writing a view model into an OperationRecord leaves Company and
            // OperationRecordReceipts alone. Reading an entity sets PatientCompanyId from
            // Patient.CompanyId, so that value is filled only when the record's Patient is present
            // on the source.
            CreateMap<OperationRecordViewModel, OperationRecord>()
             .ForMember(dest => dest.Company, opt => opt.Ignore())
             .ForMember(dest => dest.OperationRecordReceipts, opt => opt.Ignore())
             .ReverseMap()
             .ForMember(dest => dest.PatientCompanyId, opt => opt.MapFrom(src => src.Patient.CompanyId ));
                          
            // Consumables on operation records and sales bills, operation record drugs, receipts
            // and returned receipts map both ways by name.
            CreateMap<OperationRecordConsumableViewModel, OperationRecordConsumable>().ReverseMap();
           
            CreateMap<SalesBillConsumableViewModel, SalesBillConsumable>().ReverseMap();
            CreateMap<OperationRecordDrugViewModel, OperationRecordDrug>().ReverseMap();
            CreateMap<OperationRecordReceiptViewModel, OperationRecordReceipt>().ReverseMap();
            CreateMap<ReturnedOperationRecordReceiptViewModel, ReturnedOperationRecordReceipt>().ReverseMap();
            // Follow-up message templates and scheduled messages convert both ways.
            CreateMap<OperationFollowUpMessageTemplateViewModel, OperationFollowUpMessageTemplate>().ReverseMap();
            CreateMap<OperationRecordScheduledMessageViewModel, OperationRecordScheduledMessage>().ReverseMap();
            // Prescription drugs, doses, prescriptions with their items, and prescription
            // templates with their items are all plain two-way maps.
            CreateMap<PrescriptionDrugViewModel, PrescriptionDrug>().ReverseMap();
            CreateMap<MedicineDoseViewModel, MedicineDose>().ReverseMap();
            CreateMap<OperationRecordPrescriptionViewModel, OperationRecordPrescription>().ReverseMap();
            CreateMap<OperationRecordPrescriptionItemViewModel, OperationRecordPrescriptionItem>().ReverseMap();
            CreateMap<PrescriptionTemplateViewModel, PrescriptionTemplate>().ReverseMap();
            CreateMap<PrescriptionTemplateItemViewModel, PrescriptionTemplateItem>().ReverseMap();
            //Sales

            CreateMap<SalesBill, SalesBillViewModel>()
                .ForMember(dest => dest.Patient, opt => opt.MapFrom(src => src.Patient.FullName))
                .ForMember(dest => dest.PatientCompanyId, opt => opt.MapFrom(src => src.Patient.CompanyId))
                .ForMember(dest => dest.FinalTotal, opt => opt.MapFrom(src =>(src.Total - src.Discount )));
                    

            // The reverse is declared separately so that no navigation member or child collection
            // is written. The view model's Patient holds a name rather than an entity, and the
            // items, receipts, consumables and returns stay as they were on the destination bill.
            CreateMap<SalesBillViewModel, SalesBill>()
            .ForMember(dest => dest.Patient, opt => opt.Ignore())
            .ForMember(dest => dest.Company, opt => opt.Ignore())
            .ForMember(dest => dest.Doctor, opt => opt.Ignore())
            .ForMember(dest => dest.ClinicStock, opt => opt.Ignore())
            .ForMember(dest => dest.ClinicBranch, opt => opt.Ignore())
            .ForMember(dest => dest.SalesBillItem, opt => opt.Ignore())
            .ForMember(dest => dest.SalesBillReceipt, opt => opt.Ignore())
            .ForMember(dest => dest.SalesBillConsumable, opt => opt.Ignore())
            .ForMember(dest => dest.ReturnedSalesBill, opt => opt.Ignore());

            // Sales bill items, returns with their items, and receipts have their own two-way
            // maps; the ignore rules above do not apply to them.
            CreateMap<SalesBillItem, SalesBillItemViewModel>().ReverseMap();
            CreateMap<ReturnedSalesBill, ReturnedSalesBillViewModel>().ReverseMap();
            CreateMap<ReturnedSalesBillItem, ReturnedSalesBillItemViewModel>().ReverseMap();
            CreateMap<SalesBillReceipt, SalesBillReceiptViewModel>().ReverseMap();

            //Invoice

            CreateMap<PurchaseInvoice,PurchaseInvoiceViewModel>().ReverseMap();
            CreateMap<PurchaseInvoiceItem, PurchaseInvoiceItemViewModel>().ReverseMap();
            CreateMap<ReturnedPurchaseInvoice,ReturnedPurchaseInvoiceViewModel>().ReverseMap();
            CreateMap<ReturnedPurchaseInvoiceItem, ReturnedPurchaseInvoiceItemViewModel>().ReverseMap();



            //Stock
            CreateMap<StockIncoming, StockIncomingViewModel>().ReverseMap();
            CreateMap<StockIncomingItem, StockIncomingItemViewModel>().ReverseMap();
            CreateMap<StockOutcoming, StockOutcomingViewModel>().ReverseMap();
            CreateMap<StockOutcomingItem, StockOutcomingItemViewModel>().ReverseMap();
            CreateMap<StockTransfer, StockTransferViewModel>().ReverseMap();
          
            CreateMap<StockTransferItem, StockTransferItemViewModel>().ReverseMap();
            CreateMap<StockDocumentClassification, StockDocumentClassificationViewModel>().ReverseMap();

            // Order requests with their items, and bookings with their statuses, are plain two-way
            // maps.
            CreateMap<OrderRequest , OrderRequestViewModel>().ReverseMap();
            CreateMap< OrderRequestItem , OrderRequestItemViewModel>().ReverseMap();

            CreateMap< Booking , BookingViewModel>().ReverseMap();
            CreateMap<BookingStatus , BookingStatusViewModel>().ReverseMap();



            //Bundle
            CreateMap<BundleViewModel, Bundle>().ReverseMap();
            CreateMap<BundleItem, BundleItemViewModel>().ReverseMap();


            ////Medical Operation
            /////Laser
            CreateMap<MP_LaserViewModel, MP_Laser>().ReverseMap();

            /////Cosmetic
            CreateMap<MP_CosmeticProcedureViewModel, MP_CosmeticProcedure>().ReverseMap();
            CreateMap<CosmeticProcedureFollowupViewModel, MP_CosmeticProcedureFollowup>().ReverseMap();

            ////Antenatal Care
            CreateMap<MP_AntenatalCarePageModel, MP_AntenatalCare>()
                .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
                .ForMember(dest => dest.MedicalOperationId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicBranchId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedId, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());
            // Reading an entity into the page model leaves MedicalOperation, Followup,
            // Followup_Deleted and PatientFiles at the page model's defaults; every other matching
            // member is copied.
            CreateMap<MP_AntenatalCare, MP_AntenatalCarePageModel>()
              .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
              .ForMember(dest => dest.Followup, opt => opt.Ignore())
              .ForMember(dest => dest.Followup_Deleted, opt => opt.Ignore())
              .ForMember(dest => dest.PatientFiles, opt => opt.Ignore());

            // Antenatal visits follow the same rule: operation link, ownership and audit members
            // are not written from the view model.
            CreateMap<MP_AntenatalCareVisitViewModel, MP_AntenatalCareVisit>()
                .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
                .ForMember(dest => dest.MedicalOperationId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicBranchId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedId, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());
            // The visit view model is filled from the entity by name with no ignored members.
            CreateMap<MP_AntenatalCareVisit, MP_AntenatalCareVisitViewModel>();

            ////Infertility

            CreateMap<MP_FollowUpInfertilityOperationViewModel, MP_FollowUpInfertilityOperation>().ReverseMap();

            CreateMap<MP_FollowUpInfertilityTransferTypeViewModel, MP_FollowUpInfertilityTransferType>().ReverseMap();
            CreateMap<MP_FollowUpInfertilityTechniqueViewModel, MP_FollowUpInfertilityTechnique>().ReverseMap();


            // The infertility follow-up page model writes into its entity without touching the
            // operation link, clinic, branch or audit members.
            CreateMap<MP_FollowUpInfertilityPageModel, MP_FollowUpInfertility>()
                .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
                .ForMember(dest => dest.MedicalOperationId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicBranchId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedId, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());
            // MedicalOperation, Followup, Followup_Deleted and PatientFiles on the page model are
            // not filled from the entity.
            CreateMap<MP_FollowUpInfertility, MP_FollowUpInfertilityPageModel>()
              .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
              .ForMember(dest => dest.Followup, opt => opt.Ignore())
              .ForMember(dest => dest.Followup_Deleted, opt => opt.Ignore())
              .ForMember(dest => dest.PatientFiles, opt => opt.Ignore());
            // Besides the usual ignored members, TechniqueIds is joined into a comma-separated
            // string: a list of 3, 7 and 12 becomes "3,7,12", and a null or empty list becomes
            // null.
            CreateMap<MP_FollowUpInfertilityVisitViewModel, MP_FollowUpInfertilityVisit>()
                .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
                .ForMember(dest => dest.MedicalOperationId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicBranchId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedId, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore())
                .ForMember(dest => dest.TechniqueIds, opt =>
                    opt.MapFrom(src =>
                    src.TechniqueIds != null && src.TechniqueIds.Count > 0
                        ? string.Join(",", src.TechniqueIds)
                        : null
                ));

            // Turns the stored string back into a list: null or "" gives an empty list, and "3,,7"
            // gives 3 and 7 because empty entries are dropped. A null list and an empty list
            // therefore both read back as empty. A non-numeric entry makes int.Parse throw
            // FormatException.
            CreateMap<MP_FollowUpInfertilityVisit, MP_FollowUpInfertilityVisitViewModel>()
                .ForMember(
                dest => dest.TechniqueIds,
                opt => opt.MapFrom(
                src => string.IsNullOrEmpty(src.TechniqueIds)
                ? new List<int>()
                : src.TechniqueIds
                    .Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(int.Parse)
                    .ToList()));

            // Infertility sheets use the same pair of rules as the follow-up page: ownership and
            // audit members are not written into the entity.
            CreateMap<MP_InfertilitySheetPageModel, MP_InfertilitySheet>()
                .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
                .ForMember(dest => dest.MedicalOperationId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicBranchId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedId, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());
            // Reading a sheet into its page model leaves the operation, follow-up lists and
            // patient files unset.
            CreateMap<MP_InfertilitySheet, MP_InfertilitySheetPageModel>()
              .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
              .ForMember(dest => dest.Followup, opt => opt.Ignore())
              .ForMember(dest => dest.Followup_Deleted, opt => opt.Ignore())
              .ForMember(dest => dest.PatientFiles, opt => opt.Ignore());

            // Folliculometry rows from the view model do not overwrite the operation link, clinic,
            // branch or audit members of the entity.
            CreateMap<MP_InfertilitySheetFolliculometryViewModel, MP_InfertilitySheetFolliculometry>()
                .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
                .ForMember(dest => dest.MedicalOperationId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicBranchId, opt => opt.Ignore())
                .ForMember(dest => dest.ClinicId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedId, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedDate, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedId, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedDate, opt => opt.Ignore());
            // The folliculometry entity is read into its view model by name, with nothing ignored.
            CreateMap<MP_InfertilitySheetFolliculometry, MP_InfertilitySheetFolliculometryViewModel>();


            // Medical operation types and medical operations convert both ways by name.
            CreateMap<MedicalOperationType, MedicalOperationTypeViewModel>().ReverseMap();
            CreateMap<MedicalOperation, MedicalOperationViewModel>().ReverseMap();
            // Diet history ignores only MedicalOperation and MedicalOperationId when written into
            // the entity, unlike the antenatal and infertility maps, which also skip clinic and
            // audit members.
            CreateMap<MP_DietHistoryViewModel, MP_DietHistory>()
                .ForMember(dest => dest.MedicalOperation, opt => opt.Ignore())
                .ForMember(dest => dest.MedicalOperationId, opt => opt.Ignore());
            // Diet history entities read back by name, and their follow-ups map both ways.
            CreateMap<MP_DietHistory, MP_DietHistoryViewModel>();
            CreateMap<MP_DietHistoryFollowupViewModel, MP_DietHistoryFollowup>().ReverseMap();
            // Body zones go only from entity to view model; injection marks map both ways.
            CreateMap<BodyZone, BodyZoneViewModel>();
            CreateMap<PatientInjectionMarkViewModel, PatientInjectionMark>().ReverseMap();
            // SMS senders and patient app banners convert both ways, while clinic ratings are read
            // into view models only.
            CreateMap<ClinicSmmSender, ClinicSmmSenderViewModel>().ReverseMap();
            CreateMap<ClinicRating, ClinicRatingViewModel>();
            // Campaigns are read into view models, and created from a launch model in the other
            // direction; these two are separate one-way maps, not a ReverseMap pair.
            CreateMap<MarketingCampaign, MarketingCampaignViewModel>();
            CreateMap<MarketingCampaignLaunchModel, MarketingCampaign>();
            // Campaign messages go only from entity to view model.
            CreateMap<MarketingCampaignMessage, MarketingCampaignMessageViewModel>();
            CreateMap<PatientAppBanner, PatientAppBannerViewModel>().ReverseMap();


        }
    }
}
