using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Dapper.Contrib.Extensions;
using Telvevan.Core.Data;
using Telvevan.Core.Pagination;
using Xunit;

namespace Program.Tests.Data
{
    public class QueryTextTests
    {
        [Fact]
        public async Task FussyCriteriaMatchQuotesAsThemselvesThroughParametersAndCombineCodeWithAnd()
        {
            using (var context = new DbContext(Db.Fresh()))
            {
                var connection = context.ExamRepo.Connection;
                await connection.InsertAsync(new Exam { ExamUID = "1", FirstName = "O'Brien", Code = "K7" });
                await connection.InsertAsync(new Exam { ExamUID = "2", LastName = "O'Brien", Code = "Z9" });
                await connection.InsertAsync(new Exam { ExamUID = "3", LastName = "OxBrien", Code = "K7" });

                // As ExamApiController.FussyQuery builds and runs it: names OR-ed, then AND-ed with the code.
                var names = new NoneCriteria().OrMatch("FirstName", "O'Brien").OrMatch("LastName", "O'Brien");
                var criteria = new AndCriteria(new ISqlCriteria[] { new MatchCriteria("Code", "K7"), names });
                Assert.DoesNotContain("Brien", criteria.GetFullSql());
                var found = await connection.QueryAsync<Exam>("SELECT * FROM EXAM " + criteria.GetFullSql(), criteria.GetParameters());
                Assert.Equal(new[] { "1" }, found.Select(e => e.ExamUID));
                Assert.Equal(string.Empty, new AndCriteria(new ISqlCriteria[] { new NoneCriteria() }).GetFullSql());
            }
        }

        [Fact]
        public async Task PagedSqlGivesTheRequestedPageAndKeepsTheIndexInRange()
        {
            using (var context = new DbContext(Db.Fresh()))
            {
                var connection = context.PatientRepo.Connection;
                for (var i = 0; i < 5; i++) await connection.InsertAsync(new Patient { Code = "P" + i });

                var page = PaginationExtension.GetPagedSql<Patient>("select * from fsconnect_patient order by ID", 5, 2, 1, out var sql);
                Assert.Equal(new[] { "P2", "P3" }, (await connection.QueryAsync<Patient>(sql)).Select(p => p.Code));
                Assert.Equal(3, page.PageCount);

                var last = PaginationExtension.GetPagedSql<Patient>("select * from fsconnect_patient order by ID", 5, 2, 9, out sql);
                Assert.Equal(2, last.PageIndex);
                Assert.Equal(new[] { "P4" }, (await connection.QueryAsync<Patient>(sql)).Select(p => p.Code));
            }
        }
    }
}
