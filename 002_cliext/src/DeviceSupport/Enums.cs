namespace DeviceSupport
{
    /// <summary>
    /// Endpoint form factor. The Windows names keep the Windows EndpointFormFactor values; the
    /// other names are the aliases the callers use for them.
    /// </summary>
    public enum FormFactor
    {
        Remote_Network_Device = 0,
        Speakers = 1,
        Headphones = 3,
        Headset = 5,
        Unknown_FormFactor = 10,

        Unknown = Unknown_FormFactor,
        UNKNOWN = Unknown_FormFactor,
        Determining = Unknown_FormFactor,

        // RalmedexApoCtrl's mapping (internal, external), used by RalmedexApoProcessor.
        Internal = Remote_Network_Device,
        Speaker = Speakers,

        // App's mapping (internal, headphone, external), used by the service.
        INTERNAL_SPEAKER = Speakers,
        HEADPHONE = Headset,
        EXTERNAL_SPEAKER = Headphones
    }

    /// <summary>
    /// Windows DEVICE_STATE_* values of an audio endpoint, with the short aliases.
    /// </summary>
    public enum EndpointDeviceState
    {
        DEVICE_STATE_ACTIVE = 1,
        DEVICE_STATE_DISABLED = 2,
        DEVICE_STATE_NOTPRESENT = 4,
        DEVICE_STATE_UNPLUGGED = 8,

        Active = DEVICE_STATE_ACTIVE,
        Disabled = DEVICE_STATE_DISABLED,
        Unplugged = DEVICE_STATE_UNPLUGGED
    }

    /// <summary>
    /// Output device type codes (0 internal, 1 headphone, 2 external, 3 docking).
    /// </summary>
    public enum DeviceOutType
    {
        TYPE_SPEAKER = 2
    }
}
