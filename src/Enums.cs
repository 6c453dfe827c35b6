using UnityEngine;
using LitJson;

#region GETTER_SETTER_KEYS
/// <summary>
/// Byte keys for encryption parameters. Mode is 0, Secret1 is 1, Secret2 is 2.
/// </summary>
public static class EncryptionDataParameters
{
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
}

public enum EncryptionMode
{
    /// <summary>
    /// Explicit values 0 and 10. Keep them if they are ever sent as numbers.
    /// </summary>
    PayloadEncryption = 0,
    DatagramEncryption = 10
}
#endregion
