/*
 * Records a pushed bill as flows ending in it, and deletes the flows ending in a bill, through the
 * flow repository. Adding works in three steps. It reads the stored flows that already contain the
 * bill. It builds candidate strings from the flows of each upstream bill. It inserts only the
 * candidates not yet stored.
 */
using Abp.Domain.Services;
using Saas.BillsForest.Repositories;
using Saas.BillsForest.Share;
using Saas.BillsForest.Share.Do;
using Saas.BillsForest.Share.Help;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Saas.BillsForest.Domain
{
    public interface IBillForestManagement
    {
        /// <summary>
        /// 把单据接在每个上游单据所在的流程之后, 保存还没有的流程
        /// </summary>
        /// <param name="linkTargetDo"></param>
        /// <returns></returns>
        Task AddLinkTargetAsync(LinkTargetDo linkTargetDo);

        /// <summary>
        /// 删除以该单据结尾的流程
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        Task RemoveLinkNodeAsync(LinkNode node);
    }

    public class BillForestManagement : DomainService, IBillForestManagement
    {
        private readonly IBillForestRepository _billForestRepository;

        public BillForestManagement(IBillForestRepository billForestRepository)
        {
            _billForestRepository = billForestRepository;
        }

        public virtual async Task AddLinkTargetAsync(LinkTargetDo linkTargetDo)
        {
            var relation = BillForestHelp.NodeRelation(linkTargetDo);
            var stored = await _billForestRepository.GetTargetRelationLinksAsync(relation);
            var flows = new List<string>();
            // A bill with no upstream bills starts its own one-node flow, unless a stored flow
            // already contains it.
            if (linkTargetDo.PrevNodes.Count == 0 && stored.Count == 0)
            {
                flows.Add(relation);
            }
            foreach (var prev in linkTargetDo.PrevNodes)
            {
                var prevRelation = BillForestHelp.NodeRelation(prev);
                var prevFlows = await _billForestRepository.GetTargetRelationLinksAsync(prevRelation);
                if (prevFlows.Count == 0)
                {
                    // An upstream bill that is in no flow yet gets a two-node flow, e.g. "[PO:4]"
                    // + "[RC:6]".
                    flows.Add(prevRelation + relation);
                }
                // Each flow through the upstream bill is cut just after that bill's first
                // occurrence, and the new node is appended. Example: "[PO:1][RC:2][IV:3]" with
                // upstream RC2 gives "[PO:1][RC:2]" + the new node.
                flows.AddRange(prevFlows.Select(u => u.BillFullRelation.Substring(0,
                    u.BillFullRelation.IndexOf(prevRelation, StringComparison.Ordinal) + prevRelation.Length) + relation));
            }
            // Distinct, together with the check against stored flows, makes a repeated push insert
            // nothing.
            foreach (var flow in flows.Distinct().Where(u => stored.All(s => s.BillFullRelation != u)))
            {
                await _billForestRepository.InsertAsync(new FlowLinkTarget
                {
                    BillFullRelation = flow,
                    LastBillId = linkTargetDo.BillId,
                    LastBillName = linkTargetDo.BillName
                });
            }
        }

        public virtual Task RemoveLinkNodeAsync(LinkNode node)
        {
            return _billForestRepository.DeleteByLastNodeAsync(node);
        }
    }
}
