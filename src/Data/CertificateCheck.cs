namespace DrariDor.Data;

/// <summary>
/// Result of a certificate lookup: either the certificate that was found,
/// or a message explaining why none was.
/// </summary>
public abstract record CertificateCheck
{
    /// <summary>
    /// Each lookup yields exactly one case: Found holds the certificate, NotFound the message.
    /// </summary>
    public sealed record Found(Certificate Certificate) : CertificateCheck;
    public sealed record NotFound(string Message) : CertificateCheck;
}
