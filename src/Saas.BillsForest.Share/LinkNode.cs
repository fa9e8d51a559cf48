/*
 * Identifies one bill by its id string and its bill name.
 */
namespace Saas.BillsForest.Share
{
    public class LinkNode
    {
        public virtual string BillId { get; set; }

        public virtual string BillName { get; set; }
    }
}
