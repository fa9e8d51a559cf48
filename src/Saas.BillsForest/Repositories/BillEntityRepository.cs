/*
 * Reads one bill's row from the table of its kind and maps it by column name, either to the full
 * bill or to its approval view. All three reads go through GetAsync, which opens a new SQLite
 * connection per call.
 */
using Abp.Configuration.Startup;
using Abp.Dependency;
using Dapper;
using Microsoft.Data.Sqlite;
using Saas.BillsForest.Share;
using System.Threading.Tasks;

namespace Saas.BillsForest.Repositories
{
    /// <summary>
    /// 读取单据自己的表(BillTableName)
    /// </summary>
    public interface IBillEntityRepository
    {
        Task<BillFullApproveWithBillNo> GetBillFullAsync(string tableName, string billId);

        Task<T> GetBillFullAsync<T>(string tableName, string billId) where T : BillFullApproveWithBillNo;

        /// <summary>
        /// 单据不存在时为 null
        /// </summary>
        Task<BillApproved> GetApproveStatusAsync(string tableName, string billId);
    }

    public class BillEntityRepository : IBillEntityRepository, ITransientDependency
    {
        private readonly IAbpStartupConfiguration _configuration;

        public BillEntityRepository(IAbpStartupConfiguration configuration)
        {
            _configuration = configuration;
        }

        public virtual Task<BillFullApproveWithBillNo> GetBillFullAsync(string tableName, string billId)
        {
            return GetBillFullAsync<BillFullApproveWithBillNo>(tableName, billId);
        }

        public virtual Task<T> GetBillFullAsync<T>(string tableName, string billId) where T : BillFullApproveWithBillNo
        {
            return GetAsync<T>(tableName, billId);
        }

        public virtual Task<BillApproved> GetApproveStatusAsync(string tableName, string billId)
        {
            return GetAsync<BillApproved>(tableName, billId);
        }

        protected virtual async Task<T> GetAsync<T>(string tableName, string billId)
        {
            using var connection = new SqliteConnection(_configuration.DefaultNameOrConnectionString);
            // The table name is interpolated in double quotes and the id is bound as a parameter.
            // QueryFirstOrDefaultAsync gives default when no row has that Id. Because of SQLite's
            // type affinity, the text "2" compared with the INTEGER Id column still finds row 2.
            return await connection.QueryFirstOrDefaultAsync<T>($"SELECT * FROM \"{tableName}\" WHERE Id = @billId", new { billId });
        }
    }
}
