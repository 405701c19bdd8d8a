namespace DeviceSupport
{
    /// <summary>
    /// Receives the events of an AudioNotify, on the notifier's own thread. device_id is an
    /// MMDevice id "{0.0.0.00000000}.{guid}"; reg_path is the endpoint the notifier was given.
    /// </summary>
    public interface NotificationCallback
    {
        void DefaultDeviceChanged(string device_id);
        void DeviceAdded(string device_id);
        void DeviceStateChanged(string device_id, EndpointDeviceState newState);
        void OnSpeakerConfigurationChanged(bool IsStereo, string device_id);
        void SpeakerTypeChangedInRegistry(string reg_path, FormFactor new_form_factor);
    }
}
