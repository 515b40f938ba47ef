/*
 * Two license kinds, Universal and Additional, with implicit values 0 and 1.
 */
namespace Pulsar.Complex.Licensing.Database.Model.Keys
{
    public enum LicenseType
    {
        Universal,
        Additional
    }
}
