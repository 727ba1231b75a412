/*
 * Three named API environments; Dev, member zero, is the default value.
 */
namespace KhmerAdventure.Core
{
    public enum ApiEnvironment
    {
        Dev,
        Staging,
        Production
    }
}
