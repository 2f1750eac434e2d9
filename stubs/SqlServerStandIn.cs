// Stand-in for SQL Server: registers, for the invariant name System.Data.SqlClient, MySqlConnector's factory and
// provider services that let Entity Framework's own SQL Server provider write the SQL and run it on MariaDB
// (started with --sql-mode=MSSQL), turning only "SELECT TOP (n) ..." into "... LIMIT n".
namespace Stubs
{
	using System.Data.Common;
	using System.Data.Entity;
	using System.Data.Entity.Core.Common;
	using System.Data.Entity.Core.Common.CommandTrees;
	using System.Data.Entity.SqlServer;
	using System.Text.RegularExpressions;
	using MySqlConnector;

	public class SqlServerStandIn : DbConfiguration
	{
		public SqlServerStandIn()
		{
			SetProviderFactory("System.Data.SqlClient", MySqlConnectorFactory.Instance);
			SetProviderServices("System.Data.SqlClient", new ProviderServices());
		}

		private class ProviderServices : DbProviderServices
		{
			protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
			{
				var sql = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
				var command = new MySqlCommand
				{
					CommandText = Regex.Replace(sql.CommandText, @"^SELECT TOP \((\d+)\)(.*)$", "SELECT$2 LIMIT $1", RegexOptions.Singleline),
					CommandType = sql.CommandType
				};

				foreach (DbParameter p in sql.Parameters)
				{
					command.Parameters.Add(new MySqlParameter(p.ParameterName, p.Value));
				}

				return CreateCommandDefinition(command);
			}

			protected override string GetDbProviderManifestToken(DbConnection connection)
			{
				// Fixed in this class. Entity Framework's SQL Server provider reads the token from
				// the server's version.
				return "2008";
			}

			protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
			{
				return SqlProviderServices.Instance.GetProviderManifest(manifestToken);
			}
		}
	}
}
