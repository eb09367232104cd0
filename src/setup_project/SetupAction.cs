/*
 * Enum with three members; Install comes first, so it is the default value zero.
 */
namespace SetupBootstrapper;

internal enum SetupAction
{
    Install,
    Update,
    Uninstall
}
