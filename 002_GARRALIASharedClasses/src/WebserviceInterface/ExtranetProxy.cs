/*
 * Talks to the Extranet update service over HTTP with JSON. An update request is serialized with
 * the device, the software info, the environment, the force flag and the licence numbers, posted
 * to updateRequest, and the reply is mapped into an ExtranetResponse. A registration check is a
 * GET whose body is a JSON boolean. Every URL is built from the ExtranetBaseUrl setting, which is
 * read again at each call.
 */
using System.Configuration;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using GARRALIA.SharedClasses.Enums;

namespace WebserviceInterface
{
    /// <summary>
    /// Client of the Extranet update web service: plain HTTP with JSON bodies to the base URL of the
    /// ExtranetBaseUrl setting (GET pcbSerialIdRegistered?pcbSerialId=..., POST updateRequest).
    /// </summary>
    public class ExtranetProxy
    {
        /// <summary>
        /// IncludeFields is needed because the message classes use public fields, not properties;
        /// the enum converter writes and reads enums by name, e.g. status "SUCCESS".
        /// </summary>
        private static readonly JsonSerializerOptions m_JsonOptions = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        private class Reply
        {
            public ExtranetResponse.Status status;
            public string message;
            public UpdateRequestResponse[] objects;
        }

        /// <summary>
        /// The user, password and last argument are not needed by the HTTP transport.
        /// </summary>
        public ExtranetProxy(string userName, string password, string applicationName, bool useSettings)
        {
        }

        public string GetBaseUrl()
        {
            return ConfigurationManager.AppSettings["ExtranetBaseUrl"];
        }

        public ExtranetResponse CreateUpdateRequest(HardwareUpdateRequest request)
        {
            // A base URL containing extranet-test selects Environment.Test, and any other selects
            // Production; no force flag and zero licence numbers are sent.
            return CreateUpdateRequest(request, GetBaseUrl().Contains("extranet-test") ? Environment.Test : Environment.Production, false, 0, 0);
        }

        internal ExtranetResponse CreateUpdateRequest(HardwareUpdateRequest request, Environment environment, bool force, int licenseSerialNo, long licenseNo)
        {
            string body = JsonSerializer.Serialize(new { request.deviceInfo, request.requestingSoftwareInfo, request.updatingSoftwareInfo, environment, force, licenseSerialNo, licenseNo }, m_JsonOptions);
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Deserializing into Reply types objects as UpdateRequestResponse[], so the
                // object[] passed on holds real UpdateRequestResponse instances that callers can
                // cast.
                Reply reply = JsonSerializer.Deserialize<Reply>(client.UploadString(Url("updateRequest"), body), m_JsonOptions);
                return new ExtranetResponse { status = reply.status, message = reply.message, objects = reply.objects };
            }
        }

        internal bool PcbSerialIdRegistered(string pcbSerialId)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return JsonSerializer.Deserialize<bool>(client.DownloadString(Url("pcbSerialIdRegistered?pcbSerialId=" + WebUtility.UrlEncode(pcbSerialId ?? string.Empty))));
            }
        }

        private string Url(string request)
        {
            // TrimEnd prevents a doubled slash: a base ending in / combined with updateRequest
            // gives base/updateRequest with one separator.
            return GetBaseUrl().TrimEnd('/') + "/" + request;
        }
    }
}
