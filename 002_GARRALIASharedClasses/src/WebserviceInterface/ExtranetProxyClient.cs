/*
 * Wraps ExtranetProxy with fixed licence numbers: every update request built here is sent with the
 * licence serial and number given at construction. The reply is either unwrapped into its single
 * UpdateRequestResponse or turned into an exception. The public overloads only fill in a
 * HardwareUpdateRequest, the second also setting the requesting software code and version, and
 * both share the private overload that sends it.
 */
using System;
using GARRALIA.SharedClasses;
using GARRALIA.SharedClasses.Enums;

namespace WebserviceInterface
{
    /// <summary>
    /// Device update requests and PCB registration on the Extranet, on behalf of an update licence.
    /// </summary>
    public class ExtranetProxyClient
    {
        private readonly ExtranetProxy m_Proxy;
        private readonly int m_LicenseSerialNo;
        private readonly long m_LicenseNo;

        public ExtranetProxyClient(string userName, string password, int licenseSerialNo, long licenseNo)
        {
            // The proxy constructor ignores its arguments; the service URL comes from appSettings
            // at each call.
            m_Proxy = new ExtranetProxy(userName, password, null, true);
            m_LicenseSerialNo = licenseSerialNo;
            m_LicenseNo = licenseNo;
        }

        /// <summary>
        /// The licence file path is not sent: the web service takes the licence by its numbers.
        /// </summary>
        public ExtranetProxyClient(string userName, string password, string licenseFilePath)
            : this(userName, password, 0, 0L)
        {
        }

        public string GetBaseUrl()
        {
            return m_Proxy.GetBaseUrl();
        }

        public bool PcbSerialIdRegistered(string pcbSerialId)
        {
            return m_Proxy.PcbSerialIdRegistered(pcbSerialId);
        }

        public UpdateRequestResponse CreateDeviceUpdateRequest(GARRALIADeviceInfo deviceInfo, GARRALIA.SharedClasses.Enums.Environment environment, bool force)
        {
            // A fresh request leaves both software infos at their defaults: code Undefined and
            // version 0.
            return CreateDeviceUpdateRequest(deviceInfo, environment, force, new HardwareUpdateRequest());
        }

        public UpdateRequestResponse CreateDeviceUpdateRequest(GARRALIADeviceInfo deviceInfo, GARRALIA.SharedClasses.Enums.Environment environment, bool force, SoftwareCode softwareCode, int appVersion)
        {
            HardwareUpdateRequest request = new HardwareUpdateRequest();
            request.requestingSoftwareInfo.softwareCode = softwareCode;
            request.requestingSoftwareInfo.versionNo = appVersion;
            return CreateDeviceUpdateRequest(deviceInfo, environment, force, request);
        }

        private UpdateRequestResponse CreateDeviceUpdateRequest(GARRALIADeviceInfo deviceInfo, GARRALIA.SharedClasses.Enums.Environment environment, bool force, HardwareUpdateRequest request)
        {
            // The request object is filled in place, so the deviceInfo passed here is the one
            // serialized.
            request.deviceInfo = deviceInfo;
            ExtranetResponse response = m_Proxy.CreateUpdateRequest(request, environment, force, m_LicenseSerialNo, m_LicenseNo);
            // Any status other than SUCCESS throws with the service's message, so callers get
            // either a response or an exception.
            if (response.status != ExtranetResponse.Status.SUCCESS)
            {
                throw new Exception(response.message);
            }
            // The cast holds because ExtranetProxy deserializes objects as UpdateRequestResponse;
            // an empty objects array would throw here instead.
            return (UpdateRequestResponse)response.objects[0];
        }
    }
}
