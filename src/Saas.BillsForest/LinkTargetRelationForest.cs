/*
 * Writes bill relation links on top of the read side. An entity that implements IPushLink is
 * turned into a link node, optionally with its source bill as a predecessor; the node is checked
 * and then handed to the forest management service. Checks run in a fixed order: bill names must
 * be known before source approval is read, and only after both checks is the link stored. Removal
 * first reads the bill's links and refuses when the bill is not the last node of every chain.
 */
using Saas.BillsForest.Domain;
using Saas.BillsForest.Repositories;
using Saas.BillsForest.Share;
using Saas.BillsForest.Share.Do;
using Saas.BillsForest.Share.Dto;
using Saas.BillsForest.Share.Help;
using Saas.Dapper.Entities;
using Saas.Share;
using Saas.InnerData.BillInformation;
using System;
using System.Linq;
using System.Threading.Tasks;
using Saas.Auditing;

namespace Saas.BillsForest
{
    /// <summary>
    /// Inherits every read method from BillRelationForest and adds the write operations.
    /// </summary>
    public class LinkTargetRelationForest : BillRelationForest, ILinkTargetRelationForest
    {
        protected readonly IBillForestManagement _billForestManagement;

        public LinkTargetRelationForest(
            IBillForestRepository billForestRepository,
            IBillForestManagement billForestManagement,
            IBillEntityRepository billEntityRepository,
            IBillInformation billInformation) : base(billForestRepository, billInformation, billEntityRepository)
        {
            _billForestManagement = billForestManagement;
        }

        /// <summary>
        /// 添加或更新
        /// </summary>
        /// <param name="entity"></param>
        public virtual async Task<T> PushLinkAsync<T>(T entity) where T : class
        {
            // Entities that do not implement IPushLink pass through unchanged with no link work.
            if (!(entity is IPushLink pushLinkEntity))
            {
                return entity;
            }
            // The bill name stored in links comes from the entity's bill type, not from the entity
            // itself.
            var billInfo = _billInformation.GetByBillType(pushLinkEntity.BillType());
            if (billInfo is null)
            {
                throw new Exception("找不到对应单据信息：" + pushLinkEntity.BillType());
            }
            var node = new BillLinkNodeDto { BillId = pushLinkEntity.Id.ToString(), BillName = billInfo.BillName };
            // A predecessor is added only when the entity exposes both source fields, the id is
            // nonzero and the name is not blank; otherwise the node is pushed with no upstream
            // bills.
            if (entity is IHasFSourceId sourceIdEntity &&
                entity is IHasFSourceName sourceNameEntity &&
                sourceIdEntity.FSourceId != 0 &&
                !string.IsNullOrWhiteSpace(sourceNameEntity.FSourceName))
            {
                var sourceNode = new LinkNode { BillId = sourceIdEntity.FSourceId.ToString(), BillName = sourceNameEntity.FSourceName };
                node.PrevNodes.Add(sourceNode);
            }

            // Uses the default mustSourceApprove, so the source bill must already be approved.
            await PushLinkTargetAsync(node);
            return entity;
        }

        /// <summary>
        /// 移除链接信息
        /// </summary>
        /// <param name="entity"></param>
        public virtual async Task RemoveLinkAsync<T>(T entity) where T : class
        {
            if (!(entity is IPushLink pushLinkEntity))
            {
                return;
            }
            var billInfo = _billInformation.GetByBillType(pushLinkEntity.BillType());
            await RemoveLinkTargetAsync(pushLinkEntity.Id.ToString(), billInfo.BillName);
        }

        /// <summary>
        /// 直接移除相关联的链接信息
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        public virtual async Task RemoveLinkTargetAsync(string billId, string billName)
        {
            var node = new LinkNode { BillId = billId, BillName = billName };
            var flows = await _billForestRepository.GetTargetRelationLinksAsync(BillForestHelp.NodeRelation(node));
            // A bill with no links has nothing to remove and returns quietly.
            if (flows.Count <= 0)
            {
                return;
            }
            // Each link is a chain ending at LastBill; if any chain ends elsewhere, this bill has
            // downstream bills. Example: for a chain from A to B, removing A throws and removing B
            // proceeds.
            if (flows.Any(u => u.LastBillName != billName || u.LastBillId != billId))
            {
                throw new Exception($"当前单据存在下游,不可移除单据节点,详情查看链路信息!");
            }
            await _billForestManagement.RemoveLinkNodeAsync(node);
        }

