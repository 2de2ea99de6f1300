/*
 * Jogs up or down at the set Speed or at a given speed, or returns to zero; EJog gives the jog
 * direction.
 */
using TypedUnits;

namespace RALMEFEN.Devices
{
    public interface IExtensionOperation
    {
        void ReturnToZero();

        void Jog(EJog direction);

        void Jog(EJog direction, Amount speed);

        Amount Speed { get; set; }
    }

    public enum EJog
    {
        Up,
        Down
    }
}
