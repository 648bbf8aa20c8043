/*
 * Supplies a target path as a string through one method.
 */
namespace Raylib.Multidrop.model {
    public interface ITargetPath {
        string GetTargetPath();
    }
}
