/*
 * Tree node that carries a bill's full approval data plus its date and number. AddChild links
 * parent and child both ways, and Parent is left out of JSON, so serializing a tree does not loop
 * back upward.
 */
using Newtonsoft.Json;
using Saas.BillsForest.Share;
using System.Collections.Generic;

namespace Mirero.Saas.BillsForest.Share
{
    /// <summary>
    /// 单据关联对象
    /// </summary>
    public class BillFullLinkNodeTree : BillFullApproveWithBillNo
    {
        /// <summary>
        /// 添加子节点
        /// </summary>
        /// <param name="node"></param>
        public virtual void AddChild(BillFullLinkNodeTree node)
        {
            node.Parent = this;
            Child.Add(node);
        }

        /// <summary>
        /// 父节点
        /// </summary>
        [JsonIgnore]
        public virtual BillFullLinkNodeTree Parent { get; set; }

        /// <summary>
        /// 子节点
        /// </summary>
        public virtual List<BillFullLinkNodeTree> Child { get; set; } = new List<BillFullLinkNodeTree>();
    }
}
