using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telvevan.Core.Data;
using ZXing;
using ZXing.QrCode;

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
    /// The text of a scanned QR code.
    /// </summary>
    public class QRCode
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// The fields of a code that are read.
    /// </summary>
    [Flags]
    public enum QRCodeParseOptions
    {
        None = 0,
        Participation = 1,
        Name = 2,
        Gender = 4,
        Birth = 8,
        PassportId = 16
    }

    /// <summary>
    /// A patient's registration for an appointment, shown as a link whose query holds its fields
    /// (Id, Name, Gender 1 male 2 female, BirthDate, ESPass).
    /// </summary>
    public class ParticipationPayload
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int? Gender { get; set; }
        public DateTimeOffset? BirthDate { get; set; }
        public string ESPass { get; set; }
    }

    /// <summary>
    /// Makes QR codes of messages, and reads messages from codes.
    /// </summary>
    public interface IQRCodeService<TMessage>
    {
        object CreateQRCode(QRCodeCreationOptions options, ParameterCollection parameters, TMessage message);
        TMessage ParseMessage(QRCode code, QRCodeParseOptions options);
    }

    /// <summary>
    /// Makes QR codes with ZXing.Net: the code's text is the parameters and the message in JSON; the answer holds the
    /// text and the code as an SVG image. Reads messages from links.
    /// </summary>
    public class QRCodeService<TMessage> : IQRCodeService<TMessage>
    {
        public object CreateQRCode(QRCodeCreationOptions options, ParameterCollection parameters, TMessage message)
        {
            var content = JsonConvert.SerializeObject(new { Parameters = parameters, Message = message });
            var writer = new BarcodeWriterSvg
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 256, Height = 256, CharacterSet = "UTF-8" }
            };
            return new { Content = content, Svg = writer.Write(content).Content };
        }

        private static readonly Dictionary<string, QRCodeParseOptions> Fields = new Dictionary<string, QRCodeParseOptions>(StringComparer.OrdinalIgnoreCase)
        {
            ["Id"] = QRCodeParseOptions.Participation,
            ["Name"] = QRCodeParseOptions.Name,
            ["Gender"] = QRCodeParseOptions.Gender,
            ["BirthDate"] = QRCodeParseOptions.Birth,
            ["ESPass"] = QRCodeParseOptions.PassportId
        };

        /// <summary>
        /// Reads a link's query parameters into the message's members of the same names; of the fields that options
        /// name, only those asked for.
        /// </summary>
        public TMessage ParseMessage(QRCode code, QRCodeParseOptions options)
        {
            var query = new Uri(code.Content).ParseQueryString();
            var message = new JObject();
            foreach (var name in query.AllKeys.Where(k => k != null))
                if (!Fields.TryGetValue(name, out var option) || options.HasFlag(option))
                    message[name] = query[name];
            return message.ToObject<TMessage>();
        }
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
