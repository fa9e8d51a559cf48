/*
 * Marker interface; it adds nothing to IApproved's State.
 */
using Saas.Auditing;

namespace Saas.BillsForest.Share
{
    public interface IBillApproved : IApproved
    {
    }
}
