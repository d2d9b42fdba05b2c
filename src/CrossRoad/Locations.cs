/*
 * Three location values. GameScene makes one water texture and one popup entry for each.
 */
namespace CrossRoad
{
    public enum Locations
    {
        America,
        Europe,
        Asia
    }
}
