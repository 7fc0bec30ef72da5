using System;
using System.Collections.Generic;
using Telvevan.Core.Data;

namespace Telvevan.QRCode
{
    /// <summary>
    /// What a QR code made for an exam shows.
    /// </summary>
    [Flags]
    public enum QRCodeCreationOptions
    {
        None = 0
    }

    /// <summary>
    /// Parameters of a QR code request, by name.
    /// </summary>
    public class ParameterCollection : Dictionary<string, string>
    {
    }

    /// <summary>
    /// The exam data a QR code carries.
    /// </summary>
    public class Message
    {
        public string ExamUID { get; set; }
        public string Code { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    /// <summary>
    /// Makes QR codes of messages.
    /// </summary>
    public interface IQRCodeService<TMessage>
    {
        object CreateQRCode(QRCodeCreationOptions options, ParameterCollection parameters, TMessage message);
    }

    public static class MessageExtensions
    {
        public static Message ToMessage(this Exam exam) => new Message
        {
            ExamUID = exam.ExamUID,
            Code = exam.Code,
            FirstName = exam.FirstName,
            LastName = exam.LastName
        };
    }
}
