/*
 * Holds one compile-time string constant that summarizes hardening advice for licensing: token
 * signing, secret storage, strong naming and protection of the licensing API.
 */
namespace VelmeBex.Licensing
{
    public static class SecurityRecommendations
    {
        public const string Summary =
            "Use ConfuserEx or Dotfuscator for IL obfuscation, switch JWT signing to RS256 with an embedded " +
            "public key, store secrets in Azure Key Vault or a build-time secret injection pipeline, enable " +
            "assembly strong naming, and combine DPAPI storage with certificate pinning for the licensing API.";
    }
}
