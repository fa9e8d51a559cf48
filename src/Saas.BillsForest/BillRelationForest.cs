/*
 * Reads the relation links around one bill and shapes them into flat lists, chains or trees, then
 * loads full bill records for those nodes. Every query method builds a LinkNode from the id and
 * name, asks the forest repository for all relation links that touch it, and hands the result to a
 * BillForestHelp routine. The full-record methods resolve each bill name to its table through the
 * bill-information service and read the row by id, throwing when the name is unknown. Tree loading
 * walks the node tree depth first, so its output mirrors the input shape.
 */
using Abp.Dependency;
using Mirero.Saas.BillsForest.Share;
using Saas.Auditing;
using Saas.BillsForest.Domain;
using Saas.BillsForest.Repositories;
using Saas.BillsForest.Share;
using Saas.BillsForest.Share.Do;
using Saas.BillsForest.Share.Dto;
using Saas.BillsForest.Share.Help;
using Saas.Dapper.Entities;
using Saas.InnerData;
using Saas.InnerData.BillInformation;
using Saas.Share;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Saas.BillsForest
{
    /// <summary>
    /// Registered by convention as a transient service; members are virtual and fields protected so
    /// LinkTargetRelationForest can build on them.
    /// </summary>
    public class BillRelationForest : IBillRelationForest, ITransientDependency
    {
        protected readonly IBillEntityRepository _billEntityRepository;
        protected readonly IBillForestRepository _billForestRepository;
        protected readonly IBillInformation _billInformation;

        public BillRelationForest(
            IBillForestRepository billForestRepository,
            IBillInformation billInformation,
            IBillEntityRepository billEntityRepository)
        {
            _billForestRepository = billForestRepository;
            _billInformation = billInformation;
            _billEntityRepository = billEntityRepository;
        }

        /// <summary>
        /// 获取上游节点
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        public virtual async Task<List<LinkNode>> GetBillLinkPrevAsync(string billId, string billName)
        {
            var node = new LinkNode { BillName = billName, BillId = billId };
            // One repository call fetches all links involving this bill, and PrevNodes then picks
            // out the bills before it.
            var relations = await _billForestRepository.GetTargetRelationLinksAsync(BillForestHelp.NodeRelation(node));
            return BillForestHelp.PrevNodes(relations, node);
        }

        /// <summary>
        /// 获取下游节点节点
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        public virtual async Task<List<LinkNode>> GetBillLinkNextAsync(string billId, string billName)
        {
            var node = new LinkNode { BillName = billName, BillId = billId };
            var relations = await _billForestRepository.GetTargetRelationLinksAsync(BillForestHelp.NodeRelation(node));
            // Same query as the upstream lookup; only the helper that filters the links differs.
            return BillForestHelp.NextNodes(relations, node);
        }

        /// <summary>
        /// 关联关系
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        public virtual async Task<List<FlowLinkTarget>> GetBillAboutTargetAsync(string billId, string billName)
        {
            var node = new LinkNode { BillName = billName, BillId = billId };
            // Returns the raw links unfiltered, for callers that shape them themselves.
            return await _billForestRepository.GetTargetRelationLinksAsync(BillForestHelp.NodeRelation(node));
        }

        /// <summary>
        /// 获取当前单据相关联的流程
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        public virtual async Task<List<LinkNodeTree>> GetBillForestAsync(string billId, string billName)
        {
            var node = new LinkNode { BillName = billName, BillId = billId };
            // Links are filtered by RmContainsRelations before being turned into trees.
            var allLink = BillForestHelp.RmContainsRelations(await _billForestRepository.GetTargetRelationLinksAsync(BillForestHelp.NodeRelation(node)));
            var result = new List<LinkNodeTree>();
            foreach (var item in allLink)
            {
                // Each link's relation becomes an ordered node list; First throws
                // InvalidOperationException if that list is empty.
                var linkNodes = BillForestHelp.LinkNodes(item.BillFullRelation);
                var firstNode = new LinkNodeTree { BillId = linkNodes.First().BillId, BillName = linkNodes.First().BillName };
                var lastNode = firstNode;
                // Builds a single-branch chain: for nodes A, B, C the loop makes B a child of A
                // and C a child of B, with lastNode advancing each step.
                for (int i = 1; i < linkNodes.Count; i++)
                {
                    var nextNode = new LinkNodeTree { BillId = linkNodes[i].BillId, BillName = linkNodes[i].BillName };
                    lastNode.AddChild(nextNode);
                    lastNode = nextNode;
                }

                // Only the head of each chain is added, so the result holds one root per link.
                result.Add(firstNode);
            }

            return result;
        }

        /// <summary>
        /// 获取子节点树
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        public virtual async Task<LinkNodeTree> GetBillChildTreeAsync(string billId, string billName)
        {
            var node = new LinkNode { BillName = billName, BillId = billId };
            var allData = await _billForestRepository.GetTargetRelationLinksAsync(BillForestHelp.NodeRelation(node));
            // Builds a single tree with BillForestHelp.NextTrees from the same link set.
            return BillForestHelp.NextTrees(allData, node);
        }

        /// <summary>
        /// 获取父节点树
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        public virtual async Task<List<LinkNodeTree>> GetBillParentTreeAsync(string billId, string billName)
        {
            var node = new LinkNode { BillName = billName, BillId = billId };
            var allData = await _billForestRepository.GetTargetRelationLinksAsync(BillForestHelp.NodeRelation(node));
            // Unlike the child tree, PrevTrees yields a list of trees.
            return BillForestHelp.PrevTrees(allData, node);
        }

        /// <summary>
        /// 获取单据的完整信息
        /// </summary>
        /// <param name="linkNodes"></param>
        /// <returns></returns>
        public virtual async Task<List<BillFullApproveWithBillNo>> GetFullBillOfLinkNodeAsync(List<LinkNode> linkNodes)
        {
            var result = new List<BillFullApproveWithBillNo>();
            foreach (var item in linkNodes)
            {
                // Awaits one lookup at a time, so results stay in input order, and one unknown
                // bill name stops the whole batch with its exception.
                result.Add(await GetFullBillOfLinkNodeAsync(item));
            }
            return result;
        }

        /// <summary>
        /// 获取单据岁完成信息
        /// </summary>
        /// <param name="linkNode"></param>
        /// <returns></returns>
        public virtual async Task<BillFullApproveWithBillNo> GetFullBillOfLinkNodeAsync(LinkNode linkNode)
        {
            // The null-coalescing throw turns an unknown bill name into an exception before any
            // table read.
            var billInfo = _billInformation.GetByBillName(linkNode.BillName) ?? throw new Exception($"无法找到[{linkNode.BillName}]的单据信息!");
            return await _billEntityRepository.GetBillFullAsync(billInfo.BillTableName, linkNode.BillId);
        }

        /// <summary>
        /// 获取单据的完整信息
        /// </summary>
        /// <param name="linkNodeTrees"></param>
        /// <returns></returns>
        public virtual async Task<List<BillFullLinkNodeTree>> GetFullBillOfLinkForestAsync(List<LinkNodeTree> linkNodeTrees)
        {
            var result = new List<BillFullLinkNodeTree>();
            foreach (var item in linkNodeTrees)
            {
                result.Add(await GetFullBillOfLinkNodeTreeAsync(item));
            }
            return result;
        }

        /// <summary>
        /// 获取单据岁完成信息
        /// </summary>
        /// <param name="linkNodeTree"></param>
        /// <returns></returns>
        public virtual async Task<BillFullLinkNodeTree> GetFullBillOfLinkNodeTreeAsync(LinkNodeTree linkNodeTree)
        {
            // Uses the generic overload so the loaded record is a BillFullLinkNodeTree that can
            // hold children.
            var fullBill = await GetFullBillOfLinkNodeAsync<BillFullLinkNodeTree>(linkNodeTree);
            foreach (var child in linkNodeTree.Child)
            {
                // Recurses into each child and attaches it with AddChild, which also sets the
                // child's Parent.
                fullBill.AddChild(await GetFullBillOfLinkNodeTreeAsync(child));
            }
            return fullBill;
        }

        /// <summary>
        /// Same lookup as the public single-node method, but lets the repository materialize the
        /// row as T.
        /// </summary>
        protected virtual async Task<T> GetFullBillOfLinkNodeAsync<T>(LinkNode linkNode) where T: BillFullApproveWithBillNo
        {
            var billInfo = _billInformation.GetByBillName(linkNode.BillName) ?? throw new Exception($"无法找到[{linkNode.BillName}]的单据信息!");
            return await _billEntityRepository.GetBillFullAsync<T>(billInfo.BillTableName, linkNode.BillId);
        }
    }
}
