/*
 * Enumerations of request modes, request and response actions, and web error kinds; only
 * WebErrorType assigns values, starting at 1, and the others number from 0.
 */
namespace BelteMex.Network
{
    public enum Json_POST_Mode
    {
        ByToken,
        ByWWWForm,
        ByRawData
    }

    public enum Json_GET_Mode
    {
        ByToken,
        ByCollection
    }

    public enum WebRequestAction
    {
        NONE,
        LOGIN,
        LOGOUT,
        REGISTER
    }

    public enum WebResponseAction
    {
        NONE,
        SIMPLE
    }

    // ValidateController.OnWebError reads 2 and 3 as no connection.
    public enum WebErrorType
    {
        RESPONSE = 1,
        CONNECT = 2,
        TIMEOUT = 3
    }
}
