/*
 * Declares an empty account type with only a parameterless constructor.
 */
namespace obvorio
{
    public class AppleAccount
    {
        public AppleAccount()
        {
        }
    }
}
