// Part of the maker's SaaS core (not in this repository), written here: the bill information, read from its table.
using Abp.Configuration.Startup;
using Abp.Dependency;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Saas.InnerData.BillInformation
{
    /// <summary>
    /// 单据信息: 每种单据一行
    /// </summary>
    public class BillInformationDto
    {
        /// <summary>
        /// Dapper fills these properties from BillInformation columns of the same names. The
        /// example host inserts name, type, table and title in that order.
        /// </summary>
        public virtual string BillName { get; set; }

        public virtual string BillType { get; set; }

        public virtual string BillTableName { get; set; }

        public virtual string BillTitle { get; set; }
    }

    public interface IBillInformation
    {
        BillInformationDto GetByBillName(string billName);

        BillInformationDto GetByBillType(string billType);
    }

    /// <summary>
    /// 从 BillInformation 表读取单据信息
    /// </summary>
    public class DapperBillInformation : IBillInformation, ITransientDependency
    {
        private readonly IAbpStartupConfiguration _configuration;

        public DapperBillInformation(IAbpStartupConfiguration configuration)
        {
            _configuration = configuration;
        }

        public virtual BillInformationDto GetByBillName(string billName)
        {
            return Get("BillName", billName);
        }

        public virtual BillInformationDto GetByBillType(string billType)
        {
            return Get("BillType", billType);
        }

        /// <summary>
        /// The column name is interpolated into the WHERE clause and only the value is bound as a
        /// parameter. Each call opens a new SQLite connection. QueryFirstOrDefault returns null
        /// when no row matches, and the first row when several do.
        /// </summary>
        protected virtual BillInformationDto Get(string column, string value)
        {
            using var connection = new SqliteConnection(_configuration.DefaultNameOrConnectionString);
            return connection.QueryFirstOrDefault<BillInformationDto>($"SELECT * FROM BillInformation WHERE {column} = @value", new { value });
        }
    }
}
