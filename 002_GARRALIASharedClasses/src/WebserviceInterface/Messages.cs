using System.Collections.Generic;
using GARRALIA.SharedClasses;
using GARRALIA.SharedClasses.Enums;

namespace WebserviceInterface
{
    /// <summary>
    /// A program and its version, as named in an update request.
    /// </summary>
    public class SoftwareInfo
    {
        public SoftwareCode softwareCode;
        public int versionNo;
    }

    /// <summary>
    /// Update request of a device: the device and the software asking and being updated.
    /// </summary>
    public class HardwareUpdateRequest
    {
        public GARRALIADeviceInfo deviceInfo;
        public SoftwareInfo requestingSoftwareInfo = new SoftwareInfo();
        public SoftwareInfo updatingSoftwareInfo = new SoftwareInfo();
    }

    /// <summary>
    /// Reply of the web service; objects[0] holds the UpdateRequestResponse of an update request.
    /// </summary>
    public class ExtranetResponse
    {
        public enum Status { SUCCESS, ERROR }

        public Status status;
        public string message;
        public object[] objects;
    }

    /// <summary>
    /// The images a device needs. statusCode is "NODEVICE" for a device the web service does not know.
    /// </summary>
    public class UpdateRequestResponse
    {
        public bool isValid;
        public string statusCode;
        public string friendlyMessage;
        public List<UpdateImage> updateImages = new List<UpdateImage>();
    }

    /// <summary>
    /// One image: where it lies on the FTP server (ftpHost, filePath, fileName) and where it goes on the device.
    /// </summary>
    public class UpdateImage
    {
        public int id;
        public UpdateImageType imageType;
        public string imageTypeDisplayName;
        public string imageDescription;
        public int version;
        public string ftpHost;
        public string ftpUserName;
        public string ftpPassword;
        public string filePath;
        public string fileName;
        public string targetFilePath;
        public string targetFileName;
        public string tempFileName;
        public string fullTargetFilePath;
    }
}
