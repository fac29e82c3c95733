/*
 * Tells a newly registered user whether the account can sign in now.
 */
namespace WeOnlineApp.Authorization.Accounts.Dto
{
    public class RegisterOutput
    {
        public bool CanLogin { get; set; }
    }
}
