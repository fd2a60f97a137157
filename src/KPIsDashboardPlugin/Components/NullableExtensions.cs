/*
 * Adds OrZero, which maps a null double? to 0.0 via GetValueOrDefault.
 */
namespace KPIsDashboardPlugin.Components
{
    public static class NullableExtensions
    {
        public static double OrZero(this double? value) => value.GetValueOrDefault();
    }
}
