namespace GARRALIA.SharedClasses.Enums
{
    /// <summary>
    /// Product codes. The dynamic updater is one product under four names: the program passes
    /// DynamicUpdater, the checker path DynamicUpdate, the device panel SDTdynamicUpdate, and the
    /// licence check verifies the update licence for Framework_Updater.
    /// </summary>
    public enum SoftwareCode
    {
        Undefined = 0,
        Framework_Updater = 1,
        DynamicUpdater = Framework_Updater,
        DynamicUpdate = Framework_Updater,
        SDTdynamicUpdate = Framework_Updater,
        GARRALIA12x = 2,
        GARRALIAUploadandApplyUpdateBin = 3
    }

    /// <summary>
    /// Device families; Helpers.Utils maps them to the address, user and password settings.
    /// </summary>
    public enum DeviceFamilyType
    {
        Unknown = 0,
        Checker,
        TALLALIN,
        GARRALIA2xx,
        GARRALIA27x,
        Family_GARRALIA2xxs,
        GARRALIA340,
        RAPsodyBox,
        Rapsody = RAPsodyBox,
        GARRALIA300
    }

    /// <summary>
    /// Device type code as stored in the device EEPROM (one byte).
    /// </summary>
    public enum DeviceType : byte
    {
        GARRALIA2xxPH = 1,
        GARRALIA2xxSinoMus = 2,
        deviceGT340 = 3,
        RAPsody = 4
    }

    /// <summary>
    /// Extranet environment.
    /// </summary>
    public enum Environment
    {
        Production = 0,
        Test = 1
    }

    /// <summary>
    /// Kind of an update image offered by the Extranet.
    /// </summary>
    public enum UpdateImageType
    {
        Firmware = 0,
        FirmwareFpga,
        Kernel,
        Uboot,
        Database,
        XmlLibrary,
        ExecProgram,
        ExecScript,
        UpdateTool
    }

    /// <summary>
    /// Level of the WelreDor messages.
    /// </summary>
    public enum LogLevel
    {
        LogInfo = 0
    }
}
