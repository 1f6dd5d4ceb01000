/*
 * Computes an X25519 shared secret from one side's private key and the other side's public key.
 */
using Org.BouncyCastle.Math.EC.Rfc7748;

namespace DataRecovery.iCloud.Decryption
{
    /// <summary>
    /// Curve25519 key agreement (X25519), over BouncyCastle.
    /// </summary>
    public static class Curve25519
    {
        public static byte[] GetSharedSecret(byte[] privateKey, byte[] publicKey)
        {
            // X25519.PointSize is 32 bytes; both keys are read from offset 0.
            byte[] secret = new byte[X25519.PointSize];
            X25519.ScalarMult(privateKey, 0, publicKey, 0, secret, 0);
            return secret;
        }
    }
}
