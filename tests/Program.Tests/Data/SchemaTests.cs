/*
 * Checks the schema set-up and the entity mappings on fresh SQLite files. One test reruns the
 * schema helper on an initialised file and reads the seeded admin and roles. The other calls the
 * generic RoundTrip through reflection for each entity type. RoundTrip fills every writable mapped
 * property with a Sample value, inserts the entity, reads it back by key and compares each
 * property.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dapper.Contrib.Extensions;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Sqlite;
using Telvevan.Core.Helpers;
using Xunit;

namespace Program.Tests.Data
{
    public class SchemaTests
    {
        [Fact]
        public async Task FreshDatabaseGetsItsTablesAndSeedOnceAndTheAdminCanLogIn()
        {
            var db = Db.Fresh();
            new SQLiteDbSchemaHelper(db, Db.Scripts).OnInit();   // a second start runs no script again

            using (var context = new DbContext(db))
            {
                // Single also proves the rerun seeded nothing: a second admin row would make it
                // throw.
                var admin = (await context.UserRepo.FindAllAsync(u => u.Account == "admin")).Single();
                Assert.True(PasswordHash.ValidatePassword("admin", admin.Password));
                Assert.False(PasswordHash.ValidatePassword("wrong", admin.Password));
                var roles = await context.RoleRepo.Connection.GetAllAsync<Role>();
                Assert.Equal(new[] { "administrator", "operator", "service" }, roles.Select(r => r.Code).OrderBy(c => c));
            }
        }

        [Fact]
        public async Task EveryColumnOfEveryEntityIsStoredAndReadBack()
        {
            using (var context = new DbContext(Db.Fresh()))
                foreach (var type in new[] { typeof(Exam), typeof(Patient), typeof(Worklist), typeof(Report), typeof(Role), typeof(User),
                                             typeof(Subject), typeof(Device), typeof(Dictionary), typeof(DictionaryItem) })
                    await (Task)typeof(SchemaTests).GetMethod(nameof(RoundTrip), BindingFlags.NonPublic | BindingFlags.Static)
                        .MakeGenericMethod(type).Invoke(null, new object[] { context.ExamRepo.Connection });
        }

        static async Task RoundTrip<T>(IDbConnection connection) where T : class, new()
        {
            // Properties with any Write attribute are left out of both filling and comparing.
            var columns = typeof(T).GetProperties().Where(p => p.CanWrite && p.GetCustomAttribute<WriteAttribute>() == null).ToList();
            var entity = new T();
            var n = 1;
            // n grows per property so the columns get distinct values, e.g. a string third
            // property gets "v3"; two columns mapped onto each other would then fail the
            // comparison.
            foreach (var p in columns)
                p.SetValue(entity, Sample(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType, n++));
            // Sample has no byte-array case, so ReportBinary is set here, apart from the compared
            // columns.
            if (entity is Report report) report.ReportBinary = new byte[] { 1 };

            await connection.InsertAsync(entity);
            var key = columns.Single(p => p.GetCustomAttribute<KeyAttribute>() != null || p.GetCustomAttribute<ExplicitKeyAttribute>() != null);
            // Seeded rows may share the table, so the row is picked by key; InsertAsync writes a
            // generated id back into a [Key] property, so the entity's key matches the stored row.
            var stored = (await connection.GetAllAsync<T>()).Single(row => Equals(key.GetValue(row), key.GetValue(entity)));
            foreach (var p in columns)
                Assert.True(Equals(p.GetValue(entity), p.GetValue(stored)), $"{typeof(T).Name}.{p.Name}: {p.GetValue(stored)}");
        }

        /// <summary>
        /// Returns non-default values: bool is true, double gets a fractional part, dates move n
        /// minutes, enums take their last declared value, and other types take n through
        /// Convert.ChangeType, which throws for types it cannot convert to.
        /// </summary>
        static object Sample(Type type, int n)
        {
            if (type == typeof(string)) return "v" + n;
            if (type == typeof(bool)) return true;
            if (type == typeof(double)) return n + 0.5;
            if (type == typeof(DateTime)) return new DateTime(2021, 3, 4, 5, 6, 7).AddMinutes(n);
            if (type == typeof(DateTimeOffset)) return new DateTimeOffset(2021, 3, 4, 5, 6, 7, TimeSpan.FromHours(8)).AddMinutes(n);
            if (type.IsEnum) return Enum.GetValues(type).Cast<object>().Last();
            return Convert.ChangeType(n, type);
        }
    }
}
