/*
 * Declares seven empty service interfaces for the tuning section and one empty class for each. The
 * types carry no members, so they hold no behaviour.
 */
namespace ClinicService.TuningSection
{
    public interface IBloodTypeService { }
    public interface ICountryService { }
    public interface IHeardAboutUsService { }
    public interface IMaritalStatusService { }
    public interface IStateService { }
    public interface ITownService { }
    public interface ITownshipService { }
    public class BloodTypeService : IBloodTypeService { }
    public class CountryService : ICountryService { }
    public class HeardAboutUsService : IHeardAboutUsService { }
    public class MaritalStatusService : IMaritalStatusService { }
    public class StateService : IStateService { }
    public class TownService : ITownService { }
    public class TownshipService : ITownshipService { }
}
