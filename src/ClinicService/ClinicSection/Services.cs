/*
 * Declares the clinic section's service types. The bank service gets the full business-service
 * base over the clinic database, while the branch, locker, room, clinic and stock interfaces and
 * classes declare no members.
 */
using AutoMapper;
using ClinicModel.ClinicSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;

namespace ClinicService.ClinicSection
{
    public interface IClinicBankService : IBaseBusinessService<ClinicBank, ClinicBankViewModel>
    {
    }
    /// <summary>
    /// These interfaces carry no members, so resolving them gives nothing to call.
    /// </summary>
    public interface IClinicBranchService { }
    public interface IClinicLockerService { }
    public interface IClinicRoomService { }
    public interface IClinicService { }
    public interface IClinicStockService { }
    public class ClinicBankService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<ClinicBank, ClinicBankViewModel>(db, mapper), IClinicBankService
    {
    }
    public class ClinicBranchService : IClinicBranchService { }
    public class ClinicLockerService : IClinicLockerService { }
    public class ClinicRoomService : IClinicRoomService { }
    public class ClinicService : IClinicService { }
    public class ClinicStockService : IClinicStockService { }
}
