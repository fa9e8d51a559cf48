/*
 * Keeps flows in the FlowLinkTarget table. It looks them up by a bill's bracketed text anywhere in
 * the flow, inserts them, and deletes them by the flow's last bill. Each call opens its own SQLite
 * connection from the ABP default connection string.
 */
using Abp.Configuration.Startup;
using Abp.Dependency;
using Dapper;
using Microsoft.Data.Sqlite;
using Saas.BillsForest.Share;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Saas.BillsForest.Repositories
{
    public interface IBillForestRepository
    {
        /// <summary>
        /// BillFullRelation 含有该文本的流程
        /// </summary>
        /// <param name="relation"></param>
        /// <returns></returns>
        Task<List<FlowLinkTarget>> GetTargetRelationLinksAsync(string relation);

        Task InsertAsync(FlowLinkTarget flowLinkTarget);

        /// <summary>
        /// 删除以该单据结尾的流程
        /// </summary>
        /// <param name="lastNode"></param>
        /// <returns></returns>
        Task DeleteByLastNodeAsync(LinkNode lastNode);
    }

    public class BillForestRepository : IBillForestRepository, ITransientDependency
    {
        private readonly IAbpStartupConfiguration _configuration;

        public BillForestRepository(IAbpStartupConfiguration configuration)
        {
            _configuration = configuration;
        }

        public virtual async Task<List<FlowLinkTarget>> GetTargetRelationLinksAsync(string relation)
        {
            using var connection = new SqliteConnection(_configuration.DefaultNameOrConnectionString);
            // instr matches a substring; the brackets from NodeRelation stop "[PurchaseOrder:1]"
            // from matching inside "[PurchaseOrder:11]". ORDER BY rowid returns flows in insert
            // order, so answers follow save order.
            var flows = await connection.QueryAsync<FlowLinkTarget>(
                "SELECT * FROM FlowLinkTarget WHERE instr(BillFullRelation, @relation) > 0 ORDER BY rowid", new { relation });
            return flows.ToList();
        }

        public virtual async Task InsertAsync(FlowLinkTarget flowLinkTarget)
        {
            using var connection = new SqliteConnection(_configuration.DefaultNameOrConnectionString);
            // Only these three properties are written; Dapper reads them by name from the object.
            await connection.ExecuteAsync(
                "INSERT INTO FlowLinkTarget (BillFullRelation, LastBillId, LastBillName) VALUES (@BillFullRelation, @LastBillId, @LastBillName)", flowLinkTarget);
        }

        public virtual async Task DeleteByLastNodeAsync(LinkNode lastNode)
        {
            using var connection = new SqliteConnection(_configuration.DefaultNameOrConnectionString);
            // Deletes every flow whose last bill matches both the id and the name. A flow that
            // only passes through the bill stays.
            await connection.ExecuteAsync(
                "DELETE FROM FlowLinkTarget WHERE LastBillId = @BillId AND LastBillName = @BillName", new { lastNode.BillId, lastNode.BillName });
        }
    }
}
