/*
 * A social network a platform can link to.
 */
namespace WelbeRex.Core.Infrastructure.Domain.SocialServices
{
    public class SocialService
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string LogoURL { get; set; }
    }
}
