/*
 * Multidrop bus settings: an enable flag and the device address.
 */
namespace Raylib.Multidrop.model {
    public interface IMultidrop {
        bool MultidropEnabled { get; set; }
        int MultidropAddress { get; set; }
    }
}
