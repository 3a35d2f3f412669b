/*
 * Keeps each doctor's weekly windows for medical rep visits and the set of doctors who accept such
 * visits. Each write first checks through DoctorInClinic that the doctor belongs to the clinic,
 * and returns null or false otherwise. Windows are stored in DoctorRepVisitTime and acceptance in
 * RepVisitDoctor rows. Doctors combines the two into one view per doctor.
 */
using AutoMapper;
using ClinicModel.MedicalRepSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.MedicalRepSection;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.MedicalRepSection
{
    public interface IDoctorRepVisitTimeService : IBaseBusinessService<DoctorRepVisitTime, DoctorRepVisitTimeViewModel>
    {
        Task<List<DoctorRepVisitTimeViewModel>> GetByDoctor(int doctorId, int clinicId, string clinicUserId);
        Task<bool> SaveDoctorTimes(int doctorId, List<DoctorRepVisitTimeViewModel> times, int clinicId, string clinicUserId);
        Task<List<RepVisitDoctorViewModel>> GetDoctorsForSettings(int clinicId, string clinicUserId);
        Task<bool> ToggleDoctorAcceptsRepVisits(int doctorId, bool accepts, int clinicId, string clinicUserId);
        Task<List<RepVisitDoctorViewModel>> GetDoctorsAcceptingVisits(int clinicId, string clinicUserId);
    }

    public class DoctorRepVisitTimeService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<DoctorRepVisitTime, DoctorRepVisitTimeViewModel>(db, mapper), IDoctorRepVisitTimeService
    {
        /// <summary>
        /// Returns null without writing when the doctor is not in the clinic; Edit does the same.
        /// </summary>
        public override async Task<DoctorRepVisitTimeViewModel> Insert(DoctorRepVisitTimeViewModel model, int clinicId, string clinicUserId) =>
            await DoctorInClinic(model.DoctorId, clinicId) ? await base.Insert(model, clinicId, clinicUserId) : null;

        public override async Task<DoctorRepVisitTimeViewModel> Edit(DoctorRepVisitTimeViewModel model, int clinicId, string clinicUserId) =>
            await DoctorInClinic(model.DoctorId, clinicId) ? await base.Edit(model, clinicId, clinicUserId) : null;

        public async Task<List<DoctorRepVisitTimeViewModel>> GetByDoctor(int doctorId, int clinicId, string clinicUserId) =>
            mapper.Map<List<DoctorRepVisitTimeViewModel>>(await Times(clinicId, [doctorId]));

        /// <summary>
        /// Replaces the doctor's whole schedule. Existing rows are removed and each incoming time
        /// is added in one SaveChanges, so an empty list clears the schedule and a failed save
        /// keeps the old rows.
        /// </summary>
        public async Task<bool> SaveDoctorTimes(int doctorId, List<DoctorRepVisitTimeViewModel> times, int clinicId, string clinicUserId)
        {
            if (!await DoctorInClinic(doctorId, clinicId))
                return false;
            db.RemoveRange(await Query(clinicId).Where(t => t.DoctorId == doctorId).ToListAsync());
            foreach (var time in times)
            {
                var entity = mapper.Map<DoctorRepVisitTime>(time);
                // The key is reset so every row is inserted as new. Doctor and clinic come from
                // the parameters, not the request body.
                entity.DoctorRepVisitTimeId = 0;
                entity.DoctorId = doctorId;
                entity.ClinicId = clinicId;
                db.Add(entity);
            }
            await db.SaveChangesAsync();
            return true;
        }

        public Task<List<RepVisitDoctorViewModel>> GetDoctorsForSettings(int clinicId, string clinicUserId) => Doctors(clinicId, false);

        /// <summary>
        /// Turning on adds a row only when the doctor has none, so repeated calls add no
        /// duplicates. Turning off removes every row for the doctor. The save runs and true is
        /// returned even when nothing changed.
        /// </summary>
        public async Task<bool> ToggleDoctorAcceptsRepVisits(int doctorId, bool accepts, int clinicId, string clinicUserId)
        {
            if (!await DoctorInClinic(doctorId, clinicId))
                return false;
            var rows = await db.Set<RepVisitDoctor>().Where(d => d.DoctorId == doctorId).ToListAsync();
            if (accepts && rows.Count == 0)
                db.Add(new RepVisitDoctor { DoctorId = doctorId, ClinicId = clinicId });
            if (!accepts)
                db.RemoveRange(rows);
            await db.SaveChangesAsync();
            return true;
        }

        public Task<List<RepVisitDoctorViewModel>> GetDoctorsAcceptingVisits(int clinicId, string clinicUserId) => Doctors(clinicId, true);

        /// <summary>
        /// Ordered by weekday, then by start time.
        /// </summary>
        private Task<List<DoctorRepVisitTime>> Times(int clinicId, List<int> doctorIds) =>
            Query(clinicId).Where(t => doctorIds.Contains(t.DoctorId)).OrderBy(t => t.DayOfWeek).ThenBy(t => t.StartTime).ToListAsync();

        /// <summary>
        /// accepting stays an unexecuted query that is built into the doctor query, so filtering
        /// and the AcceptsRepVisits flag are resolved in SQL. Times for all listed doctors are then
        /// loaded in one query and split per doctor in memory.
        /// </summary>
        private async Task<List<RepVisitDoctorViewModel>> Doctors(int clinicId, bool acceptingOnly)
        {
            var accepting = db.Set<RepVisitDoctor>().Select(d => d.DoctorId);
            var doctors = await db.Set<Doctor>().Where(d => d.ClinicId == clinicId && (!acceptingOnly || accepting.Contains(d.DoctorId)))
                .OrderBy(d => d.Name)
                .Select(d => new RepVisitDoctorViewModel { DoctorId = d.DoctorId, Name = d.Name, AcceptsRepVisits = accepting.Contains(d.DoctorId) })
                .ToListAsync();
            var times = mapper.Map<List<DoctorRepVisitTimeViewModel>>(await Times(clinicId, doctors.Select(d => d.DoctorId).ToList()));
            doctors.ForEach(d => d.Times = times.Where(t => t.DoctorId == d.DoctorId).ToList());
            return doctors;
        }

        private Task<bool> DoctorInClinic(int doctorId, int clinicId) => db.Set<Doctor>().AnyAsync(d => d.DoctorId == doctorId && d.ClinicId == clinicId);
    }
}
