/*
 * Checks that predicates sent through ExpressionSerializer and run as SQL by the exam repository
 * select the same exams as the compiled lambdas select from memory. The test inserts the Exams
 * rows into a fresh database. For each shape from Predicates it serializes, deserializes and
 * queries, then compares the sorted ExamUIDs with the in-memory result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dapper.Contrib.Extensions;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Expression;
using Xunit;

namespace Program.Tests.Data
{
    public class RepositoryTests
    {
        /// <summary>
        /// Read once, so the exam dates and the predicate that uses Now share one instant; the
        /// predicates calling DateTime.Now read the clock again when they run.
        /// </summary>
        static readonly DateTimeOffset Now = DateTimeOffset.Now;

        /// <summary>
        /// The rows cover a null, a false and a true IsDeleted, an empty and an unset PatientId, a
        /// quote in a name, and dates in other offsets. D sets no Date, which date predicates must
        /// reject in SQL as they do in memory.
        /// </summary>
        static readonly Exam[] Exams =
        {
            new Exam { ExamUID = "A", FirstName = "John", Code = "C1", Date = Now.AddHours(-1), PatientId = "1", StiffnessMedianValue = 75, Gender = Gender.M },
            new Exam { ExamUID = "B", FirstName = "Jane", Code = "C2", Date = Now.AddDays(-3).ToOffset(TimeSpan.FromHours(-9)), IsDeleted = false, PatientId = "" },
            new Exam { ExamUID = "C", FirstName = "O'Brien", Code = "X3", Date = Now.AddDays(-20).ToOffset(TimeSpan.FromHours(11)), IsDeleted = true, ReportStatus = ReportStatus.Published },
            // Within 7 days, though its local time in -09:00 is not: comparisons must follow time, not text.
            new Exam { ExamUID = "E", FirstName = "Eve", Code = "C5", Date = Now.AddDays(-7).AddHours(2).ToOffset(TimeSpan.FromHours(-9)) },
            new Exam { ExamUID = "D", FirstName = "Dan", Code = "C4", IsDeleted = null, Gender = Gender.Female, WorklistUid = "W1", PatientId = "1" },
        };

        /// <summary>The predicate shapes the desktop, the plugins and the service's controllers build.</summary>
        static IEnumerable<Expression<Func<Exam, bool>>> Predicates()
        {
            // Captured locals become closure fields, so the serializer has to send their values;
            // filter.Code adds a member read on a captured object.
            var gender = (Gender?)Gender.Male;
            var filter = new ExamFilter { Code = "C2" };
            DateTime? from = DateTime.Now.AddDays(-10);
            yield return e => e.Date > DateTime.Now.Date.AddDays(-1) && e.IsDeleted != true;
            yield return e => e.Date > DateTime.Now.AddDays(-7) && e.IsDeleted == null;
            yield return e => e.IsDeleted == false || e.IsDeleted == null;
            yield return e => string.IsNullOrEmpty(e.PatientId);
            yield return e => e.PatientId != null && e.PatientId == 1.ToString();
            yield return e => e.Gender == gender && e.FirstName != "Jane";
            yield return e => e.Code == filter.Code || e.FirstName.Contains("'Bri") || e.Code.StartsWith("X");
            yield return e => !(e.ReportStatus == ReportStatus.ValidationInProgress) && e.Timestamp == null;
            yield return e => e.Date.HasValue && e.Date.Value < Now.AddDays(-2) && e.Date > from;
            yield return e => e.StiffnessMedianValue >= 70 || e.ExamUID == "D";
        }

        [Fact]
        public async Task SerializedPredicatesSelectInSqlWhatTheySelectInMemory()
        {
            using (var context = new DbContext(Db.Fresh()))
            {
                foreach (var exam in Exams) await context.ExamRepo.Connection.InsertAsync(exam);
                foreach (var predicate in Predicates())
                {
                    var received = ExpressionSerializer.Deserialize<Exam>(ExpressionSerializer.Serialize(predicate));
                    // Both sides are sorted so row order plays no part in the comparison.
                    var expected = Exams.Where(predicate.Compile()).Select(e => e.ExamUID).OrderBy(id => id);
                    var found = (await context.ExamRepo.FindAllAsync(received)).Select(e => e.ExamUID).OrderBy(id => id);
                    Assert.True(expected.SequenceEqual(found), $"{predicate}: {string.Join(",", found)}");
                }
            }
        }
    }
}
