/// <summary>
/// Client id and hashing key used to log in; replaced and saved after an account merge.
/// </summary>
public class UserAuthData
{
    public byte[] key = null;
    public uint client_id = uint.MinValue;
}
