/*
 * Manages a clinic's doctors and their login accounts. Besides the base CRUD it bulk-inserts
 * doctors, and it pages and exports them through one shared Filter. It also sets, changes or
 * clears the user name and password hash kept on the doctor row. The login methods load the doctor
 * with Find for the clinic and return false when it is missing or doesn't fit the request.
 */
using AutoMapper;
using ClinicModel.MedicalStaffSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalStaffSection
{
    public interface IDoctorService : IBaseBusinessService<Doctor, DoctorViewModel>
    {
        Task<List<DoctorViewModel>> InsertList(List<DoctorViewModel> list, int clinicId, string clinicUserId);
        Task<SearchResponseViewModel> Search(DoctorSearchModel model, int clinicId, string clinicUserId);
        Task<bool> SetLoginCreditional(SetDoctorLoginCreditional model, int clinicId, string clinicUserId);
        Task<bool> ToggelDoctorToShowPatientNumber(int doctorId, int clinicId, string clinicUserId);
        Task<bool> ChangePassword(ChangeDoctorLoginCreditional model, int clinicId, string clinicUserId);
        Task<bool> DeleteDoctorUser(int doctorId, int clinicId, string clinicUserId);
        Task<List<DoctorViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId);
        Task<string> ExportDoctorsLoginCredentials(DoctorSearchModel model, int clinicId, string clinicUserId, string lang);
    }

    public class DoctorService(ClinicDbContext db, IMapper mapper, IFileHelper fileHelper) : BaseBusinessService<Doctor, DoctorViewModel>(db, mapper), IDoctorService
    {
        public async Task<List<DoctorViewModel>> InsertList(List<DoctorViewModel> list, int clinicId, string clinicUserId)
        {
            var doctors = mapper.Map<List<Doctor>>(list);
            // Every doctor is stamped with the caller's clinic, whatever the models carry. All are
            // saved in one SaveChanges, so one failing row keeps the whole batch out.
            doctors.ForEach(d => d.ClinicId = clinicId);
            db.AddRange(doctors);
            await db.SaveChangesAsync();
            return mapper.Map<List<DoctorViewModel>>(doctors);
        }

        private IQueryable<Doctor> Filter(DoctorSearchModel model, int clinicId)
        {
            // Name and Mobile are substring filters that are skipped when null. Ordering by
            // DoctorId gives paging and export the same order.
            return Query(clinicId).Where(d => (model.Name == null || d.Name.Contains(model.Name)) && (model.Mobile == null || d.Mobile.Contains(model.Mobile)))
                .OrderBy(d => d.DoctorId);
        }

        public Task<SearchResponseViewModel> Search(DoctorSearchModel model, int clinicId, string clinicUserId)
        {
            return Page(Filter(model, clinicId), model);
        }

        public async Task<bool> SetLoginCreditional(SetDoctorLoginCreditional model, int clinicId, string clinicUserId)
        {
            var doctor = await Find(model.DoctorId, clinicId);
            // Both user name and password are required, and the user name may not belong to any
            // other doctor. This check reads every Doctor row, not only this clinic's.
            if (doctor == null || string.IsNullOrEmpty(model.UserName) || string.IsNullOrEmpty(model.Password)
                || await db.Set<Doctor>().AnyAsync(d => d.UserName == model.UserName && d.DoctorId != doctor.DoctorId))
                return false;
            doctor.UserName = model.UserName;
            // Only the PasswordHasher hash is stored, and calling this again replaces both the
            // user name and the hash.
            doctor.PasswordHash = new PasswordHasher<Doctor>().HashPassword(doctor, model.Password);
            await db.SaveChangesAsync();
            return true;
        }

        public async Task<bool> ToggelDoctorToShowPatientNumber(int doctorId, int clinicId, string clinicUserId)
        {
            var doctor = await Find(doctorId, clinicId);
            if (doctor == null)
                return false;
            // Flips the flag, so two calls restore the original value.
            doctor.ShowPatientNumber = !doctor.ShowPatientNumber;
            await db.SaveChangesAsync();
            return true;
        }

        public async Task<bool> ChangePassword(ChangeDoctorLoginCreditional model, int clinicId, string clinicUserId)
        {
            var doctor = await Find(model.DoctorId, clinicId);
            // A password can only be changed for a doctor who already has a user name.
            if (doctor?.UserName == null || string.IsNullOrEmpty(model.Password))
                return false;
            doctor.PasswordHash = new PasswordHasher<Doctor>().HashPassword(doctor, model.Password);
            await db.SaveChangesAsync();
            return true;
        }

        public async Task<bool> DeleteDoctorUser(int doctorId, int clinicId, string clinicUserId)
        {
            var doctor = await Find(doctorId, clinicId);
            if (doctor?.UserName == null)
                return false;
            // Clearing both fields removes the login. A doctor without a user name returns false,
            // so a second call fails.
            doctor.UserName = null;
            doctor.PasswordHash = null;
            await db.SaveChangesAsync();
            return true;
        }

        public async Task<List<DoctorViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId)
        {
            // An includeIds value that Ids rejects makes the whole call return null.
            var ids = Ids(includeIds);
            if (ids == null)
                return null;
            return mapper.Map<List<DoctorViewModel>>(await Query(clinicId)
                .Where(d => (term != null && d.Name.Contains(term)) || ids.Contains(d.DoctorId)).ToListAsync());
        }

        public async Task<string> ExportDoctorsLoginCredentials(DoctorSearchModel model, int clinicId, string clinicUserId, string lang)
        {
            // Uses the same filters and order as Search but without paging, so every matching
            // doctor is written.
            var doctors = await Filter(model, clinicId).ToListAsync();
            // Headers are Arabic when lang is "ar" and English for any other value. The columns
            // are name, mobile and user name, which is null for doctors without a login.
            var headers = lang == "ar" ? new[] { "الاسم", "الموبايل", "اسم المستخدم" } : new[] { "Name", "Mobile", "User name" };
            return await fileHelper.WriteReport("DoctorsLoginCredentials.xls", headers, doctors.Select(d => new object[] { d.Name, d.Mobile, d.UserName }));
        }
    }
}
