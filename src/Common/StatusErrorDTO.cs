/*
 * Says whether a status call failed and why.
 */
namespace Dortanex.Mobile.Common
{
    public class StatusErrorDTO
    {
        public bool HasError;
        public string ErrorMessage;
    }
}
