namespace ZenriTor.Crypto
{
    /// <summary>
    /// The BouncyCastle hex encoder, as this project's IEncoder.
    /// </summary>
    public class HexEncoder : Org.BouncyCastle.Utilities.Encoders.HexEncoder, IEncoder
    {
    }
}
