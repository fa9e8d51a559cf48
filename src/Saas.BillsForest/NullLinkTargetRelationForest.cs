/*
 * No-op implementation of the relation service: reads return empty results or null, and writes and
 * removals complete at once without touching storage.
 */
using Saas.BillsForest.Share.Do;
using Saas.BillsForest.Share.Dto;
using Saas.BillsForest.Share;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mirero.Saas.BillsForest.Share;

namespace Saas.BillsForest
{
    /// <summary>
    /// Has no state, so the shared Instance can stand in wherever a relation service is optional.
    /// </summary>
    public class NullLinkTargetRelationForest : ILinkTargetRelationForest
    {
        public static NullLinkTargetRelationForest Instance { get; } = new NullLinkTargetRelationForest();

        public Task<List<FlowLinkTarget>> GetBillAboutTargetAsync(string billId, string billName)
        {
            return Task.FromResult(new List<FlowLinkTarget>());
        }

        public Task<List<LinkNode>> GetBillLinkNextAsync(string billId, string billName)
        {
            return Task.FromResult(new List<LinkNode>());
        }

        public Task<List<LinkNode>> GetBillLinkPrevAsync(string billId, string billName)
        {
            return Task.FromResult(new List<LinkNode>());
        }

        /// <summary>
        /// Returns the entity unchanged, as the real PushLinkAsync does for entities without
        /// IPushLink.
        /// </summary>
        public Task<T> PushLinkAsync<T>(T entity) where T : class
        {
            return Task.FromResult(entity);
        }

        public Task PushLinkTargetAsync(BillLinkNodeDto billLinkNodeDto, bool mustSourceApprove = true)
        {
            return Task.CompletedTask;
        }

        public Task RemoveLinkAsync<T>(T entity) where T : class
        {
            return Task.CompletedTask;
        }

        public Task RemoveLinkTargetAsync(string billId, string billName)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// These async methods never await and finish synchronously; the single-tree and
        /// single-record methods yield null, so callers must check for it.
        /// </summary>
        public async Task<LinkNodeTree> GetBillChildTreeAsync(string billId, string billName)
        {
            return null;
        }

        public async Task<List<LinkNodeTree>> GetBillForestAsync(string billId, string billName)
        {
            return new List<LinkNodeTree>();
        }

        /// <summary>
        /// Returns null, whereas GetBillForestAsync returns an empty list, so the two
        /// list-returning tree methods differ when there is no data.
        /// </summary>
        public async Task<List<LinkNodeTree>> GetBillParentTreeAsync(string billId, string billName)
        {
            return null;
        }

        /// <summary>
        /// Returns an empty list even when linkNodes is non-empty, so the output length need not
        /// match the input.
        /// </summary>
        public async Task<List<BillFullApproveWithBillNo>> GetFullBillOfLinkNodeAsync(List<LinkNode> linkNodes)
        {
            return new List<BillFullApproveWithBillNo>();
        }

        public async Task<BillFullApproveWithBillNo> GetFullBillOfLinkNodeAsync(LinkNode linkNode)
        {
            return null;
        }

        /// <summary>
        /// Ignores the input trees and returns an empty list whatever their count.
        /// </summary>
        public async Task<List<BillFullLinkNodeTree>> GetFullBillOfLinkForestAsync(List<LinkNodeTree> linkNodeTrees)
        {
            return new List<BillFullLinkNodeTree>();
        }

        public async Task<BillFullLinkNodeTree> GetFullBillOfLinkNodeTreeAsync(LinkNodeTree linkNodeTree)
        {
            return null;
        }
    }
}
