namespace HealthyPlusCore.Enums
{
    public enum DeviceDailyLogReadingTypeEnum { Opening, Closing }
    public enum ClinicConfigTypeEnum { General }
    public enum FileStorageProviderEnum { Azure, AWS, GoogleDrive, AmazonWebServices = AWS }
}
