using System;
using System.IO;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.FibroViewLite.Client;

namespace Telvevan.FibroViewLite.Service
{
    /// <summary>
    /// Checks that the exam read from the archive has what identifies it.
    /// </summary>
    public class BaiscInfoHandler : ZipExamHandler
    {
        public override HandlerType Type => HandlerType.Load;

        public override Task Handle(LoadContext context)
        {
            if (string.IsNullOrEmpty(context.Exam.ExamUID))
                context.Errors.Add(new InvalidDataException($"{context.FileName} holds no exam UID."));
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// Checks that the archive's report images were written to the content folder.
    /// </summary>
    public class ReportImageHandler : ZipExamHandler
    {
        private readonly IServerWorkspace _workspace;

        public ReportImageHandler(IServerWorkspace workspace)
        {
            _workspace = workspace;
        }

        public override HandlerType Type => HandlerType.Load;

        public override Task Handle(LoadContext context)
        {
            var folder = Path.Combine(_workspace.ContentRoot.FullName, Path.GetFileNameWithoutExtension(context.FileName));
            if (!Directory.Exists(folder))
                context.Errors.Add(new DirectoryNotFoundException($"No report images of {context.FileName}."));
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// Stores the exam through the service when it is not stored yet.
    /// </summary>
    public class ExamPersistHandler : ZipExamHandler
    {
        private readonly IExamService _examService;

        public ExamPersistHandler(IExamService examService)
        {
            _examService = examService;
        }

        public override HandlerType Type => HandlerType.Load;

        public override async Task Handle(LoadContext context)
        {
            try
            {
                if (await _examService.GetById(context.Exam.ExamUID) == null)
                    await _examService.Create(context.Exam);
            }
            catch (Exception e)
            {
                context.Errors.Add(e);
            }
        }
    }
}
