/*
 * Declares eight classes in the tuning namespace; each has an empty body, so none holds data or
 * behaviour.
 */
namespace HealthyPlusModel.TuningSection
{
    public class BloodType { }
    public class Country { }
    public class HeardAboutUs { }
    public class IPInfo { }
    public class MaritalStatus { }
    public class State { }
    public class Town { }
    public class Township { }
}
