using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Telvevan.Common.QRCoder
{
    /// <summary>
    /// Reads the data a device writes into its QR codes: "{prefix}//{version}/{payload}", the payload being
    /// bytes in text (Base32, Base64) that a binary serializer turns into an object. The prefix may be a link
    /// with "//" of its own ("http://host/path//3/..."): the version is the one before the payload.
    /// </summary>
    public interface IQRCodeService
    {
        /// <summary>
        /// The version of the QR text; null when it names none.
        /// </summary>
        string GetVersion(string qr);

        T Parse<T>(string qr);
    }

    public interface IBinarySerializer
    {
        T Deserialize<T>(byte[] data);
    }

    public interface IStringBytesConverter
    {
        byte[] GetBytes(string text);
    }

    public class QRCodeServiceConfiguration
    {
        internal readonly Dictionary<string, IBinarySerializer> Serializers = new Dictionary<string, IBinarySerializer>();
        internal readonly Dictionary<string, IStringBytesConverter> Converters = new Dictionary<string, IStringBytesConverter>();
        internal readonly Dictionary<string, Tuple<string, string>> Versions = new Dictionary<string, Tuple<string, string>>();

        public void AddBinarySerializer(string name, IBinarySerializer serializer) => Serializers[name] = serializer;

        public void AddStringBytesConverter(string name, IStringBytesConverter converter) => Converters[name] = converter;

        /// <summary>
        /// The QR texts of a version are read with the named converter, then the named serializer.
        /// </summary>
        public void AddVersion(string version, string serializerName, string converterName) =>
            Versions[version] = Tuple.Create(serializerName, converterName);
    }

    public class QRCodeSerivceBuilder
    {
        private readonly QRCodeServiceConfiguration _configuration = new QRCodeServiceConfiguration();

        public void Configure(Action<QRCodeServiceConfiguration> configure) => configure(_configuration);

        public IQRCodeService Build() => new QRCodeService(_configuration);
    }

    internal class QRCodeService : IQRCodeService
    {
        private static readonly Regex _format = new Regex(@"^.*//(\w+)/(.*)$", RegexOptions.Singleline);
        private readonly QRCodeServiceConfiguration _configuration;

        public QRCodeService(QRCodeServiceConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string GetVersion(string qr)
        {
            var match = _format.Match(qr ?? string.Empty);
            return match.Success ? match.Groups[1].Value : null;
        }

        public T Parse<T>(string qr)
        {
            var match = _format.Match(qr ?? string.Empty);
            if (!match.Success || !_configuration.Versions.TryGetValue(match.Groups[1].Value, out var version))
                throw new FormatException($"Unknown QR code version in '{qr}'.");
            var bytes = _configuration.Converters[version.Item2].GetBytes(match.Groups[2].Value);
            return _configuration.Serializers[version.Item1].Deserialize<T>(bytes);
        }
    }
}
