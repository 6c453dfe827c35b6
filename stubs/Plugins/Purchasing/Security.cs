// Stand-in for Unity IAP's receipt validation (namespace UnityEngine.Purchasing.Security) and the
// obfuscated store keys it generates (GooglePlayTangle, AppleTangle), written from src/Purchaser.cs and
// Unity's docs. The tangles hold no keys (empty data) and the validator refuses every receipt.
using System;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt { }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException() { }

        public IAPSecurityException(string message) : base(message) { }
    }

    public class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        /// <summary>Refuses every receipt: there are no store keys to check it against.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("No store keys: the receipt cannot be validated.");
        }
    }
}
