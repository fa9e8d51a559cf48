using Mirero.Saas.BillsForest.Share;
using Saas.BillsForest.Domain;
using Saas.BillsForest.Repositories;
using Saas.BillsForest.Share;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Saas.BillsForest
{
    /// <summary>
    /// Queries the links between bills. Every lookup names one bill by the billId and billName
    /// pair. Prev and Next return flat lists of LinkNode, while the tree methods return
    /// LinkNodeTree structures: the child direction yields a single root, and the parent direction
    /// and the whole forest yield lists. The GetFullBillOf methods turn link nodes into records
    /// carrying BillDate and BillNo, and the forest and tree variants return BillFullLinkNodeTree
    /// nodes.
    /// </summary>
    public interface IBillRelationForest
    {
        /// <summary>
        /// 获取单据的所有上游节点
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        Task<List<LinkNode>> GetBillLinkPrevAsync(string billId, string billName);

        /// <summary>
        /// 获取单据的所有下游节点
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        Task<List<LinkNode>> GetBillLinkNextAsync(string billId, string billName);

        /// <summary>
        /// 返回完成的流程节点
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        Task<List<FlowLinkTarget>> GetBillAboutTargetAsync(string billId, string billName);

        /// <summary>
        /// 获取当前单据相关联的树结构节点
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        Task<List<LinkNodeTree>> GetBillForestAsync(string billId, string billName);

        /// <summary>
        /// 获取子节点树
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        Task<LinkNodeTree> GetBillChildTreeAsync(string billId, string billName);

        /// <summary>
        /// 获取父节点树
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        Task<List<LinkNodeTree>> GetBillParentTreeAsync(string billId, string billName);

        /// <summary>
        /// 获取单据的完整信息
        /// </summary>
        /// <param name="linkNodes"></param>
        /// <returns></returns>
        Task<List<BillFullApproveWithBillNo>> GetFullBillOfLinkNodeAsync(List<LinkNode> linkNodes);

        /// <summary>
        /// 获取单据岁完成信息
        /// </summary>
        /// <param name="linkNode"></param>
        /// <returns></returns>
        Task<BillFullApproveWithBillNo> GetFullBillOfLinkNodeAsync(LinkNode linkNode);

        /// <summary>
        /// 获取单据岁完成信息
        /// </summary>
        /// <param name="linkNodeTrees"></param>
        /// <returns></returns>
        Task<List<BillFullLinkNodeTree>> GetFullBillOfLinkForestAsync(List<LinkNodeTree> linkNodeTrees);

        /// <summary>
        /// 获取单据岁完成信息
        /// </summary>
        /// <param name="linkNodeTree"></param>
        /// <returns></returns>
        Task<BillFullLinkNodeTree> GetFullBillOfLinkNodeTreeAsync(LinkNodeTree linkNodeTree);
    }
}
