/*
 * Declares the two calls for adding and removing vehicles.
 */
namespace CrossRoad
{
    public interface ICarController
    {
        void AddCar(Vehicle car);
        void RemoveCar(Vehicle car);
    }
}
