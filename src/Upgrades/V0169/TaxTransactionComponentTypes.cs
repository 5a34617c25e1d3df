/*
 * Lists tax transaction component kinds with explicit integer codes 1 to 6, visible only inside
 * this assembly.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0169
{
    internal enum TaxTransactionComponentTypes
    {
        TaxTransactionComponent = 1,
        ClaimableComponent = 2,
        WithheldComponent = 3,
        ExpensedComponent = 4,
        PostEventComponent = 5,
        NonPostableComponent = 6
    }
}
