/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Dortanex.Mobile.Services
{
    public class async
    {
        public async(){}
    }
}
