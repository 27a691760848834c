using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

namespace Porter.App.Data;

/// <summary>
/// Creates the schema on an empty PostgreSQL database: the tables of both contexts from their
/// models, then the objects of PostgreSQL.sql.
/// </summary>
public static class PostgreSqlSchema
{
    public static void Create(DbContext porterDb, DbContext applicationDb)
    {
        var creator = porterDb.GetService<IRelationalDatabaseCreator>();
        if (!creator.Exists())
            creator.Create();
        if (creator.HasTables())
            return;

        // The model names SQL Server's datetime type; here it is a domain over timestamp.
        porterDb.Database.ExecuteSqlRaw("CREATE DOMAIN datetime AS timestamp without time zone");
        creator.CreateTables();
        applicationDb.GetService<IRelationalDatabaseCreator>().CreateTables();
        porterDb.Database.ExecuteSqlRaw(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PostgreSQL.sql")));
    }
}
