/*
 * Receives a failed user data request as a message, a type and a numeric code.
 */
namespace Social
{
    public delegate void getUserDataErrorDelegate(string message, string type, int code);
}
