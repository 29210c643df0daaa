namespace ZenriTor.Crypto
{
    /// <summary>
    /// The BouncyCastle MD5 digest, as this project's IDigest.
    /// </summary>
    public class MD5Digest : Org.BouncyCastle.Crypto.Digests.MD5Digest, IDigest
    {
    }
}
