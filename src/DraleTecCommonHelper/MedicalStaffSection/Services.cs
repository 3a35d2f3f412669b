/*
 * Empty helper contracts and implementations for doctors, doctor operation times and doctor
 * working times; none declares a member.
 */
namespace DraleTecCommonHelper.MedicalStaffSection
{
    public interface IDoctorCommonHelper { }
    public interface IDoctorOperationTimeCommonHelper { }
    public interface IDoctorWorkingTimeCommonHelper { }
    public class DoctorCommonHelper : IDoctorCommonHelper { }
    public class DoctorOperationTimeCommonHelper : IDoctorOperationTimeCommonHelper { }
    public class DoctorWorkingTimeCommonHelper : IDoctorWorkingTimeCommonHelper { }
}
