/*
 * Declares a check that reports pass or fail, plus a message.
 */
namespace ElvaVio.OfficeConnect.Reporting.Common
{
    public interface IValidator
    {
        bool Validate();
        string Message { get; }
    }
}
