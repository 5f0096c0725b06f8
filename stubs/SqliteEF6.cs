// Stand-in for an Entity Framework 6 provider for Mono.Data.Sqlite (no registry serves one that
// runs here): the SQL is written by System.Data.SQLite.EF6, and run by Mono.Data.Sqlite, which
// gets the two functions of System.Data.SQLite's native library that this SQL calls.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using Mono.Data.Sqlite;

namespace SqliteEF6
{
    public sealed class SqliteProviderServices : DbProviderServices
    {
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        static readonly DbProviderServices generator = (DbProviderServices)((IServiceProvider)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        static SqliteProviderServices()
        {
            SqliteFunction.RegisterFunction(typeof(CharIndex));
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree commandTree)
        {
            var generated = generator.CreateCommandDefinition(manifest, commandTree).CreateCommand();
            var command = new SqliteCommand(generated.CommandText.Replace("last_rows_affected()", "changes()"));
            foreach (DbParameter p in generated.Parameters)
                command.Parameters.Add(new SqliteParameter(p.ParameterName, p.DbType) { Direction = p.Direction, Size = p.Size, Value = p.Value });
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "ISO8601";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return generator.GetProviderManifest(manifestToken);
        }
    }

    // CHARINDEX(needle, haystack): the 1-based place of needle in haystack, 0 when absent.
    [SqliteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class CharIndex : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[1].ToString().IndexOf(args[0].ToString(), StringComparison.Ordinal) + 1;
        }
    }
}
