/*
 * Names install sources; Unknown is first and so the default value.
 */
namespace EvroLin.Core;

public enum InstallSource
{
    Unknown,
    Folder,
    Zip,
    Git,
    Catalog,
    Bundled,
}
