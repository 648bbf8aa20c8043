namespace Raylib.Multidrop.components.protocol
{
    /// <summary>
    /// Errors and notifications a device reply can carry, as told apart by AsciiProtocol.GetErrorCode.
    /// </summary>
    public enum ResponseErrorType
    {
        NULL,
        SYNTAX_ERROR,
        HEADNUMBER_ERROR,
        RESPONSE_TIMEOUT,
        OVER_RANGE,
        UNDER_RANGE,
        HEAD_LOST,
        HEATER_OVER_RANGE,
        HEATER_UNDER_RANGE,
        INTERNAL_OVER_RANGE,
        INTERNAL_UNDER_RANGE,
        ATTENUATION_ERROR,
        DEVICE_RESPONSES_OUT_OF_ORDER
    }
}