        /// <summary>
        /// 推送关联关系
        /// </summary>
        /// <param name="billLinkNodeDto"></param>
        /// <param name="mustSourceApprove">上级单据必须审核为true</param>
        /// <returns></returns>
        public virtual async Task PushLinkTargetAsync(BillLinkNodeDto billLinkNodeDto, bool mustSourceApprove = true)
        {
            // The name check runs first, which makes sure every upstream name resolves before
            // CheckSourceApproveStatusAsync reads prevInfo.
            CheckBillNames(billLinkNodeDto);
            if (mustSourceApprove)
            {
                await CheckSourceApproveStatusAsync(billLinkNodeDto);
            }
            // The DTO's id, name and upstream list are passed on as a LinkTargetDo.
            await _billForestManagement.AddLinkTargetAsync(new LinkTargetDo
            {
                BillId = billLinkNodeDto.BillId,
                BillName = billLinkNodeDto.BillName,
                PrevNodes = billLinkNodeDto.PrevNodes
            });
        }

        /// <summary>
        /// 检查单据名称是否准确
        /// </summary>
        /// <param name="billLinkNodeDto"></param>
        protected void CheckBillNames(BillLinkNodeDto billLinkNodeDto)
        {
            //下游不存在
            if (_billInformation.GetByBillName(billLinkNodeDto.BillName) is null)
            {
                throw new Exception($"下游单据信息不存在!");
            }
            // Grouping by name checks each distinct upstream bill type once, however many upstream
            // bills share it.
            foreach (var item in billLinkNodeDto.PrevNodes.GroupBy(u=>u.BillName))
            {
                if (_billInformation.GetByBillName(item.Key) is null)
                {
                    throw new Exception($"上游单据信息不存在!");
                }
            }
        }
   
        /// <summary>
        /// 检查单据审核状态
        /// </summary>
        /// <param name="billLinkNodeDto"></param>
        /// <returns></returns>
        protected virtual async Task CheckSourceApproveStatusAsync(BillLinkNodeDto billLinkNodeDto)
        {
            //检查操作的所有源头单据都在已通过状态
            foreach (var prev in billLinkNodeDto.PrevNodes)
            {
                var prevInfo = _billInformation.GetByBillName(prev.BillName);
                // Each upstream bill is read from its own table; a missing row and a non-approved
                // state are reported as separate errors.
                var prevBill = await _billEntityRepository.GetApproveStatusAsync(prevInfo.BillTableName, prev.BillId);
                if (prevBill is null)
                {
                    throw new Exception(prevInfo.BillTitle + $"Id:[{prev.BillId}]单据不存在!");
                }
                if (prevBill.State != ApproveState.Approved)
                {
                    throw new Exception(prevInfo.BillTitle + $"Id:[{prev.BillId}]单据未审核!");
                }
            }
        }

        /// <summary>
        /// 检查单据上游单据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected virtual IMayHavePush CheckMayPush(object entity)
        {
            // Returns null when there is no upstream bill, meaning either a non-IMayHavePush
            // entity or an FSourceId of zero.
            if (!(entity is IMayHavePush pushEntity) || pushEntity.FSourceId == 0)
            {
                return null;
            }
            // With a nonzero source id, a blank source name or a zero own Id is an error rather
            // than a skip.
            if (string.IsNullOrWhiteSpace(pushEntity.FSourceName))
            {
                throw new Exception($"上游单据类型不能为空!");
            }
            if (pushEntity.Id == 0)
            {
                throw new Exception($"下游单据Id不能为'0'!,请重试");
            }
            return pushEntity;
        }
    }
}
