/*
 * Supplies generated names for adding, for cloning from a base name, and for renaming.
 */
namespace BelneLia.TorroRex.GridControls.Panel
{
    public interface INameProvider
    {
        string GenerateNewNameForAdding(); 
        string GenereteNewNameForCloning(string baseName);
        string GenerateNewNameForRenaming(string nameToChange);
    }
}
