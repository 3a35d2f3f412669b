namespace DraleTecCommonHelper.DraleTecFile.Services
{
    public interface IAwsService { }
    public interface IAzureService { }
    public interface IGoogleDriveService { }
    public class AwsService : IAwsService { }
    public class AzureService : IAzureService { }
    public class GoogleDriveService : IGoogleDriveService { }
}
