using System;
using System.Collections.Generic;
using Newtonsoft.Json;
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
    /// Makes QR codes of messages.
    /// </summary>
    public interface IQRCodeService<TMessage>
    {
        object CreateQRCode(QRCodeCreationOptions options, ParameterCollection parameters, TMessage message);
    }

    /// <summary>
    /// Makes QR codes with ZXing.Net: the code's text is the parameters and the message in JSON; the answer holds the
    /// text and the code as an SVG image.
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
