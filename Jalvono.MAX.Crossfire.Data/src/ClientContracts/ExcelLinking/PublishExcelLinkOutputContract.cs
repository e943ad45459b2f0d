/*
 * Result of publishing an Excel link: a success flag and an error message.
 */
namespace Jalvono.MAX.Crossfire.Data.ClientContracts.ExcelLinking
{
    public class PublishExcelLinkOutputContract
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }
}
