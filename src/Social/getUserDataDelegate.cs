/*
 * Receives the social network user data once it has been fetched.
 */
namespace Social
{
    public delegate void getUserDataDelegate(SocialNetworkUserData userData);
}
