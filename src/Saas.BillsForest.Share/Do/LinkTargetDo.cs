/*
 * A bill to record in the forest, with the bills it was made from.
 */
using System.Collections.Generic;

namespace Saas.BillsForest.Share.Do
{
    public class LinkTargetDo : LinkNode
    {
        /// <summary>
        /// 上游单据
        /// </summary>
        public virtual List<LinkNode> PrevNodes { get; set; } = new List<LinkNode>();
    }
}
