namespace Saas.BillsForest.Share
{
    /// <summary>
    /// 一条已保存的单据流程
    /// </summary>
    public class FlowLinkTarget
    {
        /// <summary>
        /// 流程的全部单据, 见 BillForestHelp.NodeRelation
        /// </summary>
        public virtual string BillFullRelation { get; set; }

        /// <summary>
        /// 流程最后一张单据
        /// </summary>
        public virtual string LastBillId { get; set; }

        /// <summary>
        /// Together with LastBillId, names the last bill; removing a bill is allowed only when it
        /// is last in every flow.
        /// </summary>
        public virtual string LastBillName { get; set; }
    }
}
