/*
 * Answers upstream, downstream and tree questions about one bill over a set of flows. Each flow is
 * stored as a string of bracketed nodes. LinkNodes parses a flow back into its nodes, and Path
 * cuts one flow at the given bill. The public methods combine those cuts in one of two ways: they
 * drop repeats by the node's bracketed text, or they merge the paths into trees through AddPath.
 */
using System.Collections.Generic;
using System.Linq;

namespace Saas.BillsForest.Share.Help
{
    /// <summary>
    /// 单据流程: BillFullRelation 依次写出流程中每张单据的 NodeRelation, 如 "[采购订单:1][采购入库:2]"
    /// </summary>
    public static class BillForestHelp
    {
        /// <summary>
        /// 单据在流程中的文本, 两端带括号, Id 1 不会匹配 Id 11
        /// </summary>
        public static string NodeRelation(LinkNode node)
        {
            return $"[{node.BillName}:{node.BillId}]";
        }

        /// <summary>
        /// 流程中的单据, 按顺序
        /// </summary>
        public static List<LinkNode> LinkNodes(string billFullRelation)
        {
            // Example: "[PO:1][RC:2]" trims to "PO:1][RC:2" and splits into "PO:1" and "RC:2".
            // Splitting on the first colon only keeps any later colon inside the id.
            return billFullRelation.Trim('[', ']').Split("][")
                .Select(u => u.Split(':', 2))
                .Select(u => new LinkNode { BillName = u[0], BillId = u[1] })
                .ToList();
        }

        /// <summary>
        /// 去掉被更长流程包含的流程
        /// </summary>
        public static List<FlowLinkTarget> RmContainsRelations(List<FlowLinkTarget> flows)
        {
            // A flow is dropped when a strictly longer flow contains its text, e.g. "[PO:1][RC:2]"
            // inside "[PO:1][RC:2][IV:3]". Two flows with equal text are both kept.
            return flows.Where(u => !flows.Any(o => o.BillFullRelation.Length > u.BillFullRelation.Length
                && o.BillFullRelation.Contains(u.BillFullRelation))).ToList();
        }

        /// <summary>
        /// 所有上游单据, 各一次
        /// </summary>
        public static List<LinkNode> PrevNodes(List<FlowLinkTarget> flows, LinkNode node)
        {
            // SkipLast(1) drops the bill itself from each cut. DistinctBy keeps the first
            // occurrence, so the order follows the order of the flows.
            return flows.SelectMany(u => Path(u, node, true).SkipLast(1)).DistinctBy(NodeRelation).ToList();
        }

        /// <summary>
        /// 所有下游单据, 各一次
        /// </summary>
        public static List<LinkNode> NextNodes(List<FlowLinkTarget> flows, LinkNode node)
        {
            return flows.SelectMany(u => Path(u, node, false).Skip(1)).DistinctBy(NodeRelation).ToList();
        }

        /// <summary>
        /// 以单据为根, 向下经过所有下游单据的树
        /// </summary>
        public static LinkNodeTree NextTrees(List<FlowLinkTarget> flows, LinkNode node)
        {
            var root = new LinkNodeTree { BillId = node.BillId, BillName = node.BillName };
            foreach (var flow in flows)
            {
                AddPath(root, Path(flow, node, false).Skip(1));
            }
            return root;
        }

        /// <summary>
        /// 每个源头单据一棵树, 向下经过各流程到该单据
        /// </summary>
        public static List<LinkNodeTree> PrevTrees(List<FlowLinkTarget> flows, LinkNode node)
        {
            var roots = new List<LinkNodeTree>();
            foreach (var flow in flows)
            {
                var path = Path(flow, node, true);
                // Flows that start at the same bill share one root, so PO1 reached through two
                // flows gives a single tree.
                var root = roots.Find(u => NodeRelation(u) == NodeRelation(path[0]));
                if (root is null)
                {
                    root = new LinkNodeTree { BillId = path[0].BillId, BillName = path[0].BillName };
                    roots.Add(root);
                }
                AddPath(root, path.Skip(1));
            }
            return roots;
        }

        /// <summary>
        /// 流程中到该单据为止(prev), 或从该单据开始的单据
        /// </summary>
        private static List<LinkNode> Path(FlowLinkTarget flow, LinkNode node, bool prev)
        {
            var nodes = LinkNodes(flow.BillFullRelation);
            // Precondition: the bill is in the flow. Otherwise FindIndex gives -1, the upstream
            // cut is empty and the downstream cut is the whole flow.
            var index = nodes.FindIndex(u => NodeRelation(u) == NodeRelation(node));
            return prev ? nodes.Take(index + 1).ToList() : nodes.Skip(index).ToList();
        }

        private static void AddPath(LinkNodeTree tree, IEnumerable<LinkNode> path)
        {
            foreach (var node in path)
            {
                // Reusing a child with the same text merges paths, e.g. 1→2→3 and 1→5 give
                // 1(2(3),5).
                var child = tree.Child.Find(u => NodeRelation(u) == NodeRelation(node));
                if (child is null)
                {
                    child = new LinkNodeTree { BillId = node.BillId, BillName = node.BillName };
                    tree.AddChild(child);
                }
                tree = child;
            }
        }
    }
}
