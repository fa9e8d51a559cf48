/*
 * xUnit tests that run the forest against a fresh temporary SQLite file for each test. The
 * constructor points the host module at that file, builds the example tables, starts ABP with its
 * own IocManager and resolves the forest; Dispose undoes all of it. Most tests save the same small
 * set of bills through the example host's SaveAsync. They then check the answers as id lists or
 * compact tree strings.
 */
using Abp;
using Abp.Dependency;
using Abp.Modules;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Saas.Auditing;
using Saas.BillsForest.Example;
using Saas.BillsForest.Share;
using Saas.BillsForest.Share.Dto;
using Saas.BillsForest.Share.Help;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Saas.BillsForest.Tests
{
    [DependsOn(typeof(SaasBillsForestModule))]
    public class TestHostModule : AbpModule
    {
        /// <summary>
        /// Static because ABP creates the module itself; the constructor sets it before Initialize
        /// runs PreInitialize.
        /// </summary>
        public static string ConnectionString;

        public override void PreInitialize()
        {
            Configuration.DefaultNameOrConnectionString = ConnectionString;
        }
    }

    public class BillsForestTests : IDisposable
    {
        private const string PO = "PurchaseOrder", RC = "PurchaseReceipt", IV = "PurchaseInvoice";
        /// <summary>
        /// GetTempFileName creates an empty file, which SQLite opens as a new empty database.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();
        private readonly AbpBootstrapper _bootstrapper;
        private readonly ILinkTargetRelationForest _forest;

        public BillsForestTests()
        {
            TestHostModule.ConnectionString = "Data Source=" + _file;
            // The tables are made before ABP starts, with the same connection string the module
            // hands to the repositories.
            ExampleHost.CreateTables(TestHostModule.ConnectionString);
            // A new IocManager per test keeps one test's registrations out of the next.
            _bootstrapper = AbpBootstrapper.Create<TestHostModule>(o => o.IocManager = new IocManager());
            _bootstrapper.Initialize();
            _forest = _bootstrapper.IocManager.Resolve<ILinkTargetRelationForest>();
        }

        public void Dispose()
        {
            _bootstrapper.Dispose();
            // Pooled connections can keep the file open, so the pools are cleared before the
            // delete.
            SqliteConnection.ClearAllPools();
            File.Delete(_file);
        }

        /// <summary>
        /// Every helper bill is approved and numbered type + id, e.g. RC2.
        /// </summary>
        private static Bill Bill(int id, string type, int sourceId = 0, string sourceName = null) =>
            new Bill { Id = id, Type = type, BillNo = type + id, State = ApproveState.Approved, FSourceId = sourceId, FSourceName = sourceName };

        private Task Save(Bill bill) => ExampleHost.SaveAsync(_forest, TestHostModule.ConnectionString, bill);

        /// <summary>
        /// PO1 -> RC2 -> IV3, PO1 -> RC5; PO4 and PO11 alone
        /// </summary>
        private async Task SaveForest()
        {
            // RC5 is saved before PO4. PO11 is there to show that id 1 never matches 11.
            await Save(Bill(1, "PO"));
            await Save(Bill(2, "RC", 1, PO));
            await Save(Bill(3, "IV", 2, RC));
            await Save(Bill(5, "RC", 1, PO));
            await Save(Bill(4, "PO"));
            await Save(Bill(11, "PO"));
        }

        /// <summary>
        /// Joins the ids in answer order, so the assertions also check order.
        /// </summary>
        private static string Ids(IEnumerable<LinkNode> nodes) => string.Join(",", nodes.Select(u => u.BillId));

        /// <summary>
        /// Writes a tree as id(children,...), e.g. 1(2(3),5).
        /// </summary>
        private static string Tree(LinkNodeTree tree) => tree.BillId + (tree.Child.Count > 0 ? $"({string.Join(",", tree.Child.Select(Tree))})" : "");

        private static BillLinkNodeDto Dto(string billId, string billName, params LinkNode[] prevNodes) =>
            new BillLinkNodeDto { BillId = billId, BillName = billName, PrevNodes = prevNodes.ToList() };

        [Fact]
        public void Start_ResolvesBothForests()
        {
            Assert.IsType<LinkTargetRelationForest>(_forest);
            Assert.IsType<BillRelationForest>(_bootstrapper.IocManager.Resolve<IBillRelationForest>());
        }

        [Fact]
        public async Task PushLink_RecordsBillAfterItsSource_AndLeavesOtherEntitiesUntouched()
        {
            await SaveForest();
            // The invoice lies on exactly one flow, PO1→RC2→IV3, which ends at it.
            var flow = Assert.Single(await _forest.GetBillAboutTargetAsync("3", IV));
            Assert.Equal("1,2,3", Ids(BillForestHelp.LinkNodes(flow.BillFullRelation)));
            Assert.Equal(("3", IV), (flow.LastBillId, flow.LastBillName));
            var other = new object();
            // An object that is not a bill comes back as the same reference.
            Assert.Same(other, await _forest.PushLinkAsync(other));
        }

        [Fact]
        public async Task PushLinkTarget_RecordsBillAfterEachPrevNode()
        {
            await SaveForest();
            // RC6 is given two upstream bills, each on its own one-node flow.
            await _forest.PushLinkTargetAsync(Dto("6", RC, new LinkNode { BillId = "4", BillName = PO }, new LinkNode { BillId = "11", BillName = PO }));
            Assert.Equal("4,11", Ids(await _forest.GetBillLinkPrevAsync("6", RC)));
        }

        [Fact]
        public async Task UnknownBillNameOrType_Throws()
        {
            await SaveForest();
            var unknown = new LinkNode { BillId = "1", BillName = "Nothing" };
            // Each case throws a plain Exception: an unknown type code, an unknown bill name, an
            // unknown upstream name, and an unknown name in a full-bill lookup.
            await Assert.ThrowsAsync<Exception>(() => _forest.PushLinkAsync(Bill(7, "XX")));
            await Assert.ThrowsAsync<Exception>(() => _forest.PushLinkTargetAsync(Dto("7", "Nothing")));
            await Assert.ThrowsAsync<Exception>(() => _forest.PushLinkTargetAsync(Dto("7", RC, unknown)));
            await Assert.ThrowsAsync<Exception>(() => _forest.GetFullBillOfLinkNodeAsync(unknown));
        }

        [Fact]
        public async Task SourceMissingOrNotApproved_Throws_UnlessApproveIsNotRequired()
        {
            var draft = Bill(1, "PO");
            draft.State = ApproveState.NotApproved;
            await Save(draft);
            // PO1 exists but is not approved, and PO9 was never saved. Neither failed push leaves
            // a flow for RC2.
            var notApproved = await Assert.ThrowsAsync<Exception>(() => _forest.PushLinkAsync(Bill(2, "RC", 1, PO)));
            Assert.Contains("未审核", notApproved.Message);
            var missing = await Assert.ThrowsAsync<Exception>(() => _forest.PushLinkTargetAsync(Dto("2", RC, new LinkNode { BillId = "9", BillName = PO })));
            Assert.Contains("不存在", missing.Message);
            Assert.Empty(await _forest.GetBillAboutTargetAsync("2", RC));

            // With mustSourceApprove false, the same unapproved source is accepted.
            await _forest.PushLinkTargetAsync(Dto("2", RC, new LinkNode { BillId = "1", BillName = PO }), mustSourceApprove: false);
            Assert.Equal("1", Ids(await _forest.GetBillLinkPrevAsync("2", RC)));
        }

        [Fact]
        public async Task Remove_IsRefusedWhileADownstreamBillExists()
        {
            await SaveForest();
            // PO1 and RC2 both have downstream bills. Removing IV3 first frees RC2, after which
            // only RC5 remains below PO1.
            await Assert.ThrowsAsync<Exception>(() => _forest.RemoveLinkAsync(Bill(1, "PO")));
            await Assert.ThrowsAsync<Exception>(() => _forest.RemoveLinkTargetAsync("2", RC));

            await _forest.RemoveLinkAsync(Bill(3, "IV"));
            await _forest.RemoveLinkTargetAsync("2", RC);
            Assert.Equal("5", Ids(await _forest.GetBillLinkNextAsync("1", PO)));
            Assert.Empty(await _forest.GetBillAboutTargetAsync("2", RC));
        }

        [Fact]
        public async Task SecondPushOfTheSameBill_StoresNothingNew()
        {
            await SaveForest();
            await _forest.PushLinkAsync(Bill(1, "PO"));
            await _forest.PushLinkAsync(Bill(2, "RC", 1, PO));
            // PO1's four flows (1, 1-2, 1-2-3, 1-5) are still four after PO1 and RC2 are pushed
            // again.
            Assert.Equal(4, (await _forest.GetBillAboutTargetAsync("1", PO)).Count);
        }

        [Fact]
        public async Task BillLinkPrev_IsEveryUpstreamBillOnce()
        {
            await SaveForest();
            // IV3's upstream is PO1 then RC2. RC2 is on two flows, yet its upstream is PO1 once.
            Assert.Equal("1,2", Ids(await _forest.GetBillLinkPrevAsync("3", IV)));
            Assert.Equal("1", Ids(await _forest.GetBillLinkPrevAsync("2", RC)));
        }

        [Fact]
        public async Task BillLinkNext_IsEveryDownstreamBillOnce()
        {
            await SaveForest();
            // RC2 and IV3 come from the longest flow and RC5 from the last one, each listed once.
            Assert.Equal("2,3,5", Ids(await _forest.GetBillLinkNextAsync("1", PO)));
        }

        [Fact]
        public async Task BillAboutTarget_IsTheFlowsOfTheBill_AndId1NeverMatches11()
        {
            await SaveForest();
            var flows = await _forest.GetBillAboutTargetAsync("1", PO);
            // Four flows contain PO1 and are listed by last bill in save order; PO11's flow is not
            // among them.
            Assert.Equal(new[] { "1", "2", "3", "5" }, flows.Select(u => u.LastBillId));
            Assert.Equal("11", Assert.Single(await _forest.GetBillAboutTargetAsync("11", PO)).LastBillId);
        }

        [Fact]
        public async Task BillForest_IsOneChainPerFlow_WithoutFlowsInsideLongerOnes()
        {
            await SaveForest();
            // The flows [PO:1] and [PO:1][RC:2] lie inside longer flows and are expected to be
            // left out.
            Assert.Equal(new[] { "1(2(3))", "1(5)" }, (await _forest.GetBillForestAsync("1", PO)).Select(Tree));
        }

        [Fact]
        public async Task BillChildTree_GoesDownThroughAllDownstreamBills()
        {
            await SaveForest();
            // All paths through PO1 merge into one tree.
            Assert.Equal("1(2(3),5)", Tree(await _forest.GetBillChildTreeAsync("1", PO)));
        }

        [Fact]
        public async Task BillParentTree_IsOneTreePerRootBill()
        {
            await SaveForest();
            // A second upstream bill for RC2 adds the flow [PO:4][RC:2], which gives it two roots.
            await _forest.PushLinkTargetAsync(Dto("2", RC, new LinkNode { BillId = "4", BillName = PO }));
            Assert.Equal(new[] { "1(2)", "4(2)" }, (await _forest.GetBillParentTreeAsync("2", RC)).Select(Tree));
        }

        [Fact]
        public async Task FullBillOfLinkNode_ReadsTheBillRowFromItsTable()
        {
            await SaveForest();
            // IV3's upstream nodes are resolved to rows in their own tables, in the same order.
            var bills = await _forest.GetFullBillOfLinkNodeAsync(await _forest.GetBillLinkPrevAsync("3", IV));
            Assert.Equal(new[] { "PO1", "RC2" }, bills.Select(u => u.BillNo));
            // The row maps back to Id 2, Approved and today's date, as it was saved.
            Assert.Equal((2, ApproveState.Approved, DateTime.Today), (bills[1].Id, bills[1].State, bills[1].BillDate));
        }

        [Fact]
        public async Task FullBillOfLinkForest_KeepsTheTreeShape_AndSerialisesWithoutParent()
        {
            await SaveForest();
            var trees = await _forest.GetFullBillOfLinkForestAsync(await _forest.GetBillForestAsync("1", PO));
            var invoice = trees[0].Child[0].Child[0];
            Assert.Equal(("PO1", "RC5", "IV3"), (trees[0].BillNo, trees[1].Child[0].BillNo, invoice.BillNo));
            // In memory each node points to its parent, yet the JSON has no Parent property.
            Assert.Same(trees[0], invoice.Parent.Parent);
            Assert.DoesNotContain("Parent", JsonConvert.SerializeObject(trees));
        }
    }
}
