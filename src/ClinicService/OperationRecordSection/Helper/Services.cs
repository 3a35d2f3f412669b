namespace ClinicService.OperationRecordSection.Helper
{
    public interface IOperationRecordEditHelper { }
    public interface IOperationRecordInsertHelper { }
    public interface IOperationRecordSearchHelper { }
    public class OperationRecordEditHelper : IOperationRecordEditHelper { }
    public class OperationRecordInsertHelper : IOperationRecordInsertHelper { }
    public class OperationRecordSearchHelper : IOperationRecordSearchHelper { }
}
