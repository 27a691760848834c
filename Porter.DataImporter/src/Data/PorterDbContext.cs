/*
 * Entity Framework context over the workday staging tables, one set per entity; its connection
 * string is read encrypted from configuration and decrypted before use.
 */
using Porter.DataImporter.Models;
using System.Data.Entity;
using System.Data.SqlClient;

namespace Porter.DataImporter.Data
{
	public class PorterDbContext : DbContext
	{

		public virtual DbSet<WorkdayAcademicUnit> WorkdayAcademicUnits { get; set; }
		public virtual DbSet<WorkdayAppointment> WorkdayAppointments { get; set; }
		public virtual DbSet<WorkdayDegree> WorkdayDegrees { get; set; }
		public virtual DbSet<WorkdayImportSetting> WorkdayImportSettings { get; set; }
		public virtual DbSet<WorkdayPerson> WorkdayPersons { get; set; }
		public virtual DbSet<WorkdayLeave> WorkdayLeaves { get; set; }
		public virtual DbSet<WorkdaySchool> WorkdaySchools { get; set; }

		public PorterDbContext() : base(GetSqlConnection()) { }

		/// <summary>
		/// The named connection string entry and the CKey app setting both go to Crypto.Decrypt; a
		/// missing entry makes the indexer return null, so the call throws.
		/// </summary>
		public static string GetSqlConnection(string connectionStringName = "Porter") =>
			CryptoLib.Crypto.Decrypt(System.Configuration.ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString, System.Configuration.ConfigurationManager.AppSettings["CKey"]);
	}
}
