namespace DraleTecCommonHelper
{
    public interface IMessageHelper { }
    public class MessageHelper : IMessageHelper { }
}
