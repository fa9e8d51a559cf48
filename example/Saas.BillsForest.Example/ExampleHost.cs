// Example host: an ABP host module on a SQLite file; it makes a purchase order, a receipt made from it and an invoice
// made from the receipt, pushes them into the bills forest and prints what the forest answers for the receipt.
using Abp;
using Abp.Configuration.Startup;
using Abp.Modules;
using Dapper;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Saas.Auditing;
using Saas.Dapper.Entities;
using Saas.Domain.Entities.Auditing;
using Saas.Share;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Saas.BillsForest.Example
{
    /// <summary>
    /// Depends on the forest module so its services register. PreInitialize sets the connection
    /// string that the shown repositories read from IAbpStartupConfiguration.
    /// </summary>
    [DependsOn(typeof(SaasBillsForestModule))]
    public class ExampleHostModule : AbpModule
    {
        public override void PreInitialize()
        {
            Configuration.DefaultNameOrConnectionString = "Data Source=example.db";
        }
    }

    /// <summary>
    /// A bill of the host's, saved in the table of its type
    /// </summary>
    public class Bill : FullApproveEntity<int>, IPushLink, IHasFSourceId, IHasFSourceName
    {
        /// <summary>
        /// The short code (PO, RC, IV). It picks the table in SaveAsync and is what BillType()
        /// returns.
        /// </summary>
        public string Type { get; set; }

        public string BillNo { get; set; }

        public DateTime BillDate { get; set; } = DateTime.Today;

        public int FSourceId { get; set; }

        public string FSourceName { get; set; }

        public string BillType() => Type;
    }

    public static class ExampleHost
    {
        // BillName, BillType, BillTableName, BillTitle
        public static readonly string[][] Kinds =
        {
            new[] { "PurchaseOrder", "PO", "T_PurchaseOrder", "Purchase order" },
            new[] { "PurchaseReceipt", "RC", "T_PurchaseReceipt", "Purchase receipt" },
            new[] { "PurchaseInvoice", "IV", "T_PurchaseInvoice", "Purchase invoice" }
        };

        /// <summary>
        /// Runs the module's schema, makes the bill tables and their BillInformation rows
        /// </summary>
        public static void CreateTables(string connectionString)
        {
            using var connection = new SqliteConnection(connectionString);
            // schema.sql is read from the output directory and must create BillInformation before
            // the inserts below.
            connection.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            foreach (var kind in Kinds)
            {
                // One table per kind, named by its third entry. The columns match Bill's
                // properties so SaveAsync can insert by name. CREATE TABLE fails if the table
                // exists, so this needs a fresh database.
                connection.Execute($"CREATE TABLE {kind[2]} (Id INTEGER PRIMARY KEY, BillNo TEXT, BillDate TEXT, State INTEGER, " +
                    "CreationTime TEXT, CreatorUserId INTEGER, IsDeleted INTEGER, FSourceId INTEGER, FSourceName TEXT)");
                // Positional values in the order BillName, BillType, BillTableName, BillTitle,
                // which DapperBillInformation reads back by name or type.
                connection.Execute("INSERT INTO BillInformation VALUES (@name, @type, @table, @title)",
                    new { name = kind[0], type = kind[1], table = kind[2], title = kind[3] });
            }
        }

        /// <summary>
        /// Saves the bill in its table, then pushes it into the forest
        /// </summary>
        public static async Task SaveAsync(ILinkTargetRelationForest forest, string connectionString, Bill bill)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                // The table is found by matching Type against each kind's second entry. First
                // throws for an unknown type before anything is pushed.
                await connection.ExecuteAsync($"INSERT INTO {Kinds.First(u => u[1] == bill.Type)[2]} " +
                    "(Id, BillNo, BillDate, State, CreationTime, IsDeleted, FSourceId, FSourceName) " +
                    "VALUES (@Id, @BillNo, @BillDate, @State, @CreationTime, @IsDeleted, @FSourceId, @FSourceName)", bill);
            }
            // Pushed only after its row is stored, so a later bill naming this one as its source
            // finds the row in its table.
            await forest.PushLinkAsync(bill);
        }

        public static async Task Main()
        {
            // Removes the previous run's database so CreateTables does not meet existing tables.
            // File.Delete does nothing when the file is absent.
            File.Delete("example.db");
            using var bootstrapper = AbpBootstrapper.Create<ExampleHostModule>();
            bootstrapper.Initialize();
            // Reads back the string set in PreInitialize, so the tables and the forest use the
            // same file.
            var connectionString = bootstrapper.IocManager.Resolve<IAbpStartupConfiguration>().DefaultNameOrConnectionString;
            CreateTables(connectionString);
            var forest = bootstrapper.IocManager.Resolve<ILinkTargetRelationForest>();

            // Each bill is saved after its source: receipt 2 names order 1, and invoice 3 names
            // receipt 2. Only the invoice is left not approved.
            await SaveAsync(forest, connectionString, new Bill { Id = 1, Type = "PO", BillNo = "PO-0001", State = ApproveState.Approved });
            await SaveAsync(forest, connectionString, new Bill { Id = 2, Type = "RC", BillNo = "RC-0001", State = ApproveState.Approved, FSourceId = 1, FSourceName = "PurchaseOrder" });
            await SaveAsync(forest, connectionString, new Bill { Id = 3, Type = "IV", BillNo = "IV-0001", FSourceId = 2, FSourceName = "PurchaseReceipt" });

            // Null properties are left out of the printed answers, and any property that refers
            // back to an object already being written is skipped.
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            void Print(string title, object answer) => Console.WriteLine($"{title}:\n{JsonConvert.SerializeObject(answer, settings)}\n");

            Print("Upstream of receipt 2", await forest.GetBillLinkPrevAsync("2", "PurchaseReceipt"));
            Print("Downstream of receipt 2", await forest.GetBillLinkNextAsync("2", "PurchaseReceipt"));
            Print("Forest of receipt 2", await forest.GetBillForestAsync("2", "PurchaseReceipt"));
            // Kept because GetFullBillOfLinkNodeTreeAsync takes this tree and answers with the
            // bills it names.
            var childTree = await forest.GetBillChildTreeAsync("2", "PurchaseReceipt");
            Print("Child tree of receipt 2", childTree);
            Print("Full bills of that tree", await forest.GetFullBillOfLinkNodeTreeAsync(childTree));
        }
    }
}
