/*
 * Enum with two members; Full comes first, so it is the default value zero.
 */
namespace SetupBootstrapper;

internal enum SetupInstallMode
{
    Full,
    ClientOnly
}
