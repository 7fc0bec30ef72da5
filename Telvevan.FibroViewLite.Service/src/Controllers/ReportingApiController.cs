/*
 * Serves three GET endpoints that each run one fixed aggregate SQL query on the exam table through
 * the ExamRepo connection and return the rows as JSON. One endpoint counts exams per calendar day,
 * one returns stiffness medians scaled down by ten, and one returns CAP medians as stored. Any
 * exception becomes the base class's Error response.
 */
using Dapper;
using Telvevan.Core;
using Telvevan.Core.ApiService;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Service;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace Telvevan.FibroViewLite.Controllers
{
    public class ReportingApiController : ApiControllerBase
    {
        IDbContext _dbContext;
        public ReportingApiController(IServiceContainer serviceContainer, IDbContext dbCxt) : base(serviceContainer)
        {
            _dbContext = dbCxt;
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetExamStatisticsReport()
        {
            try
            {
                // Rows are grouped by day, DATE(Date). Exams without a date are left out.
                var sql = $"SELECT COUNT(*) AS ExamCount, DATE(Date) ExamDate FROM exam WHERE Date IS NOT NULL GROUP BY DATE(Date) ORDER BY ExamDate DESC";
                // The column aliases ExamCount and ExamDate are the names Dapper matches to
                // ExamStatistic's members.
                var stats = await _dbContext.ExamRepo.Connection.QueryAsync<ExamStatistic>(sql);
                return Json(stats);
            }
            catch(Exception e)
            {
                return Error(e);
            }
            finally
            {
                
            }
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetStiffnessStatisticsReport()
        {
            try
            {
                // Dividing by 10.0 gives a floating result, so a stored 75 is returned as 7.5.
                // Rows with a null value are left out so that every row maps to a double.
                var sql = $"SELECT StiffnessMedianValue/10.0 AS Stiffness FROM exam WHERE StiffnessMedianValue IS NOT NULL";
                var stats = await _dbContext.ExamRepo.Connection.QueryAsync<double>(sql);
                return Json(stats);
            }
            catch (Exception e)
            {
                return Error(e);
            }
            finally
            {

            }
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetCapStatisticsReport()
        {
            try
            {
                // Unlike stiffness, CAPMedian is returned unscaled, with null values left out.
                var sql = $"SELECT CAPMedian AS Cap FROM exam WHERE CAPMedian IS NOT NULL";
                var stats = await _dbContext.ExamRepo.Connection.QueryAsync<double>(sql);
                return Json(stats);
            }
            catch (Exception e)
            {
                return Error(e);
            }
            finally
            {

            }
        }
    }
}
