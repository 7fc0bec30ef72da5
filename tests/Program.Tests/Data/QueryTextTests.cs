/*
 * Checks that exam criteria carry user text as SQL parameters, not literals. A name with a quote
 * is matched through GetParameters, the OR-ed name criteria are AND-ed with the code, and an AND
 * over only an empty criterion yields no SQL.
 */
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Dapper.Contrib.Extensions;
using Telvevan.Core.Data;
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
                // The name never appears in the SQL text, so its quote cannot end a literal.
                Assert.DoesNotContain("Brien", criteria.GetFullSql());
                var found = await connection.QueryAsync<Exam>("SELECT * FROM EXAM " + criteria.GetFullSql(), criteria.GetParameters());
                // Exam 2 has the name but code Z9, and exam 3 has code K7 but OxBrien, so only
                // exam 1 passes both sides.
                Assert.Equal(new[] { "1" }, found.Select(e => e.ExamUID));
                Assert.Equal(string.Empty, new AndCriteria(new ISqlCriteria[] { new NoneCriteria() }).GetFullSql());
            }
        }
    }
}
